/*
 * Applies the mod's Harmony patches in two phases that each run once, and records which module ids
 * got at least one patch class in place. The core phase always installs the leaderboard upload
 * block and also the input block, unless the config switches it off. The feature phase scans
 * installed mods first. It then patches each optional module only when its config switches enable
 * it and no conflicting mod is found for its category. Both phases go through
 * PatchTypesUnconditional, which patches class by class and carries on past individual failures.
 */
using System;
using System.Collections.Generic;
using CloverPitAllInOne.Features;
using HarmonyLib;

namespace CloverPitAllInOne.Patches
{
    internal static class PatchManager
    {
        /// <summary>
        /// Ordinal set of module ids with at least one successfully patched class. Adding an id
        /// twice has no effect, so PatchedModuleCount counts distinct modules.
        /// </summary>
        private static readonly HashSet<string> _patchedModules = new HashSet<string>(StringComparer.Ordinal);
        private static bool _coreSafetyPatched;
        private static bool _featurePatchesApplied;

        public static int PatchedModuleCount => _patchedModules.Count;

        public static bool IsModulePatched(string moduleId) => _patchedModules.Contains(moduleId);

        public static void ApplyCoreSafetyPatches(Harmony harmony)
        {
            // The flag is set before patching, so a later call never reapplies, even if this one
            // partly failed. A null Harmony returns without setting it, leaving the phase
            // available for a later call.
            if (_coreSafetyPatched || harmony == null) return;
            _coreSafetyPatched = true;

            // The leaderboard block gets no config or conflict check.
            PatchTypesUnconditional(
                harmony,
                "LeaderboardBlock",
                typeof(LeaderboardBlockPatches.BlockPlayerHighscoreSetPatch),
                typeof(LeaderboardBlockPatches.BlockLeaderboardsSyncUploadPatch),
                typeof(LeaderboardBlockPatches.BlockSteamUploadCoroutinePatch));

            // Runs after the three classes above and counts them as active whatever their outcome;
            // its own hooks are not added to _patchedModules.
            LeaderboardBlockPatches.ApplySteamworksLayerPatches(harmony);

            // A config entry that is still null is treated as on, so input blocking is installed
            // unless the setting exists and is false.
            if (Config.ModConfig.BlockGameInputWhenOpen == null || Config.ModConfig.BlockGameInputWhenOpen.Value)
            {
                PatchTypesUnconditional(
                    harmony,
                    "InputBlock",
                    typeof(InputBlockPatches.PanikControlsBlockPatch),
                    typeof(InputBlockPatches.ConsolePromptInputBlockPatch),
                    typeof(InputBlockPatches.SeedMenuInputBlockPatch));
            }
        }

