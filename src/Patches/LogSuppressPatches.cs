/*
 * Harmony prefixes that skip ConsolePrompt.Log and ConsolePrompt.LogWarning entirely while
 * SuppressUnnecessaryLogs is on, by returning false. No other ConsolePrompt method is patched
 * here. A null entry, the setting being off, or an exception inside a prefix all let the original
 * call run.
 */
using HarmonyLib;
using System;
using CloverPitAllInOne.Config;

namespace CloverPitAllInOne.Patches
{
    internal static class LogSuppressPatches
    {
        [HarmonyPatch(typeof(ConsolePrompt), "Log")]
        internal static class ConsolePromptLogSuppressPatch
        {
            /// <summary>
            /// Takes no parameters because the decision depends only on the setting, and Harmony
            /// allows a prefix to omit the original's arguments.
            /// </summary>
            private static bool Prefix()
            {
                try
                {
                    return ModConfig.SuppressUnnecessaryLogs == null || !ModConfig.SuppressUnnecessaryLogs.Value;
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[LogSuppress] Log: {ex}"); return true; }
            }
        }

        [HarmonyPatch(typeof(ConsolePrompt), "LogWarning")]
        internal static class ConsolePromptLogWarningSuppressPatch
        {
            private static bool Prefix()
            {
                try
                {
                    // Uses the same rule as the Log prefix, applied to warnings.
                    return ModConfig.SuppressUnnecessaryLogs == null || !ModConfig.SuppressUnnecessaryLogs.Value;
                }
                catch (Exception ex) { Plugin.Log?.LogError($"[LogSuppress] LogWarning: {ex}"); return true; }
            }
        }
    }
}
