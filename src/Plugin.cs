/*
 * Sets up the standalone QoL edition under BepInEx, unless the all-in-one edition's plugin ID is
 * registered, in which case it stands down. Awake performs the first check, loads config, applies
 * the core Harmony patches and creates a hidden, persistent host object that carries the menu UI
 * and the runtime controller. Start repeats the check and, on a match, destroys the host and
 * removes every patch made under this plugin's ID. Otherwise Start applies the conditional feature
 * patches. Awake builds the shared static `_harmony` and `_hostObject`, and Start uses them.
 */
using BepInEx;
using CloverPitAllInOne.Config;
using CloverPitAllInOne.Features;
using CloverPitAllInOne.Patches;
using CloverPitAllInOne.UI;
using HarmonyLib;
using UnityEngine;

namespace CloverPitAllInOne
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string AllInOneGuid = "com.cloverpit.allinone";
        public const string PluginGuid = "com.cloverpit.qol";
        public const string PluginName = "CloverPit QoL";
        public const string PluginVersion = "2.0.0";
        public const string PackageEdition = "QoL";
        public const int UiWindowId = 472911;
        private const string HostObjectName = "CloverPitQoL_Host";

        /// <summary>
        /// Static guard so that a second Awake, such as from another instance of this component,
        /// returns at once instead of creating a second Harmony instance and host object.
        /// </summary>
        private static bool _initialized;
        private static Harmony _harmony;
        private static GameObject _hostObject;

        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }
        public static bool IsAutoDisabledByAllInOne { get; private set; }

        private void Awake()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            Log = Logger;

            // The chainloader's registry is null-checked before the lookup; when it is null the
            // plugin proceeds as if no all-in-one edition were present.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos != null && BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(AllInOneGuid))
            {
                IsAutoDisabledByAllInOne = true;
                Log.LogWarning("[CloverPit QoL] CloverPitAllInOne (com.cloverpit.allinone) を検知したため、重複競合を防ぐため単体版 (com.cloverpit.qol) を自動停止しました。 / Detected CloverPitAllInOne (com.cloverpit.allinone); auto-disabled standalone CloverPit QoL (com.cloverpit.qol) to prevent conflicts.");
                // Start also returns early on `IsAutoDisabledByAllInOne`, so a disabled instance
                // never applies the conditional patches.
                enabled = false;
                return;
            }

            ModConfig.Init(Config);
            _harmony = new Harmony(PluginGuid);
            PatchManager.ApplyCoreSafetyPatches(_harmony);

            _hostObject = new GameObject(HostObjectName);
            // The hide flags keep the host out of the hierarchy and out of scene saves, and
            // DontDestroyOnLoad keeps the menu and controller alive across scene loads.
            _hostObject.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(_hostObject);
            _hostObject.AddComponent<ModMenuUI>();
            _hostObject.AddComponent<Tab1RuntimeController>();

            Log.LogInfo($"{PluginName} v{PluginVersion} [{PackageEdition}] awake (Toggle: {ModConfig.MenuToggleKey.Value}, Lang: {ModConfig.LanguageMode.Value} -> {Localization.CurrentLanguage}, Leaderboard: Disabled)");
        }

        private void Start()
        {
            if (IsAutoDisabledByAllInOne)
            {
                return;
            }
            if (BepInEx.Bootstrap.Chainloader.PluginInfos != null && BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(AllInOneGuid))
            {
                IsAutoDisabledByAllInOne = true;
                Log.LogWarning("[CloverPit QoL] CloverPitAllInOne (com.cloverpit.allinone) を検知したため単体版を停止します。 / Detected CloverPitAllInOne; shutting down standalone CloverPit QoL.");
                if (_hostObject != null)
                {
                    UnityEngine.Object.Destroy(_hostObject);
                }
                // Reverts both the core patches from Awake and anything else patched under this
                // Harmony ID.
                _harmony?.UnpatchAll(_harmony.Id);
                enabled = false;
                return;
            }

            // The feature patches are deferred to Start, after Awake has initialized config and
            // the host components.
            PatchManager.ApplyConditionalFeaturePatches(_harmony);
        }
    }
}
