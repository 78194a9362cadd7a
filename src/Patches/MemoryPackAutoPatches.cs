/*
 * When either memory pack option is on, the postfix swaps the enumerator returned by DealCoroutine
 * for FastMemoryPackDealCoroutine, which the caller then runs instead. That coroutine optionally
 * moves the camera and waits for a yes/no answer. On acceptance it changes GameplayData and
 * Data.game, unlocks achievements and possibly a powerup, and shows a toast. Whether or not the
 * deal was taken, it then hides the cursor, restores the camera if it moved it, hides the holder
 * and clears the private dealCoroutine field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using CloverPitAllInOne.Features;
using Panik;
using UnityEngine;

namespace CloverPitAllInOne.Patches;

/// <summary>
/// Replaces MemoryPackDealUI.DealCoroutine with a trimmed version. Without auto-accept the camera
/// moves to the deal and the player is asked; with auto-accept the question and camera move are skipped.
/// On acceptance, coins up to the missing debt go to the deposit, three cards are drawn per pack,
/// and a toast lists the cards received.
/// </summary>
internal static class MemoryPackAutoPatches
{
    private static readonly AccessTools.FieldRef<MemoryPackDealUI, Coroutine> MemoryPackDealCoroutineRef =
        AccessTools.FieldRefAccess<MemoryPackDealUI, Coroutine>("dealCoroutine");

    [HarmonyPatch(typeof(MemoryPackDealUI), "DealCoroutine")]
    internal static class MemoryPackDealFastAutoPatch
    {
        /// <summary>
        /// If neither option is on, the instance is null, or anything throws, __result keeps the
        /// game's own coroutine.
        /// </summary>
        private static void Postfix(MemoryPackDealUI __instance, ref IEnumerator __result)
        {
            try
            {
                var fastDeal = CloverPitAllInOne.Config.ModConfig.FastMemoryPackAnim != null
                    && CloverPitAllInOne.Config.ModConfig.FastMemoryPackAnim.Value;
                var autoAccept = CloverPitAllInOne.Config.ModConfig.AutoAcceptMemoryPackDeal != null
                    && CloverPitAllInOne.Config.ModConfig.AutoAcceptMemoryPackDeal.Value;
                if (!fastDeal && !autoAccept)
                {
                    return;
                }

                if (__instance == null)
                {
                    return;
                }

                __result = FastMemoryPackDealCoroutine(__instance, autoAccept);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[MemoryPackAuto] {ex}");
            }
        }

        private static IEnumerator FastMemoryPackDealCoroutine(MemoryPackDealUI ui, bool autoAccept)
        {
            // Captured before any camera move so the same view can be restored at the end. It is
            // restored only on the non-auto path, which is the one that moves the camera.
            CameraController.PositionKind originalCamera = CameraController.GetPositionKind();
            // At least one pack is granted, so a bonus of 0 still gives one pack of three draws.
            int packCount = Mathf.Max(1, GameplayData.RunModifier_BonusPacksThisTime_Get());
            // With auto-accept the question is never asked, and accepted is already true.
            bool accepted = autoAccept;

            if (!autoAccept)
            {
                CameraController.SetPosition(CameraController.PositionKind.PackDeal, true, 1f);

                while (PowerupTriggerAnimController.HasAnimations())
                {
                    yield return null;
                }

                // Vanilla flow: ask the player before paying.
                DialogueScript.AnswerCallback onYes = () => accepted = true;
                DialogueScript.AnswerCallback onNo = () => accepted = false;
                if (packCount <= 1)
                {
                    DialogueScript.SetQuestionDialogue(false, onYes, onNo,
                        new[] { "DIALOGUE_SKIP_DEADLINE_PROPOSAL_0", "DIALOGUE_SKIP_DEADLINE_PROPOSAL_1" });
                }
                else
                {
                    DialogueScript.SetQuestionDialogue(false, onYes, onNo,
                        new[] { "DIALOGUE_SKIP_DEADLINE_PROPOSAL_0", "DIALOGUE_SKIP_DEADLINE_PROPOSAL_1_ALT_PLURAL" });
                }

                while (DialogueScript.IsEnabled())
                {
                    yield return null;
                }
            }

            if (accepted)
            {
                try
                {
                    var debt = GameplayData.DebtMissingGet();
                    // Pays only the smaller of coins and missing debt: 500 coins against 200 debt
                    // moves 200, while 50 coins moves 50. If nothing is paid, the deal still goes
                    // ahead and cards are still drawn.
                    var paid = System.Numerics.BigInteger.Min(GameplayData.CoinsGet(), debt);
                    if (paid > 0)
                    {
                        GameplayData.CoinsAdd(-paid, false);
                        GameplayData.DepositAdd(paid);
                        GeneralUiScript.CoinsTextInstantUpdate();
                        if (ATMScript.instance != null)
                        {
                            ATMScript.instance.InsertCoinAnimation();
                            ATMScript.instance.UpdateStrings(true);
                        }

                        // The deposit is read after the transfer and both thresholds are checked
                        // separately, so a deposit past one billion unlocks both achievements.
                        var deposit = GameplayData.DepositGet();
                        if (deposit > 1000000)
                        {
                            PlatformAPI.AchievementUnlock_FullGame(PlatformAPI.AchievementFullGame.DepositOver1M);
                        }

                        if (deposit > 1000000000)
                        {
                            PlatformAPI.AchievementUnlock_FullGame(PlatformAPI.AchievementFullGame.DepositOver1B);
                        }
                    }

                    PlatformAPI.AchievementUnlock_FullGame(PlatformAPI.AchievementFullGame.BoughtMemoryPack);

                    var boughtNow = new List<string>();
                    var cardsInserted = 0;
                    // Three draws per pack, so two packs give six draws. A draw returning None is
                    // skipped, which can leave cardsInserted below three times packCount.
                    for (int i = 0; i < packCount; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            RunModifierScript.Identifier identifier = RunModifierScript.CardGetFromPack();
                            if (identifier != RunModifierScript.Identifier.None)
                            {
                                Data.game.RunModifier_OwnedCount_Set(
                                    identifier, Data.game.RunModifier_OwnedCount_Get(identifier) + 1);
                                Data.game.RunModifier_UnlockedTimes_Set(
                                    identifier, Data.game.RunModifier_UnlockedTimes_Get(identifier) + 1);
                                cardsInserted++;
                                boughtNow.Add(Tab2MildCheatHelper.GetRunModifierDisplayName(identifier));
                            }
                        }
                    }

                    Sound.Play("SoundPackPunchOpen", 1f, 1f);
                    GameplayData.RunModifier_AcceptedDealsCounter_Set(
                        GameplayData.RunModifier_AcceptedDealsCounter_Get() + 1);

                    var allCardsUnlocked = true;
                    int cardCount = RunModifierScript.AllCardsCount();
                    // Every identifier index below the card count is checked except the default
                    // value. The first card never unlocked stops the scan, and FullPact is
                    // unlocked only when none is found.
                    for (int k = 0; k < cardCount; k++)
                    {
                        RunModifierScript.Identifier identifier = (RunModifierScript.Identifier)k;
                        if (identifier != default(RunModifierScript.Identifier)
                            && Data.game.RunModifier_UnlockedTimes_Get(identifier) <= 0)
                        {
                            allCardsUnlocked = false;
                            break;
                        }
                    }

                    if (allCardsUnlocked)
                    {
                        PowerupScript.Unlock(PowerupScript.Identifier.FullPact);
                    }

                    if (cardsInserted > 0)
                    {
                        // At most four names are listed; six cards show the first four joined by
                        // slashes, followed by +2.
                        var show = Mathf.Min(boughtNow.Count, 4);
                        var names = string.Join(" / ", boughtNow.GetRange(0, show));
                        if (boughtNow.Count > show)
                        {
                            names += $" +{boughtNow.Count - show}";
                        }

                        Tab1RuntimeController.ShowToast(
                            $"Memory Pack x{packCount} ({cardsInserted}): {names}",
                            4f);
                    }
                }
                catch (Exception ex)
                {
                    // An exception in the acceptance steps is logged. Changes already made stay in
                    // place, the remaining steps are skipped, and the cleanup below still runs.
                    Plugin.Log?.LogError($"[MemoryPackAuto] Coroutine error: {ex}");
                }

                yield return null;
            }

            // Cleanup runs whether the deal was accepted or declined.
            VirtualCursors.CursorDesiredVisibilitySet(0, false);
            if (!autoAccept)
            {
                CameraController.SetPosition(originalCamera, true, 1f);
            }

            if (ui.holder != null)
            {
                ui.holder.SetActive(false);
            }

            MemoryPackDealCoroutineRef.Invoke(ui) = null;
        }
    }
}
