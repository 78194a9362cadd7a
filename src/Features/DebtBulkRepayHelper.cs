/*
 * Pays the current debt quota from coins in two presses. GetPreview reads the run state and
 * describes the next press. Stage 1 deposits all coins but a reserve, and always leaves at least
 * one coin owed. Stage 2 deposits the coins that remain, up to the amount still owed.
 * ExecuteBulkRepay rebuilds the preview, deposits through PerformDeposit, and tracks the last
 * Stage 1 so that a Stage 2 press that would clear several owed coins at once needs a recent Stage
 * 1.
 */
using System;
using System.Numerics;
using Panik;
using CloverPitAllInOne.Config;

namespace CloverPitAllInOne.Features
{
    public static class DebtBulkRepayHelper
    {
        public struct RepayPreview
        {
            public bool CanExecute;
            public bool IsStage2;
            public BigInteger AmountToDeposit;
            public string ButtonLabel;
            public string ReasonIfBlocked;
        }

        public static RepayPreview GetPreview()
        {
            // Every blocked branch returns with CanExecute false, AmountToDeposit zero and
            // IsStage2 false.
            var preview = new RepayPreview { AmountToDeposit = BigInteger.Zero };
            bool isJp = CloverPitAllInOne.UI.Localization.IsJapanese;

            if (GameplayData.Instance == null || ATMScript.instance == null)
            {
                preview.CanExecute = false;
                preview.ButtonLabel = isJp ? "借金一括返済（ゲーム内でのみ利用可能）" : "Bulk Debt Repay (Available in-run)";
                preview.ReasonIfBlocked = isJp ? "ラン開始前です" : "Not in a run";
                return preview;
            }

            if (ATMScript.DebtClearCutsceneIsPlaying() || ATMScript.IsDepositButtonDelayed())
            {
                preview.CanExecute = false;
                preview.ButtonLabel = isJp ? "借金一括返済（演出中...）" : "Bulk Debt Repay (Busy...)";
                preview.ReasonIfBlocked = isJp ? "返済演出の再生中です" : "Deposit cutscene is playing";
                return preview;
            }

            if (RunModifierScript.MFunc_LivingOnTheEdge_DontAllowDeposit() && !MemoryPackDealUI.IsDealRunnning())
            {
                preview.CanExecute = false;
                preview.ButtonLabel = isJp ? "借金一括返済（カード効果により返済不可）" : "Bulk Debt Repay (Blocked by Memory Card)";
                preview.ReasonIfBlocked = isJp ? "現在のメモリーカード効果で返済が制限されています" : "Blocked by current memory card effect";
                return preview;
            }

            BigInteger coins = GameplayData.CoinsGet();
            BigInteger debtMissing = GameplayData.DebtMissingGet();
            BigInteger debtIndex = GameplayData.DebtIndexGet();

            if (debtMissing <= 0)
            {
                preview.CanExecute = false;
                preview.ButtonLabel = isJp ? "借金一括返済（すでに完済済み）" : "Bulk Debt Repay (Already Cleared)";
                preview.ReasonIfBlocked = isJp ? "現在のノルマは達成済みです" : "Current debt quota is already cleared";
                return preview;
            }

            if (coins <= 0)
            {
                preview.CanExecute = false;
                preview.ButtonLabel = isJp ? "借金一括返済（所持コイン不足）" : "Bulk Debt Repay (Not Enough Coins)";
                preview.ReasonIfBlocked = isJp ? "投入できるコインがありません" : "No coins available to deposit";
                return preview;
            }

            // For example, 100 coins, reserve 1 and 50 owed give min(99, 49) = 49, leaving 1 owed.
            // With 1 owed the cap is 0, so the press falls through to Stage 2.
            BigInteger keepAmount = GetKeepAmount();
            BigInteger stage1Amount = coins > keepAmount ? (coins - keepAmount) : BigInteger.Zero;
            BigInteger safeFinalAmount = debtMissing > 1 ? (debtMissing - 1) : BigInteger.Zero;
            BigInteger stage1Deposit = BigInteger.Min(stage1Amount, safeFinalAmount);

            if (stage1Deposit > 0)
            {
                string keepLbl = ModConfig.DebtStage1KeepMode.Value == 0 ? (isJp ? "1コイン残し" : "Keep 1 Coin") : (isJp ? "次スピン代残し" : "Keep Next Spin");
                preview.CanExecute = true;
                preview.IsStage2 = false;
                preview.AmountToDeposit = stage1Deposit;
                preview.ButtonLabel = isJp ? $"[第1段階] ギリギリまで一括投入 (+{stage1Deposit.ToStringSmart()} / {keepLbl})" : $"[Stage 1] Deposit Almost All (+{stage1Deposit.ToStringSmart()} / {keepLbl})";
            }
            else
            {
                // For example, reserve 1, 1 coin and 10 owed make Stage 1 zero. Stage 2 then
                // deposits 1 without clearing, labelled as depositing all coins.
                BigInteger finalDeposit = BigInteger.Min(coins, debtMissing);
                bool isFinalClear = finalDeposit >= debtMissing;
                string finalLbl = isJp ? (isFinalClear ? "完済" : "所持金全額投入") : (isFinalClear ? "Clear Debt" : "Deposit All Coins");

                preview.CanExecute = finalDeposit > 0;
                preview.IsStage2 = true;
                preview.AmountToDeposit = finalDeposit;
                preview.ButtonLabel = isJp ? $"[第2段階] 残額を全投入して{finalLbl} (+{finalDeposit.ToStringSmart()})" : $"[Stage 2] {finalLbl} (+{finalDeposit.ToStringSmart()})";
            }

            return preview;
        }