        public static void ApplyConditionalFeaturePatches(Harmony harmony)
        {
            // Same run-once guard as the core phase.
            if (_featurePatchesApplied || harmony == null) return;
            _featurePatchesApplied = true;

            // The scan runs once here, ahead of every conflict check made by TryPatchModule below.
            ModCompatibilityDetector.ScanInstalledMods();

            // The Japanese and English names are passed only for skip reporting; moduleId is what
            // lands in _patchedModules.
            TryPatchModule(
                harmony,
                "LightweightFx",
                "軽量化エフェクト抑制",
                "Lightweight FX",
                Config.ModConfig.LightweightMode.Value,
                ModCompatibilityDetector.ConflictCategory.QoLSpeedAndAnim,
                typeof(LightweightFxPatches.SlotJackpotGalaxyPatch),
                typeof(LightweightFxPatches.SlotBurningLevelPatch),
                typeof(LightweightFxPatches.SlotAllAroundSparksPatch),
                typeof(LightweightFxPatches.SlotLeverSparksPatch),
                typeof(LightweightFxPatches.FlashScreenSuppressPatch));

            TryPatchModule(
                harmony,
                "LogSuppress",
                "不要ログ抑制",
                "Log Suppression",
                Config.ModConfig.SuppressUnnecessaryLogs.Value,
                ModCompatibilityDetector.ConflictCategory.None,
                typeof(LogSuppressPatches.ConsolePromptLogSuppressPatch),
                typeof(LogSuppressPatches.ConsolePromptLogWarningSuppressPatch));

            // Any of three settings turns the module on. The 1.01 threshold treats a multiplier of
            // exactly 1.0, or slightly above it such as 1.005, as off, while 1.5 enables the
            // module even with EnableSlotSpeedPatch false.
            bool anySlotSpeedEnabled =
                Config.ModConfig.EnableSlotSpeedPatch.Value ||
                Config.ModConfig.SlotSpeedMultiplier.Value > 1.01f ||
                Config.ModConfig.ShortenPayoutAnim.Value;

            TryPatchModule(
                harmony,
                "SlotSpeed",
                "スロット演出倍速",
                "Slot Speed",
                anySlotSpeedEnabled,
                ModCompatibilityDetector.ConflictCategory.QoLSpeedAndAnim,
                typeof(SlotSpeedPatches.PowerupTriggerAnimScopePatch),
                typeof(SlotSpeedPatches.SafeSlotSpeedPatch),
                typeof(SlotSpeedPatches.SlotAutoSpinDelaySpeedPatch));

            TryPatchModule(
                harmony,
                "SpeedUpSfx",
                "倍速時SE自動低下",
                "Speed-Up SFX Auto-Lower",
                Config.ModConfig.ReduceSfxDuringSpeedUp.Value,
                ModCompatibilityDetector.ConflictCategory.None,
                typeof(SpeedUpSfxPatches.SpeedUpSfxVolumeReductionPatch));

            // Any one of five switches enables the whole module, and all eleven classes below are
            // patched together; which switch is set is not consulted here.
            bool anySlotUltraEnabled =
                Config.ModConfig.UltraFastSlotMode.Value ||
                Config.ModConfig.HideSlotScoreTexts.Value ||
                Config.ModConfig.HideSlotPatternIcons.Value ||
                Config.ModConfig.SkipCharmTriggerPopups.Value ||
                Config.ModConfig.HideSlotCoinEffects.Value;

            TryPatchModule(
                harmony,
                "SlotUltraFast",
                "スロット超高速化・演出非表示",
                "Slot Ultra-Fast & Visual Cuts",
                anySlotUltraEnabled,
                ModCompatibilityDetector.ConflictCategory.QoLSpeedAndAnim,
                typeof(SlotUltraFastPatches.SpinCoroutineFastForwardPatch),
                typeof(SlotUltraFastPatches.BootUpCoroutineFastForwardPatch),
                typeof(SlotUltraFastPatches.NoMoreSpinsCoroutineFastForwardPatch),
                typeof(SlotUltraFastPatches.SymbolReplacementFastForwardPatch),
                typeof(SlotUltraFastPatches.SpinWinTextFastForwardPatch),
                typeof(SlotUltraFastPatches.HideSlotScoreTextPatch),
                typeof(SlotUltraFastPatches.HideSpinWinBannerPatch),
                typeof(SlotUltraFastPatches.HideSpecialPatternIconPatch),
                typeof(SlotUltraFastPatches.HideScoreSquarePatch),
                typeof(SlotUltraFastPatches.HideSlotCoinParticlesPatch),
                typeof(SlotUltraFastPatches.SkipCharmTriggerPopupPatch));

            TryPatchModule(
                harmony,
                "CameraTransitionSkip",
                "カメラ移動スキップ",
                "Camera Transition Skip",
                Config.ModConfig.SkipCameraTransitions.Value,
                ModCompatibilityDetector.ConflictCategory.CameraAndFov,
                typeof(CameraTransitionSkipPatches.SkipCameraTransitionPatch));

            TryPatchModule(
                harmony,
                "CameraShakeDisable",
                "カメラ揺れ無効化",
                "Camera Shake Disable",
                Config.ModConfig.DisableCameraShake.Value,
                ModCompatibilityDetector.ConflictCategory.CameraAndFov,
                typeof(CameraShakeDisablePatches.DisableCameraShakePatch),
                typeof(CameraShakeDisablePatches.DisableCameraShakeUpdatePatch));

            TryPatchModule(
                harmony,
                "CameraFovOverride",
                "カメラFOV変更",
                "Camera FOV Override",
                Config.ModConfig.OverrideFov.Value,
                ModCompatibilityDetector.ConflictCategory.CameraAndFov,
                typeof(CameraFovOverridePatches.CustomFovPatch));

            TryPatchModule(
                harmony,
                "NumberFormat",
                "指数表記の単位変換",
                "Large Number Formatting",
                Config.ModConfig.FormatLargeNumbers.Value,
                ModCompatibilityDetector.ConflictCategory.OverflowAndNumberFormat,
                typeof(NumberFormatPatches.BigIntegerToStringSmartPatch),
                typeof(NumberFormatPatches.DoubleToStringSmartPatch));

            TryPatchModule(
                harmony,
                "AtmBulkRepay",
                "ATMボタン2段階一括返済連動",
                "ATM Bulk Repay Hook",
                Config.ModConfig.ApplyBulkRepayToAtmButton.Value,
                ModCompatibilityDetector.ConflictCategory.None,
                typeof(AtmBulkRepayPatches.AtmBulkDepositPatch));

            TryPatchModule(
                harmony,
                "RoundStartBackup",
                "ラウンド開始自動バックアップ",
                "Round-Start Auto Backup",
                Config.ModConfig.AutoBackupSaveOnRoundStart.Value,
                ModCompatibilityDetector.ConflictCategory.None,
                typeof(RoundStartBackupPatches.RoundStartAutoBackupPatch));

            // Enabled when either memory pack setting is on; both share the one patch class.
            TryPatchModule(
                harmony,
                "MemoryPackAuto",
                "メモリーパック短縮・自動開封",
                "Memory Pack Fast Auto-Open",
                Config.ModConfig.FastMemoryPackAnim.Value || Config.ModConfig.AutoAcceptMemoryPackDeal.Value,
                ModCompatibilityDetector.ConflictCategory.QoLSpeedAndAnim,
                typeof(MemoryPackAutoPatches.MemoryPackDealFastAutoPatch));

            // Any of three phone settings enables all three patch classes.
            TryPatchModule(
                harmony,
                "PhoneControl",
                "電話無料リロール・日記4択・選択肢自由化",
                "Phone Control",
                Config.ModConfig.FreePhoneReroll.Value ||
                Config.ModConfig.DiaryWorksInDrawer.Value ||
                Config.ModConfig.EnablePhoneOverridePatch.Value,
                ModCompatibilityDetector.ConflictCategory.None,
                typeof(PhoneControlPatches.FreePhoneRerollPatch),
                typeof(PhoneControlPatches.DiaryInDrawerPhoneChoicesPatch),
                typeof(PhoneControlPatches.PhoneAbilityOverridePatch));

            // The count covers the whole set, so it also includes LeaderboardBlock and InputBlock
            // when the core phase recorded them.
            Plugin.Log?.LogInfo($"[PatchManager] Applied {_patchedModules.Count} conditional patch module(s) safely [QoL].");
        }

