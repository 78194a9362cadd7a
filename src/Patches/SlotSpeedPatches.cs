/*
 * Speeds the slot up in two further ways: a postfix scales the game's mapped transition speed, and
 * a postfix on SlotMachineScript.Update lowers the auto-spin delay. A static flag set around
 * PowerupTriggerAnimController.Update makes the speed postfix leave the value untouched during
 * that update. Each patch reads ModConfig on every call and only logs its own exceptions.
 */
using System;
using HarmonyLib;
using CloverPitAllInOne.Features;
using UnityEngine;

namespace CloverPitAllInOne.Patches;

internal static class SlotSpeedPatches
{
    /// <summary>
    /// True only between the controller Update prefix and its finalizer. Harmony runs finalizers
    /// even when the original throws, so the flag is still cleared.
    /// </summary>
    private static bool _inPowerupTriggerUpdate;

    private static readonly AccessTools.FieldRef<SlotMachineScript, float> AutoSpinDelayRef =
        AccessTools.FieldRefAccess<SlotMachineScript, float>("autoSpinDelay");

    [HarmonyPatch(typeof(PowerupTriggerAnimController), "Update")]
    internal static class PowerupTriggerAnimScopePatch
    {
        private static void Prefix()
        {
            _inPowerupTriggerUpdate = true;
        }

        private static void Finalizer()
        {
            _inPowerupTriggerUpdate = false;
        }
    }

    [HarmonyPatch(typeof(Panik.Data.SettingsData), "TransitionSpeedMapped_Get")]
    internal static class SafeSlotSpeedPatch
    {
        // Multiply TransitionSpeed by the Slot Speed slider (1–10), times 3.5 if
        // Shorten Payout Anim is on, capped at 24. Not applied inside the powerup trigger update.
        private static void Postfix(ref float __result)
        {
            try
            {
                if (_inPowerupTriggerUpdate)
                {
                    return;
                }

                // Worked example: slider 2 with Shorten on gives 7, so a base speed of 4 becomes
                // 28 and is capped to 24. Slider 1 with Shorten off gives 1 and leaves the value
                // unchanged.
                var mult = CloverPitAllInOne.Config.ModConfig.SlotSpeedMultiplier != null
                    ? Mathf.Clamp(CloverPitAllInOne.Config.ModConfig.SlotSpeedMultiplier.Value, 1f, 10f)
                    : 1f;
                if (CloverPitAllInOne.Config.ModConfig.ShortenPayoutAnim != null
                    && CloverPitAllInOne.Config.ModConfig.ShortenPayoutAnim.Value)
                {
                    mult *= 3.5f;
                }

                if (mult > 1.001f)
                {
                    __result = Mathf.Min(__result * mult, 24f);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotSpeed] TransitionSpeed: {ex}");
            }
        }
    }

    /// <summary>
    /// While auto-spinning, caps the delay between automatic spins according to
    /// the ultra-fast mode, the slot speed slider and the shorten-payout option.
    /// </summary>
    [HarmonyPatch(typeof(SlotMachineScript), "Update")]
    internal static class SlotAutoSpinDelaySpeedPatch
    {
        private static void Postfix(SlotMachineScript __instance)
        {
            try
            {
                if (__instance == null || !Panik.Tick.IsGameRunning)
                {
                    return;
                }

                if (!__instance.IsAutoSpinning())
                {
                    return;
                }

                var ultraFast = CloverPitAllInOne.Config.ModConfig.UltraFastSlotMode != null
                                && CloverPitAllInOne.Config.ModConfig.UltraFastSlotMode.Value;
                var speedMult = CloverPitAllInOne.Config.ModConfig.SlotSpeedMultiplier != null
                    ? Mathf.Clamp(CloverPitAllInOne.Config.ModConfig.SlotSpeedMultiplier.Value, 1f, 10f)
                    : 1f;
                var shorten = CloverPitAllInOne.Config.ModConfig.ShortenPayoutAnim != null
                              && CloverPitAllInOne.Config.ModConfig.ShortenPayoutAnim.Value;

                if (!ultraFast && speedMult <= 1.01f && !shorten)
                {
                    return;
                }

                // Ultra-fast uses 0.02 s. Otherwise 0.5 s is divided by the slider value, which is
                // raised to at least 3 when Shorten is on, with a 0.04 s floor. Slider 4 gives
                // 0.125 s, and slider 1 with Shorten gives about 0.167 s.
                var gap = ultraFast
                    ? 0.02f
                    : Mathf.Max(0.04f, (0.5f / Mathf.Max(speedMult, shorten ? 3f : 1f)));
                ref var delay = ref AutoSpinDelayRef.Invoke(__instance);
                // This only lowers the game's delay, writing through the ref into the field.
                // Because it runs after every Update, a delay the game raises again is capped on
                // the next frame.
                if (delay > gap)
                {
                    delay = gap;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotSpeed] AutoSpinDelay: {ex}");
            }
        }
    }
}
