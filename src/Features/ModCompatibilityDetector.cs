/*
 * Scans the BepInEx plugin table for other plugins whose GUID or display name contains category
 * keywords, and records the matches per conflict category. ScanInstalledMods must run first: it
 * resets all stored state, fills DetectedByCategory through CheckAndRecord, and then marks the
 * "AutoCharmPicker" module as skipped, but only for the auto-pick category. Other code then reads
 * the results through TryGetConflictingMods, IsModuleSkipped and GetAllSkippedModules. These
 * report nothing until a scan has filled the tables.
 */
using BepInEx;
using BepInEx.Bootstrap;
using System;
using System.Collections.Generic;
using CloverPitAllInOne.Config;

namespace CloverPitAllInOne.Features
{
    /// <summary>
    /// Clover Pitと競合する可能性が高い他MODの自動検知・機能無効化ユーティリティ。
    /// インストール済みMODをキーワードスキャンし、特定エリアの処理を回避（無効化）する。
    /// </summary>
    public static class ModCompatibilityDetector
    {
        /// <summary>
        /// Set true at the start of every scan, including scans turned off by config or ended by an
        /// exception, so it means a scan was attempted, not that it found anything.
        /// </summary>
        public static bool HasScanned { get; private set; } = false;
        /// <summary>
        /// Counts every plugin entry except the excluded GUID, whether or not it matched any
        /// keyword.
        /// </summary>
        public static int OtherPluginCount { get; private set; } = 0;
        public static string AutoPickConflictModName { get; private set; } = "";
        /// <summary>
        /// Paired with AutoPickConflictModName, which holds the joined labels from
        /// TryGetConflictingMods when this is true and "" otherwise.
        /// </summary>
        public static bool AutoPickDisabledByConflict { get; private set; } = false;

        /// <summary>
        /// None has no keyword list, so TryGetConflictingMods always returns false for it.
        /// </summary>
        public enum ConflictCategory
        {
            None,
            QoLSpeedAndAnim,
            OverflowAndNumberFormat,
            CameraAndFov,
            AutoPickAndShop
        }

        // --- Keyword Lists ---
        private static readonly string[] KeywordsQoLSpeed = new[]
        {
            "qol", "qualityoflife", "fastslot", "speedup", "turboslot", "timescale",
            "fastspin", "instantspin", "cloverqol", "cloverpitqol", "betterclover",
            "skipanim", "animation", "fastpack", "memorypack", "qolverpit",
            "cloverplusplus", "addictive", "clovermod", "sandpit"
        };

        /// <summary>
        /// Keywords are matched as substrings of lowercased text, so entries must stay lowercase,
        /// and a short entry also matches longer words that contain it. Some entries, such as
        /// "clovermod" and "sandpit", appear in several lists, so one plugin can be recorded under
        /// several categories.
        /// </summary>
        private static readonly string[] KeywordsOverflow = new[]
        {
            "overflow", "uncap", "biginteger", "bignumber", "numberformat", "infinity",
            "currencyfix", "ticketfix", "coinfix", "capfix", "maxcoins", "maxtickets",
            "scientific", "nanfix", "cloverplusplus", "addictive", "clovermod", "sandpit"
        };

        private static readonly string[] KeywordsCamera = new[]
        {
            "fov", "camera", "noshake", "screenshake", "freecam", "viewbob", "firstperson"
        };

        /// <summary>
        /// Only this list leads to a module being disabled inside the scan; matches in the other
        /// lists are recorded and act only through callers of TryGetConflictingMods.
        /// </summary>
        private static readonly string[] KeywordsAutoPick = new[]
        {
            "autopick", "autobuy", "autocharm", "autoshop", "shopbot", "orderacharm",
            "order_a_charm", "charmamount", "clovermod", "sandpit"
        };

        // --- Internal Storage ---
        // Key: Modカテゴリ, Value: 検知されたMOD表示名リスト (例: "MOD名 (com.guid)")
        private static readonly Dictionary<ConflictCategory, List<string>> DetectedByCategory = new Dictionary<ConflictCategory, List<string>>();

