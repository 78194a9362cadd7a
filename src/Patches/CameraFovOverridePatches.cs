/*
 * Sets the game camera's field of view to CustomFov after CameraGame.Update each frame while
 * OverrideFov is on. With the toggle off or a null entry the game's own value stays.
 */
using System;
using CloverPitAllInOne.Config;
using HarmonyLib;

namespace CloverPitAllInOne.Patches;

internal static class CameraFovOverridePatches
{
    [HarmonyPatch(typeof(CameraGame), "Update")]
    internal static class CustomFovPatch
    {
        private static void Postfix(CameraGame __instance)
        {
            try
            {
                if (ModConfig.OverrideFov == null || !ModConfig.OverrideFov.Value || ModConfig.CustomFov == null
                    || __instance == null || __instance.myCamera == null)
                {
                    return;
                }

                __instance.myCamera.fieldOfView = ModConfig.CustomFov.Value;
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[CameraFov] Update: {ex}");
            }
        }
    }
}
