/*
 * A Harmony postfix that runs after Panik.Sound._ApplyVolumeToSoundCapsule has set a capsule's
 * AudioSource volume. It scales that volume down only while ReduceSfxDuringSpeedUp is on and
 * Tab1RuntimeController.IsSpeedUpActive is true. The scale is SpeedUpSfxVolumeScale clamped to
 * 0-1, or 0.35 when that entry is null.
 */
using HarmonyLib;
using System;
using CloverPitAllInOne.Config;
using CloverPitAllInOne.Features;
using UnityEngine;

namespace CloverPitAllInOne.Patches
{
    internal static class SpeedUpSfxPatches
    {
        [HarmonyPatch(typeof(Panik.Sound), "_ApplyVolumeToSoundCapsule")]
        internal static class SpeedUpSfxVolumeReductionPatch
        {
            /// <summary>
            /// The parameter name must match the original's for Harmony to pass in the same
            /// capsule.
            /// </summary>
            private static void Postfix(Panik.Sound.SoundCapsule capsule)
            {
                try
                {
                    // Returns early when there is no capsule or no AudioSource, since there is
                    // then no volume to scale.
                    if (capsule == null || capsule.myAudioSource == null)
                    {
                        return;
                    }

                    if (ModConfig.ReduceSfxDuringSpeedUp != null
                        && ModConfig.ReduceSfxDuringSpeedUp.Value
                        && Tab1RuntimeController.IsSpeedUpActive)
                    {
                        // Clamp01 keeps the scale within 0-1, so this step can only lower the
                        // volume, even if the stored value lies outside the range.
                        float scale = ModConfig.SpeedUpSfxVolumeScale != null
                            ? Mathf.Clamp01(ModConfig.SpeedUpSfxVolumeScale.Value)
                            : 0.35f;
                        // Multiplies the volume the original has just written. For example, 0.8 at
                        // a scale of 0.35 becomes 0.28.
                        capsule.myAudioSource.volume *= scale;
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log?.LogError($"[SpeedUpSfx] {ex}");
                }
            }
        }
    }
}