        // Key: モジュールID (例: "AutoCharmPicker"), Value: 検知されたMOD名
        private static readonly Dictionary<string, string> SkippedModules = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// インストール済みのすべてのBepInExプラグインをスキャンして競合MODをマークする。
        /// </summary>
        public static void ScanInstalledMods()
        {
            // Clearing first makes each call a fresh scan, so repeated calls neither accumulate
            // labels nor keep a skip from an earlier scan.
            DetectedByCategory.Clear();
            SkippedModules.Clear();
            OtherPluginCount = 0;
            AutoPickDisabledByConflict = false;
            AutoPickConflictModName = "";
            HasScanned = true;

            // A null config entry does not stop the scan; only an entry that exists and is false
            // skips it, which leaves every table empty.
            if (ModConfig.AutoDetectConflictingMods != null && !ModConfig.AutoDetectConflictingMods.Value)
            {
                Plugin.Log?.LogInfo("[Compat] AutoDetectConflictingMods is OFF; skipping plugin conflict scan.");
                return;
            }

            try
            {
                var plugins = Chainloader.PluginInfos;
                if (plugins == null) return;

                foreach (var entry in plugins)
                {
                    string guid = entry.Key ?? "";
                    
                    // 自分自身のスキャンは除外
                    if (string.Equals(guid, "com.cloverpit.qol", StringComparison.OrdinalIgnoreCase))
                    {
                        // Without this skip the GUID "com.cloverpit.qol" would itself contain the
                        // "qol" keyword and be listed as a QoL conflict.
                        continue;
                    }

                    OtherPluginCount++;
                    // Falls back to the GUID when metadata or name is missing, so the label then
                    // reads "guid (guid)".
                    string modName = entry.Value?.Metadata?.Name ?? guid;
                    string modLabel = modName + " (" + guid + ")";
                    
                    // GUIDと表示名を結合して小文字に変換（キーワード比較用）
                    string combinedLower = (guid + " " + modName).ToLowerInvariant();

                    // 各カテゴリに対してキーワードマッチング
                    CheckAndRecord(ConflictCategory.QoLSpeedAndAnim, KeywordsQoLSpeed, combinedLower, modLabel);
                    CheckAndRecord(ConflictCategory.OverflowAndNumberFormat, KeywordsOverflow, combinedLower, modLabel);
                    CheckAndRecord(ConflictCategory.CameraAndFov, KeywordsCamera, combinedLower, modLabel);
                    CheckAndRecord(ConflictCategory.AutoPickAndShop, KeywordsAutoPick, combinedLower, modLabel);
                }

                // 競合チェック: オートチャーム取得
                if (TryGetConflictingMods(ConflictCategory.AutoPickAndShop, out string apMod))
                {
                    // Runs after the loop so the skip is recorded once with every matching label,
                    // e.g. "Auto Buy (x.autobuy), Shop Bot (y.shopbot)".
                    AutoPickDisabledByConflict = true;
                    AutoPickConflictModName = apMod;
                    RecordModuleSkipped("AutoCharmPicker", "チャーム自動取得", "Auto-Charm Picker", apMod);
                }

                Plugin.Log?.LogInfo($"[Compat] Scanned {OtherPluginCount} other BepInEx plugin(s).");
            }
            catch (Exception ex)
            {
                // A failure ends the scan where it was; categories, counts and labels filled
                // before the exception stay in place.
                Plugin.Log?.LogWarning("[Compat] Plugin conflict scan failed safely: " + ex.Message);
            }
        }

        private static void CheckAndRecord(ConflictCategory category, string[] keywords, string combinedLower, string modLabel)
        {
            foreach (string kw in keywords)
            {
                // An ordinal search on text that ScanInstalledMods already lowercased works as a
                // case-insensitive match. Example: GUID "x.freecam" with name "Free Camera" gives
                // "x.freecam free camera", which contains "freecam" and adds the label under
                // CameraAndFov.
                if (combinedLower.IndexOf(kw, StringComparison.Ordinal) >= 0)
                {
                    if (!DetectedByCategory.TryGetValue(category, out var mods))
                    {
                        mods = new List<string>();
                        DetectedByCategory[category] = mods;
                    }

                    // Guards against the same label appearing twice within one category's list.
                    if (!mods.Contains(modLabel))
                    {
                        mods.Add(modLabel);
                    }
                    return; // 1つのMODが同じカテゴリに複数キーワードでヒットしても1回のみリストに追加
                }
            }
        }

        /// <summary>
        /// 指定したカテゴリの競合MODがインストールされているか確認します。
        /// </summary>
        public static bool TryGetConflictingMods(ConflictCategory category, out string joinedModNames)
        {
            joinedModNames = "";
            if (category == ConflictCategory.None) return false;

            if (DetectedByCategory.TryGetValue(category, out var mods) && mods.Count > 0)
            {
                // Labels keep detection order and are joined with ", ".
                joinedModNames = string.Join(", ", mods);
                return true;
            }
            return false;
        }

        /// <summary>
        /// モジュールをスキップ（無効化）扱いにする記録。
        /// </summary>
        public static void RecordModuleSkipped(string moduleId, string jpName, string enName, string modNames)
        {
            // Indexer assignment overwrites an earlier record for the same id, so only the latest
            // mod names are kept.
            SkippedModules[moduleId] = modNames;
            Plugin.Log?.LogWarning($"[Compat] 他MODを検知したため「{jpName}」機能を自動無効化しました (検知MOD: {modNames}) / Auto-disabled '{enName}' due to detected mod(s): {modNames}");
        }

        /// <summary>
        /// 指定モジュールが無効化されているか、検知MOD名を返します。
        /// </summary>
        public static bool IsModuleSkipped(string moduleId, out string modNames)
        {
            // The dictionary compares ordinally, so the id must match case exactly; when nothing
            // is recorded this returns false and modNames is null.
            return SkippedModules.TryGetValue(moduleId, out modNames);
        }

        /// <summary>
        /// 無効化されたモジュールの一覧を取得します。
        /// </summary>
        public static Dictionary<string, string> GetAllSkippedModules()
        {
            // Returns the stored dictionary itself, so the caller sees changes from later scans,
            // and any edit the caller makes changes what IsModuleSkipped reports.
            return SkippedModules;
        }
    }
}