        /// <summary>
        /// A disabled module is left out silently. A conflicting one is recorded as skipped, with
        /// the conflicting mod list, and gets no patches. Only a module that passes both checks is
        /// patched.
        /// </summary>
        private static void TryPatchModule(
            Harmony harmony,
            string moduleId,
            string jpName,
            string enName,
            bool enabled,
            ModCompatibilityDetector.ConflictCategory conflictCategory,
            params Type[] patchTypes)
        {
            if (!enabled) return;

            string conflicts;
            if (ModCompatibilityDetector.TryGetConflictingMods(conflictCategory, out conflicts))
            {
                ModCompatibilityDetector.RecordModuleSkipped(moduleId, jpName, enName, conflicts);
                return;
            }

            PatchTypesUnconditional(harmony, moduleId, patchTypes);
        }

        /// <summary>
        /// Patches each class on its own, so one failure is logged without stopping the rest. Null
        /// entries are passed over, and an empty or null list does nothing.
        /// </summary>
        private static void PatchTypesUnconditional(Harmony harmony, string moduleId, params Type[] patchTypes)
        {
            if (patchTypes == null || patchTypes.Length == 0) return;

            bool patchedAny = false;
            for (int i = 0; i < patchTypes.Length; i++)
            {
                Type patchType = patchTypes[i];
                if (patchType == null) continue;

                try
                {
                    harmony.CreateClassProcessor(patchType).Patch();
                    patchedAny = true;
                }
                catch (Exception ex)
                {
                    Plugin.Log?.LogError($"[PatchManager] Failed to patch {patchType.FullName}: {ex}");
                }
            }

            // The id is recorded if any class succeeded: a module of five classes where one throws
            // still counts as patched, with four active. If every class fails, the id is not
            // added.
            if (patchedAny) _patchedModules.Add(moduleId);
        }
    }
}
