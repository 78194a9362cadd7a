/*
 * Harmony prefixes that lighten five visual effects while LightweightMode is on. Three rewrite an
 * argument of a SlotMachineScript effect method to zero before it runs, one skips the lever-spark
 * effect, and one skips FlashScreen.SpawnCamera and returns null in its place. Each prefix reads
 * the setting on every call, so toggling it needs no re-patching. A null entry, as before
 * ModConfig.Init, leaves the game untouched. On an exception, each prefix logs it and lets the
 * original method run.
 */
using HarmonyLib;
using System;
using System.Numerics;
using CloverPitAllInOne.Config;

namespace CloverPitAllInOne.Patches
{
    /// <summary>
    /// Only groups the nested patch classes, each of which names its own target through its
    /// HarmonyPatch attribute.
    /// </summary>
    internal static class LightweightFxPatches
    {
        [HarmonyPatch(typeof(SlotMachineScript), "JackpotGalaxySetLevel")]
        internal static class SlotJackpotGalaxyPatch
        {
            /// <summary>
            /// Harmony injects the original's argument by matching this parameter name, and ref
            /// lets the prefix replace the value the original receives. Renaming the parameter
            /// breaks the injection.
            /// </summary>
            private static void Prefix(ref int level0To7)
            {
                try
                {
                    if (ModConfig.LightweightMode != null && ModConfig.LightweightMode.Value)
                    {
                        // For example, a call with level 5 runs as level 0.
                        level0To7 = 0;
                    }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[LightweightFx] JackpotGalaxy: {ex}"); }
            }
        }

        [HarmonyPatch(typeof(SlotMachineScript), "BurningLevelSet")]
        internal static class SlotBurningLevelPatch
        {
            /// <summary>
            /// Declared as System.Numerics.BigInteger so it matches the original's parameter type,
            /// and named to match the original's parameter.
            /// </summary>
            private static void Prefix(ref BigInteger currentSpinCoins)
            {
                try
                {
                    if (ModConfig.LightweightMode != null && ModConfig.LightweightMode.Value)
                    {
                        // The original then runs as if the current spin had zero coins.
                        currentSpinCoins = BigInteger.Zero;
                    }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[LightweightFx] BurningLevel: {ex}"); }
            }
        }

        [HarmonyPatch(typeof(SlotMachineScript), "AllArroundSparksSet")]
        internal static class SlotAllAroundSparksPatch
        {
            private static void Prefix(ref int repeatN)
            {
                try
                {
                    if (ModConfig.LightweightMode != null && ModConfig.LightweightMode.Value)
                    {
                        // The original is asked for zero repeats instead of the requested count.
                        repeatN = 0;
                    }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[LightweightFx] AllAroundSparks: {ex}"); }
            }
        }

        [HarmonyPatch(typeof(SlotMachineScript), "EffectPlay_LeverSparks")]
        internal static class SlotLeverSparksPatch
        {
            private static bool Prefix()
            {
                try
                {
                    // A bool prefix that returns false stops the original from running. This one
                    // returns true, letting the sparks play, when the entry is null or the mode is
                    // off.
                    return ModConfig.LightweightMode == null || !ModConfig.LightweightMode.Value;
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[LightweightFx] LeverSparks: {ex}"); return true; }
            }
        }

        [HarmonyPatch(typeof(Panik.FlashScreen), "SpawnCamera")]
        internal static class FlashScreenSuppressPatch
        {
            private static bool Prefix(ref Panik.FlashScreen __result)
            {
                try
                {
                    if (ModConfig.LightweightMode != null && ModConfig.LightweightMode.Value)
                    {
                        // Setting __result and returning false skips SpawnCamera, so its caller
                        // receives null instead of a FlashScreen.
                        __result = null;
                        return false;
                    }
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[LightweightFx] FlashScreen: {ex}"); }
                // Reached when the mode is off, the entry is null, or an exception was caught. In
                // each case SpawnCamera runs as normal.
                return true;
            }
        }
    }
}
