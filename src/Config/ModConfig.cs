/*
 * Holds the mod's settings as static ConfigEntry objects, which Init creates through
 * ConfigFile.Bind under the UI, Safety, QoL and Fun sections, and offers two preset methods that
 * overwrite fixed subsets of those entries. Every property is null until Init has run, so Init
 * must come before any preset call or any read of Value. The Harmony patches in this mod
 * null-check an entry before reading it. Each value is stored in the BepInEx config file under its
 * section and key name. Entries bound with AcceptableValueRange or AcceptableValueList are held to
 * those limits by BepInEx.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace CloverPitAllInOne.Config
{
    /// <summary>
    /// Static, so one set of entries is shared by the whole plug-in. The private setters mean only
    /// this class assigns the entry objects, though any code can change an entry's Value.
    /// </summary>
    public static class ModConfig
    {
        public static ConfigEntry<string> LanguageMode { get; private set; }
        public static ConfigEntry<KeyboardShortcut> MenuToggleKey { get; private set; }
        public static ConfigEntry<bool> BlockGameInputWhenOpen { get; private set; }
        public static ConfigEntry<bool> MenuFullScreenMode { get; private set; }
        /// <summary>
        /// No acceptable values are given here, so any string found in the config file is accepted
        /// unchanged, including a tab name that does not exist.
        /// </summary>
        public static ConfigEntry<string> SelectedSidebarTab { get; private set; }
        public static ConfigEntry<int> SelectedSubTabQoL { get; private set; }
        public static ConfigEntry<int> SelectedSubTabSandbox { get; private set; }
        public static ConfigEntry<int> FontSize { get; private set; }
        public static ConfigEntry<float> UiScale { get; private set; }
        public static ConfigEntry<float> WindowX { get; private set; }
        public static ConfigEntry<float> WindowY { get; private set; }
        public static ConfigEntry<float> WindowWidth { get; private set; }
        public static ConfigEntry<float> WindowHeight { get; private set; }
        public static ConfigEntry<bool> AutoDetectConflictingMods { get; private set; }

        /// <summary>
        /// Public so other code can refer to the same section names. Renaming a section or key
        /// moves the entry to a new spot in the config file: the old stored value is not picked up,
        /// and the entry starts from its default.
        /// </summary>
        public const string SectionUI     = "UI";
        public const string SectionQoL    = "QoL";
        public const string SectionFun    = "Fun";
        public const string SectionSafety = "Safety";

        /// <summary>
        /// These tags only become part of the description text written to the config file. Nothing
        /// in this class makes an entry apply live or only after a restart; that depends on when
        /// other code reads the entry.
        /// </summary>
        private const string TagLive    = " (Live / 即時反映)";
        private const string TagRestart = " (Requires Restart / 再起動が必要)";

        /// <summary>
        /// For each entry, Bind returns the value already stored in the config file under that
        /// section and key, or the given default when there is none. A value outside an entry's
        /// acceptable range or list is brought back within it by BepInEx.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // --- Section: UI ---
            LanguageMode = config.Bind(SectionUI, "Language", "Auto", new ConfigDescription("UI language: Auto / English / Japanese" + TagLive, new AcceptableValueList<string>("Auto", "English", "Japanese")));
            // The default shortcut is F1 alone, with no modifier keys.
            MenuToggleKey = config.Bind(SectionUI, "MenuToggleKey", new KeyboardShortcut(KeyCode.F1), "Hotkey to toggle the Mod Menu" + TagLive);
            BlockGameInputWhenOpen = config.Bind(SectionUI, "BlockGameInputWhenOpen", true, "Block all mouse/keyboard/gamepad inputs to the game while F1 menu is open" + TagRestart);
            MenuFullScreenMode = config.Bind(SectionUI, "MenuFullScreenMode", true, "Display menu as wide full-screen overlay (~88%) with dark backdrop (false = compact window)" + TagLive);

            SelectedSidebarTab = config.Bind(SectionUI, "SelectedSidebarTab", "Home", "Last opened sidebar category tab" + TagLive);
            // The ranges bound the saved sub-tab indices to 0-3 for QoL and 0-5 for Sandbox. A
            // larger stored index such as 7 is clamped to the upper bound.
            SelectedSubTabQoL = config.Bind(SectionUI, "SelectedSubTabQoL", 0, new ConfigDescription("Last opened QoL sub-tab" + TagLive, new AcceptableValueRange<int>(0, 3)));
            SelectedSubTabSandbox = config.Bind(SectionUI, "SelectedSubTabSandbox", 0, new ConfigDescription("Last opened Sandbox sub-tab" + TagLive, new AcceptableValueRange<int>(0, 5)));

            // For example, a FontSize of 30 in the file is clamped to 22, and 8 is clamped to 11.
            FontSize = config.Bind(SectionUI, "FontSize", 14, new ConfigDescription("Menu font size in pixels" + TagLive, new AcceptableValueRange<int>(11, 22)));
            UiScale = config.Bind(SectionUI, "UiScale", 1.0f, new ConfigDescription("Global UI scale multiplier (0.8x-1.5x)" + TagLive, new AcceptableValueRange<float>(0.8f, 1.5f)));
            // WindowX and WindowY have no range, so the -1 default and any position are accepted.
            // The description treats -1 as centered.
            WindowX = config.Bind(SectionUI, "WindowX", -1.0f, "Saved compact window X position (-1 = center)" + TagLive);
            WindowY = config.Bind(SectionUI, "WindowY", -1.0f, "Saved compact window Y position (-1 = center)" + TagLive);
            // The width range 560-1300 and height range 420-1000 both contain the 760 by 640
            // default.
            WindowWidth = config.Bind(SectionUI, "WindowWidth", 760f, new ConfigDescription("Saved compact window width" + TagLive, new AcceptableValueRange<float>(560f, 1300f)));
            WindowHeight = config.Bind(SectionUI, "WindowHeight", 640f, new ConfigDescription("Saved compact window height" + TagLive, new AcceptableValueRange<float>(420f, 1000f)));
            // Bound under the Safety section even though it sits among UI entries. Only the
            // section argument decides where it is stored in the file.
            AutoDetectConflictingMods = config.Bind(SectionSafety, "AutoDetectConflictingMods", true, "Scan BepInEx plugins at startup and auto-skip overlapping patches when other QoL/Overflow/Camera mods are detected" + TagRestart);

            // The QuickBar, Mini HUD and number-format entries are bound here, although their
            // properties are declared further down the class.
            ShowQuickBar = config.Bind(SectionUI, "ShowQuickBar", true, "Show compact corner QuickBar" + TagLive);
            // Corners are indices 0-3, mapped as the description gives them. The defaults place
            // the QuickBar at 2 and the Mini HUD at 1, so the two start in different corners.
            QuickBarCorner = config.Bind(SectionUI, "QuickBarCorner", 2, new ConfigDescription("QuickBar corner (0: TL, 1: TR, 2: BL, 3: BR)" + TagLive, new AcceptableValueRange<int>(0, 3)));
            ShowMiniHud = config.Bind(SectionUI, "ShowMiniHud", false, "Show corner Mini HUD (666%, spins, symbol rates, battery)" + TagLive);
            MiniHudCorner = config.Bind(SectionUI, "MiniHudCorner", 1, new ConfigDescription("Mini HUD corner (0: TL, 1: TR, 2: BL, 3: BR)" + TagLive, new AcceptableValueRange<int>(0, 3)));
            MiniHudShow666AndSpins = config.Bind(SectionUI, "MiniHudShow666AndSpins", true, "Show 666% and spin counters on Mini HUD" + TagLive);
            MiniHudShowSymbolRates = config.Bind(SectionUI, "MiniHudShowSymbolRates", true, "Show symbol rates on Mini HUD" + TagLive);
            MiniHudShowBattery = config.Bind(SectionUI, "MiniHudShowBattery", true, "Show red-button charm battery warnings on Mini HUD" + TagLive);

            // The on/off switch for formatting is tagged restart, while the unit style and the
            // threshold below are tagged live.
            FormatLargeNumbers = config.Bind(SectionUI, "FormatLargeNumbers", false, "Format large scientific numbers into readable units (K/M/B/T or Japanese units)" + TagRestart);
            LargeNumberUnitStyle = config.Bind(SectionUI, "LargeNumberUnitStyle", 0, new ConfigDescription("Unit style (0: K/M/B/T/Qa, 1: Japanese)" + TagLive, new AcceptableValueRange<int>(0, 1)));
            LargeNumberThresholdMode = config.Bind(SectionUI, "LargeNumberThresholdMode", 0, new ConfigDescription("Formatting threshold (0: 1T+, 1: 1M+, 2: 1K/1万+)" + TagLive, new AcceptableValueRange<int>(0, 2)));

            // --- Section: QoL ---
            LightweightMode = config.Bind(SectionQoL, "LightweightMode", false, "Disable heavy high-debt FX (galaxy, burning, sparks, flashes)" + TagRestart);
            SuppressUnnecessaryLogs = config.Bind(SectionQoL, "SuppressUnnecessaryLogs", false, "Suppress noisy in-game console info/warning logs" + TagRestart);
            EnableSlotSpeedPatch = config.Bind(SectionQoL, "EnableSlotSpeedPatch", true, "Enable slot reel/payout speed Harmony patch (preserves charm trigger speed)" + TagRestart);
            // The range is 1.0-10.0, and the 1.0 default is the unsped value that the toggle key's
            // description names.
            SlotSpeedMultiplier = config.Bind(SectionQoL, "SlotSpeedMultiplier", 1.0f, new ConfigDescription("Slot reel/payout speed multiplier (1.0x-10.0x)" + TagLive, new AcceptableValueRange<float>(1.0f, 10.0f)));
            // The lower bound of 1.25, rather than 1.0, keeps the toggle target from equalling the
            // 1.0 end that the toggle key's description names.
            SpeedToggleSavedMultiplier = config.Bind(SectionQoL, "SpeedToggleSavedMultiplier", 3.0f, new ConfigDescription("Target multiplier for Speed Hotkey toggle" + TagLive, new AcceptableValueRange<float>(1.25f, 10.0f)));
            SpeedToggleKey = config.Bind(SectionQoL, "SpeedToggleKey", new KeyboardShortcut(KeyCode.F2), "Hotkey to toggle slot speed-up (1.0x <-> saved multiplier)" + TagLive);
            ShortenPayoutAnim = config.Bind(SectionQoL, "ShortenPayoutAnim", false, "Shorten slot reel stop and payout animations (keeps charm animations normal)" + TagLive);
            ReduceSfxDuringSpeedUp = config.Bind(SectionQoL, "ReduceSfxDuringSpeedUp", true, "Automatically lower SFX volume while slot speed-up is active" + TagRestart);
            // The range is 0.0-1.0, where 0 mutes sound effects and 1 leaves them unchanged. The
            // 0.35 default is also the fallback that SpeedUpSfxVolumeReductionPatch uses when this
            // entry is null.
            SpeedUpSfxVolumeScale = config.Bind(SectionQoL, "SpeedUpSfxVolumeScale", 0.35f, new ConfigDescription("SFX volume scale during speed-up (0.0-1.0)" + TagLive, new AcceptableValueRange<float>(0.0f, 1.0f)));
            UltraFastSlotMode = config.Bind(SectionQoL, "UltraFastSlotMode", false, "Fast-forward slot coroutines for minimal spin time" + TagRestart);
            HideSlotScoreTexts = config.Bind(SectionQoL, "HideSlotScoreTexts", false, "Hide floating slot score numbers and win banners" + TagRestart);
            HideSlotPatternIcons = config.Bind(SectionQoL, "HideSlotPatternIcons", false, "Hide giant special pattern icons and winning cell squares" + TagRestart);
            SkipCharmTriggerPopups = config.Bind(SectionQoL, "SkipCharmTriggerPopups", false, "Skip 3D charm trigger popups and execute effects immediately" + TagRestart);
            HideSlotCoinEffects = config.Bind(SectionQoL, "HideSlotCoinEffects", false, "Hide coin and star burst particles on slot wins" + TagRestart);
            SkipCameraTransitions = config.Bind(SectionQoL, "SkipCameraTransitions", false, "Skip camera transition animations for instant viewpoint switching" + TagRestart);
            OverrideFov = config.Bind(SectionQoL, "OverrideFov", false, "Override camera Field of View (FOV) with CustomFov" + TagRestart);
            // The range is 45-110 degrees with a 60 default.
            CustomFov = config.Bind(SectionQoL, "CustomFov", 60f, new ConfigDescription("Custom camera FOV in degrees (45-110, vanilla 60)" + TagLive, new AcceptableValueRange<float>(45f, 110f)));
            DisableCameraShake = config.Bind(SectionQoL, "DisableCameraShake", false, "Disable all camera screen shake effects" + TagRestart);
            // Only two modes exist, 0 and 1, with 1 as the default.
            DebtStage1KeepMode = config.Bind(SectionQoL, "DebtStage1KeepMode", 1, new ConfigDescription("Stage 1 bulk repay keep mode (0: Keep 1 coin, 1: Keep next spin cost)" + TagLive, new AcceptableValueRange<int>(0, 1)));
            ApplyBulkRepayToAtmButton = config.Bind(SectionQoL, "ApplyBulkRepayToAtmButton", false, "Apply 2-stage bulk repayment when pressing the in-game ATM button" + TagRestart);
            DebtBulkRepayKey = config.Bind(SectionQoL, "DebtBulkRepayKey", new KeyboardShortcut(KeyCode.F3), "Hotkey to run 2-stage bulk debt repayment" + TagLive);
            AutoCollectInterest = config.Bind(SectionQoL, "AutoCollectInterest", false, "Automatically collect interest during preparation phase" + TagLive);
            AutoSpinEnabled = config.Bind(SectionQoL, "AutoSpinEnabled", false, "Automatically enable slot auto-spin when spins remain" + TagLive);
            AutoBackupSaveOnRoundStart = config.Bind(SectionQoL, "AutoBackupSaveOnRoundStart", false, "Automatically back up save files (.json) on round start (keeps latest 30)" + TagRestart);
            FastMemoryPackAnim = config.Bind(SectionQoL, "FastMemoryPackAnim", false, "Shorten Memory Pack acquisition animation and auto-open all cards" + TagRestart);
            AutoAcceptMemoryPackDeal = config.Bind(SectionQoL, "AutoAcceptMemoryPackDeal", false, "Automatically accept Memory Pack deal prompt on ATM press" + TagRestart);
            AutoPickCharmsEnabled = config.Bind(SectionQoL, "AutoPickCharmsEnabled", false, "Auto-buy shop charms matching the Priority Whitelist" + TagLive);
            AutoPickStopIfNotInList = config.Bind(SectionQoL, "AutoPickStopIfNotInList", true, "Safety stop: pause auto-pick to manual if shop has only non-whitelisted charms" + TagLive);
            // The whitelist is stored as one free-form string with an empty default. Nothing here
            // checks that the identifiers are valid.
            AutoPickWhitelistIds = config.Bind(SectionQoL, "AutoPickWhitelistIds", "", "Comma-separated priority whitelist of PowerupScript.Identifier" + TagLive);
            AutoPickPresetName = config.Bind(SectionQoL, "AutoPickPresetName", "Custom", "Last applied Auto-Pick build preset name" + TagLive);

            // --- Section: Fun ---
            FreePhoneReroll = config.Bind(SectionFun, "FreePhoneReroll", false, "[Optional / 任意] Set phone reroll ticket cost to 0. バニラバランスに影響します (Affects vanilla balance)" + TagRestart);
            DiaryWorksInDrawer = config.Bind(SectionFun, "DiaryWorksInDrawer", false, "[Optional / 任意] Enable 4 phone choices even when DearDiary is in a drawer. バニラバランスに影響します (Affects vanilla balance)" + TagRestart);
            EnablePhoneOverridePatch = config.Bind(SectionFun, "EnablePhoneOverridePatch", false, "[Optional / 任意] Enable custom phone ability slot override patch (Default OFF for pure QoL). バニラバランスに影響します (Affects vanilla balance)" + TagRestart);
        }

        /// <summary>
        /// Overwrites only the entries listed below. UI layout, hotkeys, FOV override, SFX scale,
        /// debt and auto-pick options, AutoSpin, AutoBackupSaveOnRoundStart and
        /// AutoAcceptMemoryPackDeal all keep their current values. Calling this before Init throws
        /// NullReferenceException, because the properties are still null.
        /// </summary>
        public static void ApplyPresetComfortOnly()
        {
            // Each assignment goes through ConfigEntry.Value, so BepInEx applies the entry's range
            // and raises SettingChanged when the value actually changes.
            LightweightMode.Value = true;
            SuppressUnnecessaryLogs.Value = true;
            EnableSlotSpeedPatch.Value = true;
            // The running multiplier and the toggle target are both set to 3.0, inside the
            // 1.0-10.0 and 1.25-10.0 ranges.
            SlotSpeedMultiplier.Value = 3.0f;
            SpeedToggleSavedMultiplier.Value = 3.0f;
            ReduceSfxDuringSpeedUp.Value = true;
            ShortenPayoutAnim.Value = true;
            UltraFastSlotMode.Value = false;
            HideSlotScoreTexts.Value = false;
            HideSlotPatternIcons.Value = false;
            SkipCharmTriggerPopups.Value = false;
            HideSlotCoinEffects.Value = true;
            SkipCameraTransitions.Value = true;
            DisableCameraShake.Value = true;
            AutoCollectInterest.Value = true;
            FastMemoryPackAnim.Value = true;
            FormatLargeNumbers.Value = true;
            ShowMiniHud.Value = true;
            MiniHudShow666AndSpins.Value = true;
            MiniHudShowSymbolRates.Value = true;
            MiniHudShowBattery.Value = true;
            ShowQuickBar.Value = true;
            // This preset turns off the three balance-affecting Fun options. ApplyPresetTesting
            // leaves them as they are.
            FreePhoneReroll.Value = false;
            DiaryWorksInDrawer.Value = false;
            EnablePhoneOverridePatch.Value = false;
        }

        /// <summary>
        /// Compared with ApplyPresetComfortOnly, this preset raises both multipliers to 6.0 and
        /// turns on UltraFastSlotMode, score and pattern hiding, save backups and the memory-pack
        /// auto-accept. It does not touch the Fun entries. Like the other preset, it needs Init to
        /// have run first.
        /// </summary>
        public static void ApplyPresetTesting()
        {
            LightweightMode.Value = true;
            // Left off here, so the ConsolePrompt Log and LogWarning prefixes let those calls run
            // under this preset.
            SuppressUnnecessaryLogs.Value = false;
            EnableSlotSpeedPatch.Value = true;
            SlotSpeedMultiplier.Value = 6.0f;
            SpeedToggleSavedMultiplier.Value = 6.0f;
            ReduceSfxDuringSpeedUp.Value = true;
            ShortenPayoutAnim.Value = true;
            UltraFastSlotMode.Value = true;
            HideSlotScoreTexts.Value = true;
            HideSlotPatternIcons.Value = true;
            // Charm trigger popups stay enabled in both presets.
            SkipCharmTriggerPopups.Value = false;
            HideSlotCoinEffects.Value = true;
            SkipCameraTransitions.Value = true;
            DisableCameraShake.Value = true;
            AutoCollectInterest.Value = true;
            AutoBackupSaveOnRoundStart.Value = true;
            FastMemoryPackAnim.Value = true;
            AutoAcceptMemoryPackDeal.Value = true;
            FormatLargeNumbers.Value = true;
            ShowMiniHud.Value = true;
            MiniHudShow666AndSpins.Value = true;
            MiniHudShowSymbolRates.Value = true;
            MiniHudShowBattery.Value = true;
            ShowQuickBar.Value = true;
        }

        /// <summary>
        /// Declared after the methods but assigned in Init like the properties above. Member order
        /// in a class does not change that.
        /// </summary>
        public static ConfigEntry<bool> ShowQuickBar { get; private set; }
        public static ConfigEntry<int> QuickBarCorner { get; private set; }
        public static ConfigEntry<bool> ShowMiniHud { get; private set; }
        public static ConfigEntry<int> MiniHudCorner { get; private set; }
        public static ConfigEntry<bool> MiniHudShow666AndSpins { get; private set; }
        public static ConfigEntry<bool> MiniHudShowSymbolRates { get; private set; }
        public static ConfigEntry<bool> MiniHudShowBattery { get; private set; }

        public static ConfigEntry<bool> FormatLargeNumbers { get; private set; }
        public static ConfigEntry<int> LargeNumberUnitStyle { get; private set; }      // 0: K/M/B/T/Qa, 1: Japanese

        public static ConfigEntry<int> LargeNumberThresholdMode { get; private set; }  // 0: 1T+, 1: 1M+, 2: 1K/1万+

        public static ConfigEntry<bool> LightweightMode { get; private set; }
        public static ConfigEntry<bool> SuppressUnnecessaryLogs { get; private set; }
        public static ConfigEntry<bool> EnableSlotSpeedPatch { get; private set; }
        public static ConfigEntry<float> SlotSpeedMultiplier { get; private set; }
        public static ConfigEntry<float> SpeedToggleSavedMultiplier { get; private set; }
        public static ConfigEntry<KeyboardShortcut> SpeedToggleKey { get; private set; }
        public static ConfigEntry<bool> ShortenPayoutAnim { get; private set; }

        public static ConfigEntry<bool> ReduceSfxDuringSpeedUp { get; private set; }
        public static ConfigEntry<float> SpeedUpSfxVolumeScale { get; private set; }
        public static ConfigEntry<bool> UltraFastSlotMode { get; private set; }
        public static ConfigEntry<bool> HideSlotScoreTexts { get; private set; }
        public static ConfigEntry<bool> HideSlotPatternIcons { get; private set; }
        public static ConfigEntry<bool> SkipCharmTriggerPopups { get; private set; }
        public static ConfigEntry<bool> HideSlotCoinEffects { get; private set; }

        public static ConfigEntry<bool> SkipCameraTransitions { get; private set; }
        public static ConfigEntry<bool> OverrideFov { get; private set; }
        public static ConfigEntry<float> CustomFov { get; private set; }
        public static ConfigEntry<bool> DisableCameraShake { get; private set; }

        public static ConfigEntry<int> DebtStage1KeepMode { get; private set; }
        public static ConfigEntry<bool> ApplyBulkRepayToAtmButton { get; private set; }
        public static ConfigEntry<KeyboardShortcut> DebtBulkRepayKey { get; private set; }

        public static ConfigEntry<bool> AutoCollectInterest { get; private set; }
        public static ConfigEntry<bool> AutoSpinEnabled { get; private set; }
        public static ConfigEntry<bool> AutoBackupSaveOnRoundStart { get; private set; }

        public static ConfigEntry<bool> FastMemoryPackAnim { get; private set; }
        public static ConfigEntry<bool> AutoAcceptMemoryPackDeal { get; private set; }

        public static ConfigEntry<bool> AutoPickCharmsEnabled { get; private set; }
        public static ConfigEntry<bool> AutoPickStopIfNotInList { get; private set; }
        public static ConfigEntry<string> AutoPickWhitelistIds { get; private set; }
        public static ConfigEntry<string> AutoPickPresetName { get; private set; }

        public static ConfigEntry<bool> FreePhoneReroll { get; private set; }
        public static ConfigEntry<bool> DiaryWorksInDrawer { get; private set; }
        public static ConfigEntry<bool> EnablePhoneOverridePatch { get; private set; }
    }
}
