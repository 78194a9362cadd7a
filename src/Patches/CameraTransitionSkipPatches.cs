/*
 * A Harmony prefix on CameraController.SetPosition that, while SkipCameraTransitions is on,
 * rewrites its arguments so the move is instant. Moves to PositionKind.DoubleSlotMachine are the
 * one exception and keep the game's own transition.
 */
using HarmonyLib;
using System;
using CloverPitAllInOne.Config;

namespace CloverPitAllInOne.Patches
{
    internal static class CameraTransitionSkipPatches
    {
        [HarmonyPatch(typeof(CameraController), "SetPosition")]
        internal static class SkipCameraTransitionPatch
        {
            /// <summary>
            /// kind is only read, while instant and lerpSpeedMultiplier are taken by ref so the
            /// original sees the new values. All three names must match the original's parameters.
            /// </summary>
            private static void Prefix(CameraController.PositionKind kind, ref bool instant, ref float lerpSpeedMultiplier)
            {
                try
                {
                    if (ModConfig.SkipCameraTransitions == null || !ModConfig.SkipCameraTransitions.Value)
                    {
                        return;
                    }

                    // Returns before any argument is changed, so this camera position keeps its
                    // transition unchanged.
                    if (kind == CameraController.PositionKind.DoubleSlotMachine)
                    {
                        return;
                    }

                    // Sets the move to instant and resets the lerp speed multiplier to 1.0,
                    // whatever the caller passed.
                    instant = true;
                    lerpSpeedMultiplier = 1.0f;
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[CameraTransitionSkip] {ex}"); }
            }
        }
    }
}