        /// <summary>
        /// Debt index and unscaled time of the last Stage 1 deposit. An index of -1 means nothing
        /// is armed.
        /// </summary>
        private static BigInteger _stage1ArmedDebtIndex = -1;
        private static float _stage1ArmedTime = -999f;

        public static string ExecuteBulkRepay()
        {
            RepayPreview preview = GetPreview();
            if (!preview.CanExecute || preview.AmountToDeposit <= 0)
                return preview.ReasonIfBlocked ?? "現在は返済できません";

            BigInteger debtIndex = GameplayData.DebtIndexGet();
            BigInteger debtMissing = GameplayData.DebtMissingGet();
            BigInteger finalDeposit = preview.AmountToDeposit;

            // ダイレクト完済保護 (Stage 1 armed deposit)
            if (preview.IsStage2 && finalDeposit >= debtMissing && debtMissing > 1)
            {
                // A clearing Stage 2 press goes through only if a Stage 1 ran for this debt index
                // within 15 s. For example, with a reserve of 10, 15 coins and 12 owed, Stage 1
                // pays 5, leaving 10 coins and 7 owed. The next press inside 15 s pays 7 and
                // clears; a later press pays 6 and arms, and the press after that owes 1 and
                // passes.
                bool hasArmedIt = _stage1ArmedDebtIndex == debtIndex && (UnityEngine.Time.unscaledTime - _stage1ArmedTime) < 15f;
                if (!hasArmedIt)
                {
                    BigInteger oneCoinLeft = debtMissing - 1;
                    PerformDeposit(oneCoinLeft);

                    _stage1ArmedDebtIndex = debtIndex;
                    _stage1ArmedTime = UnityEngine.Time.unscaledTime;

                    return $"第1段階：完済1コイン手前まで投入 (+{oneCoinLeft.ToStringSmart()})。もう一度押すと完済します。";
                }
            }

            PerformDeposit(finalDeposit);

            // Stage 1 arms the check for this debt index, and Stage 2 disarms it.
            if (!preview.IsStage2)
            {
                _stage1ArmedDebtIndex = debtIndex;
                _stage1ArmedTime = UnityEngine.Time.unscaledTime;
                return $"第1段階：ギリギリまで投入しました (+{finalDeposit.ToStringSmart()})";
            }
            else
            {
                _stage1ArmedDebtIndex = -1;
                if (GameplayData.DebtMissingGet() <= 0) return $"第2段階：残額を投入しノルマを完済しました！ (+{finalDeposit.ToStringSmart()})";
                else return $"第2段階：所持コインをすべて投入しました (+{finalDeposit.ToStringSmart()})";
            }
        }

        /// <summary>
        /// One coin in mode 0, otherwise the maximum spin cost. A non-positive cost or an exception
        /// falls back to 1.
        /// </summary>
        private static BigInteger GetKeepAmount()
        {
            if (ModConfig.DebtStage1KeepMode != null && ModConfig.DebtStage1KeepMode.Value == 0) return 1;
            try { BigInteger spinCost = GameplayData.SpinCostMax_Get(); return spinCost > 0 ? spinCost : 1; }
            catch { return 1; }
        }

        /// <summary>
        /// Moves the coins straight into the deposit. It then refreshes the coin text, plays the
        /// sound 2 units above the ATM along with its insert animation, and resets the prompt guide
        /// to Deposit. Achievements unlock once the total deposit passes one million and one
        /// billion. Non-positive amounts do nothing.
        /// </summary>
        private static void PerformDeposit(BigInteger amount)
        {
            if (amount <= 0) return;
            GameplayData.CoinsAdd(-amount, false);
            GameplayData.DepositAdd(amount);

            GeneralUiScript.CoinsTextInstantUpdate();
            if (ATMScript.instance != null)
            {
                Panik.Sound.Play3D("SoundCoinDeposit", ATMScript.instance.transform.position + new UnityEngine.Vector3(0f, 2f, 0f), 10f, 1f, 1f, UnityEngine.AudioRolloffMode.Linear);
                ATMScript.instance.InsertCoinAnimation();
            }

            PromptGuideScript.ResetGuide();
            PromptGuideScript.SetGuideType(PromptGuideScript.GuideType.Deposit);

            BigInteger dep = GameplayData.DepositGet();
            if (dep > 1000000) PlatformAPI.AchievementUnlock_FullGame(PlatformAPI.AchievementFullGame.RichMy1);
            if (dep > 1000000000) PlatformAPI.AchievementUnlock_FullGame(PlatformAPI.AchievementFullGame.RichMy3);
        }
    }
}
