/*
 * Keeps an optional second run modifier, lets the player reserve abilities for the four phone
 * slots and push them into the live phone offer, rerolls that offer on demand, and turns typed
 * text into an integer seed. All state sits in static fields, so reservations and the second
 * modifier stay set until they are changed or cleared. Reservations flow from
 * ApplyPhoneAbilitySlot into ReservedPhoneSlots and, while the phone screen is open, through
 * ApplyReservedSlotsToCurrentPhone into the game's pick list and slot UI. The display helpers fall
 * back to the enum name whenever the game's localized lookup returns empty or throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CloverPitAllInOne.UI;
using HarmonyLib;
using Panik;
using UnityEngine;

namespace CloverPitAllInOne.Features
{
    public static class Tab2MildCheatHelper
    {
        #region 2枚目メモリーカード
        
        /// <summary>
        /// Set to true on the first read of SecondaryMemoryCard or on any call to
        /// SetSecondaryMemoryCard.
        /// </summary>
        private static bool _secondaryCardLoaded = false;
        /// <summary>
        /// None means no second modifier; HasActiveSecondaryCard also treats Dummy and BlindSkip as
        /// no card.
        /// </summary>
        private static RunModifierScript.Identifier _secondaryCard = RunModifierScript.Identifier.None;

        public static bool FirstShopFreeItemAvailable { get; set; } = false;

        public static RunModifierScript.Identifier SecondaryMemoryCard
        {
            get
            {
                // The first read only flips the flag. The returned value is whatever
                // SetSecondaryMemoryCard last stored, or None.
                if (!_secondaryCardLoaded)
                    _secondaryCardLoaded = true;
                return _secondaryCard;
            }
        }

        /// <summary>
        /// Three identifiers count as empty, so a stored BlindSkip or Dummy is reported as inactive
        /// even though it is kept in the field.
        /// </summary>
        public static bool HasActiveSecondaryCard =>
            SecondaryMemoryCard != RunModifierScript.Identifier.None &&
            SecondaryMemoryCard != RunModifierScript.Identifier.Dummy &&
            SecondaryMemoryCard != RunModifierScript.Identifier.BlindSkip;

        /// <summary>
        /// The identifier is stored first and kept even if the game callback below fails. The
        /// callback runs only when requested, when the identifier is active, and when a gameplay
        /// instance exists.
        /// </summary>
        public static void SetSecondaryMemoryCard(RunModifierScript.Identifier id, bool applyOnRunModifierSet = false)
        {
            _secondaryCardLoaded = true;
            _secondaryCard = id;

            if (applyOnRunModifierSet && HasActiveSecondaryCard && GameplayData.Instance != null)
            {
                try
                {
                    // Lets the game run its own setup for the modifier, as it would for a normally
                    // chosen one.
                    RunModifierScript.OnRunModifierSet(id);
                }
                catch (Exception ex)
                {
                    // The failure is logged as a warning and not rethrown, so callers see a normal
                    // return.
                    Plugin.Log?.LogWarning($"2枚目メモリーカード初期化時に例外: {ex.Message}");
                }
            }
        }

        public static void ClearSecondaryMemoryCard()
        {
            // applyOnRunModifierSet keeps its default of false, so clearing never calls into the
            // game.
            SetSecondaryMemoryCard(RunModifierScript.Identifier.None);
        }

        public static bool IsSecondaryCard(RunModifierScript.Identifier target)
        {
            // The active check comes first, so IsSecondaryCard(BlindSkip) returns false even when
            // BlindSkip is stored.
            return HasActiveSecondaryCard && SecondaryMemoryCard == target;
        }

        public static string GetRunModifierDisplayName(RunModifierScript.Identifier id)
        {
            // None and BlindSkip both display as "none", which matches how HasActiveSecondaryCard
            // treats them.
            if (id == RunModifierScript.Identifier.None || id == RunModifierScript.Identifier.BlindSkip)
                return "なし";

            if (id == RunModifierScript.Identifier.Dummy)
                return "標準カード（効果なし）";

            try
            {
                // The title has rich-text tags stripped. An empty result falls back to the enum
                // name.
                string title = RunStateExporter.StripRichText(RunModifierScript.TitleGet(id));
                return string.IsNullOrEmpty(title) ? id.ToString() : title;
            }
            catch { }

            return id.ToString();
        }
        #endregion

        #region 免税来店 / デアカウント

        public static bool IsDearDiaryInDrawer()
        {
            // A missing drawer array counts as no match rather than an error.
            if (PowerupScript.array_InDrawer == null)
                return false;

            for (int i = 0; i < PowerupScript.array_InDrawer.Length; i++)
            {
                PowerupScript p = PowerupScript.array_InDrawer[i];
                // Null entries are skipped. The scan stops at the first DearDiary found.
                if (p != null && p.identifier == PowerupScript.Identifier.DearDiary)
                    return true;
            }

            return false;
        }

        #endregion

        #region 指定ルートシード生成

        /// <summary>
        /// Returns false only for null, empty or whitespace text. Any other text yields a seed
        /// through one of three paths, tried in order.
        /// </summary>
        public static bool TryParseSeedText(string text, out int seed)
        {
            seed = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Surrounding spaces are removed, so " 42 " and "42" give the same seed.
            string trimmed = text.Trim();

            // Signed decimal within int range is used as-is. For example, "-7" gives -7, and
            // InvariantCulture keeps the result independent of the user's locale.
            if (int.TryParse(trimmed, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int signed))
            {
                seed = signed;
                return true;
            }

            // Values above int.MaxValue but within uint range wrap through an unchecked cast. For
            // example, "3000000000" gives 3000000000 − 4294967296 = −1294967296.
            if (uint.TryParse(trimmed, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out uint unsignedVal))
            {
                seed = (int)unsignedVal;
                return true;
            }

            // Any other text is hashed with 32-bit FNV-1a: each UTF-16 character is XORed in, then
            // the hash is multiplied by the FNV prime. The same text always gives the same seed.
            uint fnv = 2166136261;
            for (int i = 0; i < trimmed.Length; i++)
            {
                fnv ^= trimmed[i];
                // uint multiplication wraps modulo 2^32, which this hash relies on.
                fnv *= 16777619;
            }

            // The hash bits are reinterpreted as a signed int, so about half of all text seeds
            // come out negative.
            seed = (int)fnv;
            return true;
        }

        #endregion

        #region 電話画面の事前指定

        // 1〜4番目の能力スロットを事前予約。
        // NONE はランダム。
        public static readonly AbilityScript.Identifier[] ReservedPhoneSlots = new AbilityScript.Identifier[]
        {
            AbilityScript.Identifier.NONE,
            AbilityScript.Identifier.NONE,
            AbilityScript.Identifier.NONE,
            AbilityScript.Identifier.NONE
        };

        /// <summary>
        /// slotIndex is zero-based (0–3), while the returned messages show it one-based. NONE is
        /// stored too, which clears that reservation.
        /// </summary>
        public static string ApplyPhoneAbilitySlot(int slotIndex, AbilityScript.Identifier abilityId)
        {
            if (slotIndex < 0 || slotIndex >= ReservedPhoneSlots.Length)
                return "無効なスロット番号です";

            ReservedPhoneSlots[slotIndex] = abilityId;

            string abilityName = GetAbilityDisplayName(abilityId);

            // An immediate change needs the phone screen open and a gameplay instance. Choosing
            // NONE never touches the current offer: it only clears the reservation, so the ability
            // now on screen stays.
            if (PhoneUiScript.IsEnabled() && GameplayData.Instance != null && abilityId != AbilityScript.Identifier.NONE)
            {
                // This pushes every reserved slot, not just slotIndex, into the open phone.
                ApplyReservedSlotsToCurrentPhone();
                return $"電話スロット{slotIndex + 1}を「{abilityName}」へ即時変更しました";
            }

            return abilityId == AbilityScript.Identifier.NONE
                ? $"電話スロット{slotIndex + 1}の指定を解除しました（ランダム）"
                : $"電話スロット{slotIndex + 1}に「{abilityName}」を予約しました";
        }

        /// <summary>
        /// Only the reservations are reset. Abilities already written into an open phone offer are
        /// left as they are.
        /// </summary>
        public static void ClearAllPhoneReservations()
        {
            for (int i = 0; i < ReservedPhoneSlots.Length; i++)
                ReservedPhoneSlots[i] = AbilityScript.Identifier.NONE;
        }

        public static void ApplyReservedSlotsToCurrentPhone()
        {
            // Without a gameplay instance or a pick list there is nothing to write into, so the
            // method returns silently.
            if (GameplayData.Instance == null || GameplayData.Instance._phone_AbilitiesToPick == null)
                return;

            // The game's count of slots currently shown, which can be lower than four. It limits
            // which slots get a UI refresh below.
            int visibleSlots = GameplayData.PhoneAbilitiesNumber_Get();

            // The list is padded with NONE up to four entries so that writing index 0–3 below
            // cannot go out of range. For example, a list of 3 gets one NONE appended.
            while (GameplayData.Instance._phone_AbilitiesToPick.Count < 4)
                GameplayData.Instance._phone_AbilitiesToPick.Add(AbilityScript.Identifier.NONE);

            for (int i = 0; i < ReservedPhoneSlots.Length; i++)
            {
                AbilityScript.Identifier id = ReservedPhoneSlots[i];
                // An unreserved slot keeps whatever the game already rolled for it.
                if (id == AbilityScript.Identifier.NONE)
                    continue;

                AbilityScript ability = AbilityScript.AbilityGet(id);
                // An identifier the game cannot resolve to an ability is skipped entirely, leaving
                // both the data and the UI unchanged.
                if (ability == null)
                    continue;

                GameplayData.Instance._phone_AbilitiesToPick[i] = id;

                // The pick list is always updated, but the on-screen slot only if it is visible
                // and exists in the UI list. With 3 visible slots, a reservation in slot 4 (i = 3)
                // changes the data but not the display.
                if (i < visibleSlots &&
                    PhoneAbilityUiScript.allAbilities != null &&
                    i < PhoneAbilityUiScript.allAbilities.Count)
                {
                    PhoneAbilityUiScript.SetAbility(i, ability);
                }
            }
        }

        #endregion

        #region 無料リロール

        public static string ForceFreePhoneRerollNow()
        {
            // Rerolling needs the phone screen open and its script instance present.
            if (!PhoneUiScript.IsEnabled() || PhoneUiScript.instance == null)
                return "電話画面を開いている間のみ即時リロールできます";

            try
            {
                // DefinePhoneStuff is found by name through Harmony's AccessTools and called via
                // reflection with the argument true.
                var method = AccessTools.Method(typeof(PhoneUiScript), "DefinePhoneStuff");
                method?.Invoke(PhoneUiScript.instance, new object[] { true });
                Panik.Sound.Play("SoundPhoneReroll", 1f, 1f);
                return "電話の選択肢を無料でリロールしました";
            }
            catch (Exception ex)
            {
                return $"電話リロール失敗: {ex.Message}";
            }
        }
        #endregion

        #region 能力一覧・表示補助

        /// <summary>
        /// A new list is built on each call. It is empty when the game's ability list is missing
        /// and never contains null, NONE or Dummy.
        /// </summary>
        public static List<AbilityScript> GetAllValidAbilities()
        {
            var result = new List<AbilityScript>();
            if (AbilityScript.list_All == null)
                return result;

            foreach (AbilityScript ability in AbilityScript.list_All)
            {
                if (ability == null)
                    continue;

                var id = ability.IdentifierGet();
                if (id == AbilityScript.Identifier.NONE || id == AbilityScript.Identifier.Dummy)
                    continue;

                result.Add(ability);
            }

            return result;
        }

        public static string GetAbilityDisplayName(AbilityScript.Identifier id)
        {
            // NONE and Dummy both mean "no reservation" here, shown in Japanese or English
            // depending on Localization.IsJapanese.
            if (id == AbilityScript.Identifier.NONE || id == AbilityScript.Identifier.Dummy)
                return Localization.IsJapanese ? "指定なし（ランダム）" : "None (Random)";

            try
            {
                // The translated name has rich-text tags stripped. An empty result or a thrown
                // lookup both end in the enum name.
                string name = RunStateExporter.StripRichText(AbilityScript.NameGetTranslated(id));
                return string.IsNullOrEmpty(name) ? id.ToString() : name;
            }
            catch { }

            return id.ToString();
        }

        public static string GetAbilityFullDescription(AbilityScript.Identifier id)
        {
            // Placeholder identifiers get an empty string rather than the "None (Random)" label.
            if (id == AbilityScript.Identifier.NONE || id == AbilityScript.Identifier.Dummy)
                return "";

            try
            {
                string description = RunStateExporter.StripRichText(AbilityScript.DescriptionGetTranslated(id));
                // A missing description degrades to the display name, so callers always get
                // non-empty text for a real ability.
                return string.IsNullOrEmpty(description) ? GetAbilityDisplayName(id) : description;
            }
            catch { }

            return GetAbilityDisplayName(id);
        }

        /// <summary>
        /// Returns three short strings for compact listings. The first holds one of the tags util,
        /// econ, mult or sym; the second holds a "category/type" label; the third holds a one-line
        /// summary. Text is Japanese or English per Localization.IsJapanese.
        /// </summary>
        public static (string EffectTag, string TypeStr, string BriefDesc) GetAbilityShortMeta(AbilityScript.Identifier id, AbilityScript.Category category)
        {
            bool isJp = Localization.IsJapanese;

            // The category prefix used by the general cases. Category_666 gives "666",
            // Category_999 gives "999", and anything else gives "通常" or "Norm".
            string catStr = category switch
            {
                AbilityScript.Category.Category_666 => "666",
                AbilityScript.Category.Category_999 => "999",
                _ => isJp ? "通常" : "Norm",
            };

            switch (id)
            {
                case AbilityScript.Identifier.AddSlot: return ("util", $"{catStr}/{(isJp ? "枠" : "Slot")}", isJp ? "装備枠 +1" : "Charm Slot +1");
                case AbilityScript.Identifier.IncreaseInterestRate: return ("econ", $"{catStr}/{(isJp ? "利子" : "Int")}", isJp ? "利子率 UP" : "Interest Rate UP");
                case AbilityScript.Identifier.IncreaseJackpotBase: return ("mult", $"{catStr}/JP", isJp ? "ジャックポット強化" : "Jackpot Base UP");
                case AbilityScript.Identifier.IncreaseTickets: return ("econ", $"{catStr}/{(isJp ? "チケ" : "Tkt")}", isJp ? "チケット +5" : "Tickets +5");
                case AbilityScript.Identifier.IncreaseShopDiscount: return ("econ", $"{catStr}/{(isJp ? "割引" : "Shop")}", isJp ? "ショップ割引" : "Shop Discount");
                case AbilityScript.Identifier.Recharge: return ("util", $"{catStr}/{(isJp ? "電池" : "Btn")}", isJp ? "赤ボタン全回復" : "Recharge Red Buttons");
                case AbilityScript.Identifier.ModClover: return ("util", $"{catStr}/Mod", isJp ? "Mod付与: クローバー" : "Mod: Clover Ticket");
                case AbilityScript.Identifier.ModPoints: return ("mult", $"{catStr}/Mod", isJp ? "Mod付与: シンボル倍率" : "Mod: Symbol Mult");
                case AbilityScript.Identifier.ModSequence: return ("mult", $"{catStr}/Mod", isJp ? "Mod付与: パターン倍率" : "Mod: Pattern Mult");
                case AbilityScript.Identifier.ModCurious: return ("util", $"{catStr}/Mod", isJp ? "Mod付与: 執着" : "Mod: Obsessive");
                case AbilityScript.Identifier.ModGambler: return ("util", $"{catStr}/Mod", isJp ? "Mod付与: ギャンブラー" : "Mod: Gambler");
                case AbilityScript.Identifier.ModWarrior: return ("econ", $"{catStr}/Mod", isJp ? "Mod付与: 投機" : "Mod: Speculative");
                case AbilityScript.Identifier.LikelihoodLemon: return ("sym", $"{catStr}/{(isJp ? "確率" : "Rate")}", isJp ? "レモン確率 UP" : "Lemon Rate UP");
                case AbilityScript.Identifier.LikelihoodCherry: return ("sym", $"{catStr}/{(isJp ? "確率" : "Rate")}", isJp ? "チェリー確率 UP" : "Cherry Rate UP");
                case AbilityScript.Identifier.LikelihoodClover: return ("sym", $"{catStr}/{(isJp ? "確率" : "Rate")}", isJp ? "クローバー確率 UP" : "Clover Rate UP");
                case AbilityScript.Identifier.LikelihoodBell: return ("sym", $"{catStr}/{(isJp ? "確率" : "Rate")}", isJp ? "ベル確率 UP" : "Bell Rate UP");
                case AbilityScript.Identifier.LikelihoodDiamond: return ("sym", $"{catStr}/{(isJp ? "確率" : "Rate")}", isJp ? "ダイヤ確率 UP" : "Diamond Rate UP");
                case AbilityScript.Identifier.LikelihoodCoin: return ("sym", $"{catStr}/{(isJp ? "確率" : "Rate")}", isJp ? "コイン確率 UP" : "Coins Rate UP");
                case AbilityScript.Identifier.LikelihoodSeven: return ("sym", $"{catStr}/{(isJp ? "確率" : "Rate")}", isJp ? "セブン確率 UP" : "Seven Rate UP");
                case AbilityScript.Identifier.WorthLC: return ("sym", $"{catStr}/{(isJp ? "価値" : "Val")}", isJp ? "レモン・チェリー価値UP" : "Lemon & Cherry Value UP");
                case AbilityScript.Identifier.WorthCB: return ("sym", $"{catStr}/{(isJp ? "価値" : "Val")}", isJp ? "クローバー・ベル価値UP" : "Clover & Bell Value UP");
                case AbilityScript.Identifier.WorthDM: return ("sym", $"{catStr}/{(isJp ? "価値" : "Val")}", isJp ? "ダイヤ・コイン価値UP" : "Diamond & Coins Value UP");
                case AbilityScript.Identifier.WorthSeven: return ("sym", $"{catStr}/{(isJp ? "価値" : "Val")}", isJp ? "セブン価値 UP" : "Seven Value UP");
                case AbilityScript.Identifier.PatternFew: return ("mult", $"{catStr}/{(isJp ? "役" : "Pat")}", isJp ? "3以下パターン価値UP" : "3-or-less Patterns UP");
                case AbilityScript.Identifier.PatternMany: return ("mult", $"{catStr}/{(isJp ? "役" : "Pat")}", isJp ? "4以上パターン価値UP" : "4+ Patterns UP");
                // The 666 and 999 cases write their prefix literally instead of using catStr, so
                // their label ignores the category argument.
                case AbilityScript.Identifier.Skeleton: return ("util", $"666/Bone", isJp ? "スケルトン部位出現" : "Spawn Skeleton Piece");
                case AbilityScript.Identifier.Desperado666: return ("econ", $"666/Tkt", isJp ? "チケット2倍 (所持金0)" : "2x Tickets (Coins->0)");
                case AbilityScript.Identifier.Rupture666: return ("util", $"666/Rate", isJp ? "666出現率 UP" : "More 666 Chance");
                case AbilityScript.Identifier.Paradox666: return ("util", $"666/Mod", isJp ? "ショップ品Mod付与" : "Shiny Objects (Mods)");
                case AbilityScript.Identifier.Phenom666: return ("econ", $"666/Shop", isJp ? "2個無料 (チケ0)" : "2 Free Items (Tkt->0)");
                case AbilityScript.Identifier.Conqueror666: return ("util", $"666/All", isJp ? "他選択肢全取り(邪悪Mod)" : "Take All (+Devious Mod)");
                case AbilityScript.Identifier.Drought666: return ("econ", $"666/Coin", isJp ? "所持金2倍 (チケ0)" : "2x Coins (Tickets->0)");
                case AbilityScript.Identifier.Reaper666: return ("sym", $"666/Down", isJp ? "レモン・チェリー確率半減" : "Halve Lemon & Cherry");
                case AbilityScript.Identifier.Genocide666: return ("sym", $"666/Down", isJp ? "クローバー・ベル確率半減" : "Halve Clover & Bell");
                case AbilityScript.Identifier.Murder666: return ("sym", $"666/Down", isJp ? "高配当3種 確率半減" : "Halve Diamond/Coin/7");
                case AbilityScript.Identifier.EvilCharm: return ("util", $"666/DLC", isJp ? "悪魔チャーム出現" : "Spawn Evil Charm");
                case AbilityScript.Identifier.Maximixer999: return ("mult", $"999/Mult", isJp ? "シンボル倍率 +1" : "Symbol Mult +1");
                case AbilityScript.Identifier.Doppler999: return ("mult", $"999/Mult", isJp ? "パターン倍率 +1" : "Pattern Mult +1");
                case AbilityScript.Identifier.Luna999: return ("util", $"999/Btn", isJp ? "赤ボタン必要チャージ軽減" : "Lower Red Button Cost");
                case AbilityScript.Identifier.Aurora999: return ("econ", $"999/Shop", isJp ? "店品Mod付与＋1個無料" : "Mod Shop + 1 Free");
                case AbilityScript.Identifier.Symmectric999: return ("mult", $"999/Rep", isJp ? "パターン再発動回数 UP" : "Pattern Repetition +1");
                case AbilityScript.Identifier.HolyCharm999: return ("util", $"999/Holy", isJp ? "聖チャーム出現" : "Spawn Sacred Charm");
                case AbilityScript.Identifier.Holy3with999: return ("mult", $"999/Pat", isJp ? "聖: 3以下パターン強化" : "Holy: 3-or-less Pat UP");
                case AbilityScript.Identifier.HolySwitch999: return ("mult", $"999/Pat", isJp ? "聖: 4以上パターン強化" : "Holy: 4+ Patterns UP");
                default:
                    // Unlisted abilities get the generic tag util, the bare category prefix, and
                    // their display name.
                    string trunc = GetAbilityDisplayName(id);
                    // Names over 22 characters are cut to 21 plus "...". For example, a
                    // 30-character name becomes 24 characters.
                    if (trunc.Length > 22) trunc = trunc.Substring(0, 21) + "...";
                    return ("util", catStr, trunc);
            }
        }
        /// <summary>
        /// Returns the English word "Normal" when the language is not Japanese. Categories other
        /// than the three listed fall back to the enum name.
        /// </summary>
        public static string GetAbilityCategoryJp(AbilityScript.Category category)
        {
            bool isJp = Localization.IsJapanese;
            switch (category)
            {
                case AbilityScript.Category.Category_0:
                    return isJp ? "通常" : "Normal";
                case AbilityScript.Category.Category_666:
                    return "666";
                case AbilityScript.Category.Category_999:
                    return "999";
                default:
                    return category.ToString();
            }
        }

        /// <summary>
        /// Null or empty input gives None, and so does any string that fails to parse.
        /// </summary>
        private static RunModifierScript.Identifier ParseRunModifier(string raw)
        {
            if (string.IsNullOrEmpty(raw))
                return RunModifierScript.Identifier.None;

            // Enum.TryParse here is case-sensitive. It also accepts a numeric string, even one
            // that matches no named identifier.
            if (Enum.TryParse<RunModifierScript.Identifier>(raw, out var parsed))
                return parsed;

            return RunModifierScript.Identifier.None;
        }

        #endregion
    }
}
