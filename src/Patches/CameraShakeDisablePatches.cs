/*
 * Two CameraGame patches, sharing a field ref to the private shakeMagnitude, suppress screen shake
 * while the toggle is on. With the toggle off or its config entry null, the game's shaking is
 * untouched, and any exception is only logged.
 */
using System;
using CloverPitAllInOne.Config;
using HarmonyLib;
using Panik;
using UnityEngine;

namespace CloverPitAllInOne.Patches;

/// <summary>
/// Disable CameraGame.Shake: every shake request gets its magnitude zeroed. Patches are
/// guarded by reading ModConfig.DisableCameraShake at call time, so the toggle takes effect immediately.
/// The companion ScreenshakeUpdate postfix zeroes shakeMagnitude each frame and resets the
/// camera roll as defence-in-depth in case anything slipped through.
/// </summary>
internal static class CameraShakeDisablePatches
{
    /// <summary>
    /// Resolved once by field name and reused for every camera instance.
    /// </summary>
    private static readonly AccessTools.FieldRef<CameraGame, float> ShakeMagnitudeRef =
        AccessTools.FieldRefAccess<CameraGame, float>("shakeMagnitude");

    [HarmonyPatch(typeof(CameraGame), "Shake")]
    internal static class DisableCameraShakePatch
    {
        /// <summary>
        /// Only the magnitude argument changes, so Shake still runs with its other arguments
        /// intact.
        /// </summary>
        private static void Prefix(ref float magnitude)
        {
            try
            {
                if (ModConfig.DisableCameraShake != null && ModConfig.DisableCameraShake.Value)
                {
                    magnitude = 0f;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[CameraShake] Shake: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(CameraGame), "ScreenshakeUpdate")]
    internal static class DisableCameraShakeUpdatePatch
    {
        // Zero the remaining magnitude and reset the local Z angle each frame,
        // so no residual shake offset stays on the camera.
        private static void Postfix(CameraGame __instance)
        {
            try
            {
                if (ModConfig.DisableCameraShake != null
                    && ModConfig.DisableCameraShake.Value
                    && __instance != null)
                {
                    // Writes through the returned ref directly into this camera's private field.
                    ShakeMagnitudeRef.Invoke(__instance) = 0f;
                    __instance.transform.SetLocalZAngle(0f);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[CameraShake] ScreenshakeUpdate: {ex}");
            }
        }
    }
}
