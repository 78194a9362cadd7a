/*
 * Builds a JSON snapshot of the current game state by hand, copies it to the system clipboard and
 * returns the same text. ExportCurrentStateToClipboard writes the objects in a fixed order,
 * handing each key/value line to an AppendKv overload and each charm object to AppendPowerupJson.
 * Every writer takes an indent level and a comma flag, and the caller passes false for the last
 * member of each object or array so the output parses as JSON. Strings pass through EscapeJson,
 * and charm names also pass through StripRichText. Outside a run only the header fields and a note
 * are written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CloverPitAllInOne.Features
{
    /// <summary>
    /// 現在のランの状態（お金、借金、チャーム、確率、ランモディファイアなど）を、
    /// クリップボードにコピペしやすいJSON形式で詳細に書き出すエンジン。
    /// </summary>
    public static class RunStateExporter
    {
        /// <summary>
        /// リッチテキストタグ（&lt;color&gt;等）を正規表現で削除してプレーンテキストに変換する。
        /// </summary>
        private static readonly Regex RichTextTagRegex = new Regex("<.*?>", RegexOptions.Compiled);

        /// <summary>
        /// The lazy pattern removes each tag on its own: "&lt;color=red&gt;Hot&lt;/color&gt; "
        /// becomes "Hot" after the trim. A greedy match would instead swallow everything from the
        /// first "&lt;" to the last "&gt;". Null or empty input gives "".
        /// </summary>
        public static string StripRichText(string input)
        {
            if (string.IsNullOrEmpty(input)) return "";
            return RichTextTagRegex.Replace(input, "").Trim();
        }

        /// <summary>
        /// 現在のラン情報を収集し、システムクリップボードにコピーする。
        /// </summary>
        public static string ExportCurrentStateToClipboard(out int equippedCount, out int drawerCount)
        {
            // The counts start at zero so they are defined outside a run, where neither charm list
            // is read.
            equippedCount = 0;
            drawerCount = 0;

            var sb = new StringBuilder(2048);
            sb.AppendLine("{");
            // Local time formatted with the invariant culture keeps the layout fixed whatever the
            // system locale.
            AppendKv(sb, 1, "exportedAt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), true);
            AppendKv(sb, 1, "gamePhase", GameplayMaster.GetGamePhase().ToString(), true);
            
            // A null GameplayData.Instance is taken to mean no run is active, which decides
            // between the full body and the note.
            bool inRun = GameplayData.Instance != null;
            AppendKv(sb, 1, "inRun", inRun, true);

            if (inRun)
            {
                // 1. 所持金・資産
                sb.AppendLine("  \"economy\": {");
                // These values go through ToString() and are written as quoted JSON strings rather
                // than numbers, so their digits are kept exactly as text; the casts to long
                // further down select the numeric overload instead.
                AppendKv(sb, 2, "coins", GameplayData.CoinsGet().ToString(), true);
                AppendKv(sb, 2, "deposited", GameplayData.DepositGet().ToString(), true);
                AppendKv(sb, 2, "debt", GameplayData.DebtGet().ToString(), true);
                AppendKv(sb, 2, "debtMissing", GameplayData.DebtMissingGet().ToString(), true);
                AppendKv(sb, 2, "debtIndex", GameplayData.DebtIndexGet().ToString(), true);
                AppendKv(sb, 2, "cloverTickets", GameplayData.CloverTicketsGet(), true);
                // Math.Round returns a double here, which selects the double overload. Invariant
                // formatting writes a '.' decimal point, so a value like 1.5 never comes out as
                // "1,5" under a comma-decimal locale.
                AppendKv(sb, 2, "interestRatePercent", Math.Round(GameplayData.InterestRateGet(), 2), true);
                AppendKv(sb, 2, "interestEarned", GameplayData.InterestEarnedGet().ToString(), true);
                AppendKv(sb, 2, "roundsLeftToDeadline", (long)GameplayData.RoundsLeftToDeadline(), true);
                AppendKv(sb, 2, "spinsLeft", (long)GameplayData.SpinsLeftGet(), true);
                AppendKv(sb, 2, "spinsDoneInRun", (long)GameplayData.SpinsDoneInARun_Get(), true);
                // No comma because spinsDoneInRound is the last member of "economy".
                AppendKv(sb, 2, "spinsDoneInRound", (long)GameplayData.SpinsDoneInRound, false);
                sb.AppendLine("  },");

                // 2. 確率（666率、999モード、シンボル出現率）
                sb.AppendLine("  \"probabilities\": {");
                AppendKv(sb, 2, "sixSixSixPercent", Math.Round(GameplayData.SixSixSix_ChanceGet_AsPercentage(true), 3), true);
                AppendKv(sb, 2, "isNineNineNineMode", GameplayData.NineNineNine_IsTime(), true);
                
                sb.AppendLine("    \"symbols\": {");
                // Fixed export order of symbols; each percentage goes through
                // SafeGetSymbolPercentage. Only the last kind gets no comma, so with seven kinds,
                // index 6 ends the object.
                var symbolKinds = new[] { SymbolScript.Kind.Clover, SymbolScript.Kind.Clock, SymbolScript.Kind.Honeypot, SymbolScript.Kind.Mouth, SymbolScript.Kind.Clovernine, SymbolScript.Kind.Clock666, SymbolScript.Kind.Honeycomb };
                for (int i = 0; i < symbolKinds.Length; i++)
                {
                    var kind = symbolKinds[i];
                    float pct = SafeGetSymbolPercentage(kind);
                    AppendKv(sb, 3, kind.ToString(), Math.Round(pct, 2), i < symbolKinds.Length - 1);
                }
                sb.AppendLine("    }");
                // The comma after "probabilities" is needed because "seed" follows at the same
                // level.
                sb.AppendLine("  },");

                // 3. ランモディファイアとシード
                AppendKv(sb, 1, "seed", GameplayData.SeedGetAsString(), true);
                var primaryMod = GameplayData.RunModifier_GetCurrent();
                var primaryTitle = Tab2MildCheatHelper.GetRunModifierDisplayName(primaryMod);
                sb.AppendLine("  \"runModifier\": {");
                AppendKv(sb, 2, "id", primaryMod.ToString(), true);
                AppendKv(sb, 2, "title", primaryTitle, true);
                AppendKv(sb, 2, "secondaryId", Tab2MildCheatHelper.SecondaryMemoryCard.ToString(), true);
                AppendKv(sb, 2, "secondaryTitle", Tab2MildCheatHelper.GetRunModifierDisplayName(Tab2MildCheatHelper.SecondaryMemoryCard), false);
                sb.AppendLine("  },");

                // 4. 装備中のチャーム
                AppendKv(sb, 1, "maxEquippableCharms", (long)GameplayData.MaxEquippablePowerupsGet(true), true);
                
                // Normal slots are listed before skeleton slots and null entries are dropped, so
                // equippedCount counts only real charms: a normal list of three with one null plus
                // a skeleton list of one gives 3.
                var equippedList = new List<PowerupScript>();
                if (PowerupScript.list_EquippedNormal != null)
                {
                    foreach (var p in PowerupScript.list_EquippedNormal)
                    {
                        if (p != null) equippedList.Add(p);
                    }
                }
                if (PowerupScript.list_EquippedSkeleton != null)
                {
                    foreach (var p in PowerupScript.list_EquippedSkeleton)
                    {
                        if (p != null) equippedList.Add(p);
                    }
                }
                equippedCount = equippedList.Count;

                sb.AppendLine("  \"equippedCharms\": [");
                for (int i = 0; i < equippedList.Count; i++)
                {
                    // -1 tells AppendPowerupJson to leave out the drawerSlot key.
                    AppendPowerupJson(sb, 2, equippedList[i], -1, i < equippedList.Count - 1);
                }
                sb.AppendLine("  ],");

                // 5. ドロワーのチャーム
                var drawerList = new List<(int slot, PowerupScript p)>();
                // Each charm keeps its array index, so gaps stay visible: a drawer of [null, A,
                // null, B] exports slots 1 and 3 while drawerCount is 2.
                if (PowerupScript.array_InDrawer != null)
                {
                    for (int i = 0; i < PowerupScript.array_InDrawer.Length; i++)
                    {
                        if (PowerupScript.array_InDrawer[i] != null)
                        {
                            drawerList.Add((i, PowerupScript.array_InDrawer[i]));
                        }
                    }
                }
                drawerCount = drawerList.Count;

                sb.AppendLine("  \"drawerCharms\": [");
                for (int i = 0; i < drawerList.Count; i++)
                {
                    AppendPowerupJson(sb, 2, drawerList[i].p, drawerList[i].slot, i < drawerList.Count - 1);
                }
                // No trailing comma because drawerCharms is the last member of the root object.
                sb.AppendLine("  ]");
            }
            else
            {
                // In this branch "note" is the last root member, so it has no comma; "inRun" above
                // keeps its comma in both branches.
                AppendKv(sb, 1, "note", "ラン開始前のため詳細データは空です", false);
            }

            sb.AppendLine("}");
            var result = sb.ToString();

            // 直接システムクリップボードバッファに書き込む。
            GUIUtility.systemCopyBuffer = result;

            // The text is returned as well as copied, so the caller has exactly what went to the
            // clipboard.
            return result;
        }

        /// <summary>
        /// The caller's comma flag applies only to the closing brace; inside the object, the comma
        /// after isRedButtonCharm depends on whether battery fields follow.
        /// </summary>
        private static void AppendPowerupJson(StringBuilder sb, int indent, PowerupScript p, int drawerIndex, bool comma)
        {
            string pad = new string(' ', indent * 2);

            var id = p.identifier;
            string name = SafeGetPowerupName(p);
            var modifier = GameplayData.Powerup_Modifier_Get(id);
            // Charge values are read only for red-button charms; for other charms they stay 0 and
            // no battery keys are written.
            bool isRed = p.IsRedButtonCharm();
            
            int maxCharges = isRed ? GameplayData.Powerup_ButtonChargesMax_Get(id) : 0;
            int used = isRed ? GameplayData.Powerup_ButtonChargesUsed_Get(id) : 0;
            // Clamped at zero so a used count above the maximum never exports a negative number: a
            // maximum of 3 with 5 used gives 0, and with 1 used gives 2.
            int leftover = isRed ? Mathf.Max(0, maxCharges - used) : 0;

            sb.AppendLine(pad + "{");
            if (drawerIndex >= 0) AppendKv(sb, indent + 1, "drawerSlot", drawerIndex, true);
            AppendKv(sb, indent + 1, "id", id.ToString(), true);
            AppendKv(sb, indent + 1, "name", name, true);
            AppendKv(sb, indent + 1, "modifier", modifier.ToString(), true);
            // Passing isRed as the comma flag leaves this line without a comma when it is the last
            // member, and adds one when the three battery keys follow.
            AppendKv(sb, indent + 1, "isRedButtonCharm", isRed, isRed);
            if (isRed)
            {
                AppendKv(sb, indent + 1, "batteryLeft", leftover, true);
                AppendKv(sb, indent + 1, "batteryMax", maxCharges, true);
                // True only while no charge has been used (a used count of 0 or less); it ends the
                // object, so it has no comma.
                AppendKv(sb, indent + 1, "batteryReady", used <= 0, false);
            }
            sb.AppendLine(comma ? pad + "}," : pad + "}");
        }

        public static string SafeGetPowerupName(PowerupScript p)
        {
            if (p == null) return "";
            try
            {
                // An empty name falls back to the identifier's text. An exception from the name
                // call returns the identifier without stripping.
                string raw = p.NameGet(false, false, false);
                return StripRichText(string.IsNullOrEmpty(raw) ? p.identifier.ToString() : raw);
            }
            catch { return p.identifier.ToString(); }
        }

        public static float SafeGetSymbolPercentage(SymbolScript.Kind kind)
        {
            try
            {
                // An exception here also yields 0, so one failing symbol does not stop the whole
                // export.
                float pct = GameplayData.Symbol_Chance_GetAsPercentage(kind, true, true);
                // NaN and infinity become 0 because the value is written unquoted, and their text
                // is not a valid JSON number.
                return float.IsNaN(pct) || float.IsInfinity(pct) ? 0f : pct;
            }
            catch { return 0f; }
        }

        private static void AppendKv(StringBuilder sb, int indent, string key, string val, bool comma)
        {
            string pad = new string(' ', indent * 2);
            // A null value is written as the empty string "" rather than the JSON literal null.
            sb.Append(pad).Append('"').Append(EscapeJson(key)).Append("\": \"").Append(EscapeJson(val ?? "")).Append('"');
            sb.AppendLine(comma ? "," : "");
        }

        private static void AppendKv(StringBuilder sb, int indent, string key, bool val, bool comma)
        {
            string pad = new string(' ', indent * 2);
            // Booleans are written as the bare literals true and false, without quotes.
            sb.Append(pad).Append('"').Append(EscapeJson(key)).Append("\": ").Append(val ? "true" : "false");
            sb.AppendLine(comma ? "," : "");
        }

        private static void AppendKv(StringBuilder sb, int indent, string key, long val, bool comma)
        {
            string pad = new string(' ', indent * 2);
            // Written unquoted as a JSON number; invariant formatting keeps the text the same on
            // every locale.
            sb.Append(pad).Append('"').Append(EscapeJson(key)).Append("\": ").Append(val.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(comma ? "," : "");
        }

        private static void AppendKv(StringBuilder sb, int indent, string key, double val, bool comma)
        {
            string pad = new string(' ', indent * 2);
            // Written unquoted; callers round before passing the value, e.g. Math.Round(12.3456,
            // 2) arrives as 12.35.
            sb.Append(pad).Append('"').Append(EscapeJson(key)).Append("\": ").Append(val.ToString(CultureInfo.InvariantCulture));
            sb.AppendLine(comma ? "," : "");
        }

        private static string EscapeJson(string s)
        {
            // Null and empty both give "", which the string overload then wraps in quotes.
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder(s.Length + 8);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:X4}", (int)c);
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
