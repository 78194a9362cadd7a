/*
 * Stops leaderboard score uploads at the game's platform layer and, when the Steamworks
 * leaderboard type is loaded, one layer lower as well. Three attribute patch classes replace
 * upload calls with failure or empty results. ApplySteamworksLayerPatches adds runtime prefixes to
 * whichever Steamworks methods it finds by name. Every prefix cancels the original call and bumps
 * BlockedUploadAttempts, and ActiveHookCount and IsArmed are set once the Steamworks step
 * finishes.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using HarmonyLib;
using Panik;
using UnityEngine;

namespace CloverPitAllInOne.Patches
{
    internal static class LeaderboardBlockPatches
    {
        public static bool IsArmed { get; private set; }
        public static int ActiveHookCount { get; private set; }
        /// <summary>
        /// Incremented once per intercepted call in each of the four prefixes; LeaderboardsSync
        /// counts only when it was asked to upload.
        /// </summary>
        public static int BlockedUploadAttempts { get; private set; }

        /// <summary>
        /// Yields nothing, so whoever runs it as the upload coroutine sees it finish at once.
        /// </summary>
        private static IEnumerator EmptyCoroutine()
        {
            yield break;
        }

        internal static void ApplySteamworksLayerPatches(Harmony harmony)
        {
            // The three game-layer patch classes are counted as active here without being checked.
            // Each Steamworks method hooked below adds one, giving 3, 4 or 5.
            int successfulHooks = 3;
            // With no Harmony instance the Steamworks step is skipped, and the counters show 3
            // hooks and armed, with nothing logged.
            if (harmony == null)
            {
                ActiveHookCount = successfulHooks;
                IsArmed = true;
                return;
            }

            try
            {
                // Null when the Steamworks type is not loaded; then no hook is tried and the count
                // stays 3.
                var leaderboardType = AccessTools.TypeByName("Steamworks.Data.Leaderboard");
                if (leaderboardType != null)
                {
                    var prefixMethod = AccessTools.Method(
                        typeof(LeaderboardBlockPatches),
                        nameof(SteamLeaderboardUploadPrefix));

                    // Each name is looked up separately and a missing one is passed over, so
                    // finding only SubmitScoreAsync gives 4.
                    string[] methodNames = { "SubmitScoreAsync", "ReplaceScore" };
                    foreach (string name in methodNames)
                    {
                        var method = AccessTools.Method(leaderboardType, name);
                        if (method != null)
                        {
                            harmony.Patch(
                                method,
                                prefix: new HarmonyMethod(prefixMethod));
                            successfulHooks++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, but hooks installed before it stay and are still
                // counted, because the count is stored after the catch.
                Plugin.Log?.LogWarning($"[SafeMode] Optional Steamworks direct hook skipped (game-layer hooks remain active): {ex.Message}");
            }

            ActiveHookCount = successfulHooks;
            IsArmed = true;
            Plugin.Log?.LogInfo($"[SafeMode] Leaderboard upload protection ARMED ({ActiveHookCount} hooks active, forced ON).");
        }

        /// <summary>
        /// One prefix serves both Steamworks methods. It always returns false, so the original
        /// never runs, and it fills __result with a completed task shaped to the method's return
        /// type.
        /// </summary>
        private static bool SteamLeaderboardUploadPrefix(
            MethodBase __originalMethod,
            ref object __result)
        {
            try
            {
                BlockedUploadAttempts++;

                var originalMethod = __originalMethod as MethodInfo;
                // If __originalMethod is not a MethodInfo, __result is left as it was.
                if (originalMethod != null)
                {
                    __result = CreateCompletedNullTask(originalMethod.ReturnType);
                }

                Plugin.Log?.LogInfo(
                    $"[SafeMode] Blocked Steamworks leaderboard upload: " +
                    $"{__originalMethod?.DeclaringType?.Name}.{__originalMethod?.Name}");
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[LeaderboardBlock] SteamLeaderboardUploadPrefix error: {ex}");
                __result = Task.CompletedTask;
            }

            return false;
        }

        /// <summary>
        /// For a Task&lt;T&gt; return type this builds Task.FromResult(default(T)): Task&lt;int&gt;
        /// yields a finished task holding 0, and a reference type holds null. Any other type, or a
        /// reflection failure, falls back to Task.CompletedTask.
        /// </summary>
        private static object CreateCompletedNullTask(Type taskReturnType)
        {
            try
            {
                if (taskReturnType != null
                    && taskReturnType.IsGenericType
                    && taskReturnType.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var resultType = taskReturnType.GetGenericArguments()[0];
                    var fromResult = typeof(Task)
                        .GetMethod(nameof(Task.FromResult))?
                        .MakeGenericMethod(resultType);

                    if (fromResult != null)
                    {
                        object defaultValue = resultType.IsValueType
                            ? Activator.CreateInstance(resultType)
                            : null;

                        return fromResult.Invoke(null, new object[] { defaultValue });
                    }
                }
            }
            catch
            {
            }

            return Task.CompletedTask;
        }

        [HarmonyPatch(typeof(Panik.PlatformAPI), nameof(Panik.PlatformAPI.Leaderboards_PlayerHighcoreSet_Try))]
        internal static class BlockPlayerHighscoreSetPatch
        {
            /// <summary>
            /// Reports false, meaning the highscore was not set, and skips the original.
            /// </summary>
            private static bool Prefix(ref bool __result)
            {
                try
                {
                    BlockedUploadAttempts++;
                    __result = false;
                }
                catch (Exception ex)
                {
                    Plugin.Log?.LogError($"[LeaderboardBlock] BlockPlayerHighscoreSetPatch error: {ex}");
                    __result = false;
                }

                return false;
            }
        }

        [HarmonyPatch(typeof(Panik.PlatformAPI), nameof(Panik.PlatformAPI.LeaderboardsSync))]
        internal static class BlockLeaderboardsSyncUploadPatch
        {
            /// <summary>
            /// uploadPlayerScore is ref, so clearing it changes the argument the original receives.
            /// For example, (true, true) runs the original as (false, true), while (true, false)
            /// and (false, false) skip it.
            /// </summary>
            private static bool Prefix(ref bool uploadPlayerScore, bool downloadTopScores)
            {
                try
                {
                    if (uploadPlayerScore)
                    {
                        BlockedUploadAttempts++;
                        uploadPlayerScore = false;
                        Plugin.Log?.LogInfo("[SafeMode] Blocked PlatformAPI.LeaderboardsSync(uploadPlayerScore: true).");
                    }

                    // Only let the original run when top scores are to be downloaded.
                    if (!downloadTopScores)
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Plugin.Log?.LogError($"[LeaderboardBlock] BlockLeaderboardsSyncUploadPatch error: {ex}");
                    uploadPlayerScore = false; // Fail safe: never allow upload if the patch crashes.
                    return false;
                }
            }
        }

        /// <summary>
        /// The target is named by a string, so it is resolved only when Harmony applies the patch.
        /// </summary>
        [HarmonyPatch(typeof(PlatformAPI_Steam), "Leaderboards_UploadPlayerScore")]
        internal static class BlockSteamUploadCoroutinePatch
        {
            /// <summary>
            /// The original coroutine is never created; the empty one stands in for it, even on the
            /// error path.
            /// </summary>
            private static bool Prefix(ref IEnumerator __result)
            {
                try
                {
                    BlockedUploadAttempts++;
                    __result = EmptyCoroutine();
                    Plugin.Log?.LogInfo("[SafeMode] Blocked PlatformAPI_Steam.Leaderboards_UploadPlayerScore().");
                }
                catch (Exception ex)
                {
                    Plugin.Log?.LogError($"[LeaderboardBlock] BlockSteamUploadCoroutinePatch error: {ex}");
                    __result = EmptyCoroutine();
                }

                return false;
            }
        }
    }
}
