/*
 * Makes several SlotMachineScript coroutines run more than one of their steps per frame, with the
 * step budget re-read from ModConfig every frame so that toggles take effect mid-animation.
 * Separate prefixes hide the spin win banner, special pattern images, score squares and coin or
 * star particle spawns, and each is controlled by its own option. Another prefix empties the
 * PowerupTriggerAnimController queue before its Update runs, firing each capsule's callbacks
 * directly. The three field refs give that prefix access to the controller's private queue, pool
 * and playing flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CloverPitAllInOne.Patches;

/// <summary>
/// Ultra-fast slot payout pacing. Config is optional: missing keys (e.g. after updating the DLL) use safe defaults.
/// The slot coroutines are wrapped so several of their steps can run within one frame.
/// </summary>
internal static class SlotUltraFastPatches
{
    /// <summary>
    /// How many original coroutine steps to run this frame. Runs the game's own
    /// animation logic but skips inter-step delays — same code path, no easing jump.
    /// </summary>
    private static int GetCoroutineStepsPerFrame()
    {
        // Options are checked in order and the first match wins. Ultra-fast mode gives 40, a
        // slider above 1.01 gives its rounded value (3.4 gives 3, 6.7 gives 7), Shorten Payout
        // Anim gives 3, and otherwise the result is 1. Every branch returns at least 1, so
        // WrapSlotCoroutine's inner loop runs at least one step each frame. A null config entry
        // counts as off.
        if (CloverPitAllInOne.Config.ModConfig.UltraFastSlotMode != null
            && CloverPitAllInOne.Config.ModConfig.UltraFastSlotMode.Value)
        {
            return 40;
        }

        var mult = CloverPitAllInOne.Config.ModConfig.SlotSpeedMultiplier != null
            ? Mathf.Clamp(CloverPitAllInOne.Config.ModConfig.SlotSpeedMultiplier.Value, 1f, 10f)
            : 1f;
        if (mult > 1.01f)
        {
            return Mathf.Clamp(Mathf.RoundToInt(mult), 1, 12);
        }

        if (CloverPitAllInOne.Config.ModConfig.ShortenPayoutAnim != null
            && CloverPitAllInOne.Config.ModConfig.ShortenPayoutAnim.Value)
        {
            return 3;
        }

        return 1;
    }

    /// <summary>
    /// These refs are resolved once by private field name. The list refs reach the controller's own
    /// list objects, so removing items below changes the game's actual queue.
    /// </summary>
    private static readonly AccessTools.FieldRef<PowerupTriggerAnimController, List<PowerupTriggerAnimController.AnimationCapsule>> InLineAnimsRef =
        AccessTools.FieldRefAccess<PowerupTriggerAnimController, List<PowerupTriggerAnimController.AnimationCapsule>>(
            "inLineAnimations");

    private static readonly AccessTools.FieldRef<PowerupTriggerAnimController, List<PowerupTriggerAnimController.AnimationCapsule>> AnimsPoolRef =
        AccessTools.FieldRefAccess<PowerupTriggerAnimController, List<PowerupTriggerAnimController.AnimationCapsule>>(
            "animationsPool");

    private static readonly AccessTools.FieldRef<PowerupTriggerAnimController, bool> AnimPlayingRef =
        AccessTools.FieldRefAccess<PowerupTriggerAnimController, bool>("animationPlaying");

    [HarmonyPatch(typeof(SlotMachineScript), "_SpinCoroutine")]
    internal static class SpinCoroutineFastForwardPatch
    {
        /// <summary>
        /// Only _SpinCoroutine passes isSpinCoroutine true, which adds waits for pending trigger
        /// animations and symbol replacement. If wrapping throws, __result keeps the game's own
        /// enumerator.
        /// </summary>
        private static void Postfix(ref IEnumerator __result)
        {
            try
            {
                __result = WrapSlotCoroutine(__result, isSpinCoroutine: true);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] _SpinCoroutine: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "BootUpCoroutine")]
    internal static class BootUpCoroutineFastForwardPatch
    {
        private static void Postfix(ref IEnumerator __result)
        {
            try
            {
                __result = WrapSlotCoroutine(__result, isSpinCoroutine: false);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] BootUpCoroutine: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "NoMoreSpinsCoroutine")]
    internal static class NoMoreSpinsCoroutineFastForwardPatch
    {
        private static void Postfix(ref IEnumerator __result)
        {
            try
            {
                __result = WrapSlotCoroutine(__result, isSpinCoroutine: false);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] NoMoreSpinsCoroutine: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "_SymbolReplacementAnimationCoroutine")]
    internal static class SymbolReplacementFastForwardPatch
    {
        private static void Postfix(ref IEnumerator __result)
        {
            try
            {
                __result = WrapSlotCoroutine(__result, isSpinCoroutine: false);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] SymbolReplacement: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "_SpinWinTextCoroutine")]
    internal static class SpinWinTextFastForwardPatch
    {
        private static void Postfix(ref IEnumerator __result)
        {
            try
            {
                __result = WrapSlotCoroutine(__result, isSpinCoroutine: false);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] SpinWinText: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "ShowSymbolScoreText")]
    internal static class HideSlotScoreTextPatch
    {
        /// <summary>
        /// Returning false skips the floating score number over a scoring symbol while Hide Slot
        /// Score Texts is on. If reading the config throws, the number shows as usual.
        /// </summary>
        private static bool Prefix()
        {
            try
            {
                return CloverPitAllInOne.Config.ModConfig.HideSlotScoreTexts == null
                       || !CloverPitAllInOne.Config.ModConfig.HideSlotScoreTexts.Value;
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] HideSlotScoreText: {ex}");
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "SpinWinSetText")]
    internal static class HideSpinWinBannerPatch
    {
        /// <summary>
        /// Returning false skips SpinWinSetText entirely when Hide Slot Score Texts or ultra-fast
        /// mode is on. If reading the config throws, the method falls through to true and the
        /// banner is set as usual.
        /// </summary>
        private static bool Prefix()
        {
            try
            {
                if ((CloverPitAllInOne.Config.ModConfig.HideSlotScoreTexts != null
                     && CloverPitAllInOne.Config.ModConfig.HideSlotScoreTexts.Value)
                    || (CloverPitAllInOne.Config.ModConfig.UltraFastSlotMode != null
                        && CloverPitAllInOne.Config.ModConfig.UltraFastSlotMode.Value))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] HideSpinWinBanner: {ex}");
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "ShowSpecialPatternImage")]
    internal static class HideSpecialPatternIconPatch
    {
        private static bool Prefix()
        {
            try
            {
                // The original runs unless the option is on, so a missing config entry lets the
                // image show.
                return CloverPitAllInOne.Config.ModConfig.HideSlotPatternIcons == null
                       || !CloverPitAllInOne.Config.ModConfig.HideSlotPatternIcons.Value;
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] HideSpecialPattern: {ex}");
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(SlotMachineScript), "ScoreSquareEnableSet")]
    internal static class HideScoreSquarePatch
    {
        /// <summary>
        /// Only a request to show a square is turned off. Calls with enable false pass through, so
        /// the game can still hide squares.
        /// </summary>
        private static void Prefix(ref bool enable)
        {
            try
            {
                if (enable
                    && CloverPitAllInOne.Config.ModConfig.HideSlotPatternIcons != null
                    && CloverPitAllInOne.Config.ModConfig.HideSlotPatternIcons.Value)
                {
                    enable = false;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] HideScoreSquare: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(Panik.Spawn), nameof(Panik.Spawn.FromPool))]
    internal static class HideSlotCoinParticlesPatch
    {
        /// <summary>
        /// Matching is ordinal and case-sensitive on the start of the pool name. For a matching
        /// name, FromPool never runs and the caller receives null instead of an object. Other
        /// names, an empty name or the option being off let the spawn proceed.
        /// </summary>
        private static bool Prefix(string prefabName, ref GameObject __result)
        {
            try
            {
                if (CloverPitAllInOne.Config.ModConfig.HideSlotCoinEffects == null
                    || !CloverPitAllInOne.Config.ModConfig.HideSlotCoinEffects.Value
                    || string.IsNullOrEmpty(prefabName))
                {
                    return true;
                }

                if (prefabName.StartsWith("Effect Coins", StringComparison.Ordinal)
                    || prefabName.StartsWith("Effect Small Coin", StringComparison.Ordinal)
                    || prefabName.StartsWith("Effect Slot Stars", StringComparison.Ordinal))
                {
                    __result = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] HideParticles: {ex}");
            }

            return true;
        }
    }

    /// <summary>
    /// After a spin, the game queues powerup trigger animations and waits for
    /// PowerupTriggerAnimController.Update() to play them.
    /// Here we drain the queue before Update() runs: fire activation side effects,
    /// return the capsules to the pool, and stop at an accessory unlock animation.
    /// </summary>
    [HarmonyPatch(typeof(PowerupTriggerAnimController), "Update")]
    internal static class SkipCharmTriggerPopupPatch
    {
        /// <summary>
        /// Nothing is drained while a drawer, the phone UI or a dialogue is open, or while the
        /// controller is already playing an animation; in those cases the game's own Update handles
        /// the queue.
        /// </summary>
        private static void Prefix(PowerupTriggerAnimController __instance)
        {
            try
            {
                if (__instance == null
                    || CloverPitAllInOne.Config.ModConfig.SkipCharmTriggerPopups == null
                    || !CloverPitAllInOne.Config.ModConfig.SkipCharmTriggerPopups.Value)
                {
                    return;
                }

                if (DrawersScript.IsAnyDrawerOpened() || PhoneUiScript.IsEnabled() || DialogueScript.IsEnabled())
                {
                    return;
                }

                if (AnimPlayingRef.Invoke(__instance))
                {
                    return;
                }

                var inLine = InLineAnimsRef.Invoke(__instance);
                var pool = AnimsPoolRef.Invoke(__instance);
                if (inLine == null || inLine.Count == 0)
                {
                    return;
                }

                // The guard caps removals at 64 per frame. Anything left stays queued for the next
                // frame's call, and Update itself still runs after this prefix on what remains.
                var guard = 0;
                while (inLine.Count > 0 && guard < 64)
                {
                    var peek = inLine[0];
                    if (peek == null)
                    {
                        inLine.RemoveAt(0);
                        guard++;
                        continue;
                    }

                    // An AccessoryUnlock capsule stops the drain while it is still at the head of
                    // the queue, so Update plays it normally and the capsules behind it wait.
                    if (peek.animationKind == PowerupTriggerAnimController.AnimationCapsule.AnimationKind.AccessoryUnlock)
                    {
                        break;
                    }

                    inLine.RemoveAt(0);
                    guard++;

                    // Callbacks fire in the order start, end, all-end, each in resettable then
                    // unresettable form, with the Ace of Spades activation processing between
                    // start and end. Capsules without a powerup skip these calls but are still
                    // removed and pooled.
                    if (peek.powerup != null)
                    {
                        __instance.OnAnimationStart?.Invoke(peek);
                        __instance.OnAnimationStart_Unresettable?.Invoke(peek);

                        PowerupScript.ClassicPlayingCards_AceOfSpades_ProcessActivation(
                            true, peek.powerup.identifier);

                        __instance.OnAnimationEnd?.Invoke(peek);
                        __instance.OnAnimationEnd_Unresettable?.Invoke(peek);
                        __instance.OnAllAnimationsEnd?.Invoke(peek);
                        __instance.OnAllAnimationsEnd_Unresettable?.Invoke(peek);
                    }

                    GoldenToiletStickerScript.RefreshVisualsStatic();
                    pool?.Add(peek);
                }

                // The resettable delegates are cleared only when the queue has fully emptied, not
                // when an AccessoryUnlock or the guard stopped the drain. The _Unresettable
                // delegates stay attached.
                if (inLine.Count == 0)
                {
                    __instance.OnAnimationStart = null;
                    __instance.OnAnimationEnd = null;
                    __instance.OnAllAnimationsEnd = null;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[SlotUltraFast] SkipCharmPopup: {ex}");
            }
        }
    }

    /// <summary>
    /// Each outer pass is one frame; the inner loop calls MoveNext up to the step budget,
    /// collapsing null yields. For example, with a budget of 3 and yields of null, null, null, all
    /// three run in one frame. If the second yield is a WaitUntil, the batch stops after two steps
    /// and Unity receives that WaitUntil.
    /// </summary>
    private static IEnumerator WrapSlotCoroutine(IEnumerator inner, bool isSpinCoroutine)
    {
        if (inner == null)
        {
            yield break;
        }

        while (true)
        {
            // The budget is read every frame, so changing the options during a spin changes its
            // pace from the next frame.
            var stepsThisFrame = GetCoroutineStepsPerFrame();
            var steps = 0;
            object lastYield = null;
            while (steps < stepsThisFrame)
            {
                bool hasNext;
                try
                {
                    // An exception from the game's step is logged and ends the whole coroutine, so
                    // the rest of that animation does not run.
                    hasNext = inner.MoveNext();
                }
                catch (Exception ex)
                {
                    Plugin.Log?.LogError($"[SlotUltraFast] Coroutine error: {ex}");
                    yield break;
                }

                if (!hasNext)
                {
                    yield break;
                }

                lastYield = inner.Current;
                steps++;

                // Let the game's own update chain run (WaitUntil / real game time).
                if (lastYield != null
                    || !Panik.Tick.IsGameRunning
                    || DialogueScript.IsEnabled()
                    || MainMenuScript.IsEnabled()
                    || (isSpinCoroutine && (PowerupTriggerAnimController.HasAnimations()
                                            || SlotMachineScript.IsReplacingSymbols())))
                {
                    // A non-null yield, a paused game, an open dialogue or main menu, or (for the
                    // spin coroutine only) pending trigger animations or symbol replacement end
                    // the batch. In those states the game advances one step per frame.
                    break;
                }
            }

            // Unity honours a real wait object here, while a null waits one frame.
            yield return lastYield;
        }
    }
}
