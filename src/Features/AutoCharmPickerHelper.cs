/*
 * Keeps an ordered list of charm identifiers and uses it to buy charms on its own during the shop
 * phase. The list is read once from a config string and written back after every edit, and each
 * edit also clears the remembered shop signature so the new priorities apply on the next check.
 * UpdateAutoPick is called repeatedly and checks at most once every 0.35 s of unscaled time. It
 * skips a shop state it has already evaluated without buying, and otherwise buys the first listed
 * charm that is in stock and passes CanSafelyBuySlot.
 */
using System;
using System.Collections.Generic;
using Panik;
using CloverPitAllInOne.Config;
using UnityEngine;

namespace CloverPitAllInOne.Features
{
    public static class AutoCharmPickerHelper
    {
        /// <summary>
        /// Index 0 has the highest priority. EnsureLoaded and AddToWhitelist skip repeats, None and
        /// Count, while ApplyPreset skips only repeats.
        /// </summary>
        private static readonly List<PowerupScript.Identifier> _whitelist = new List<PowerupScript.Identifier>();
        /// <summary>
        /// Set before parsing, so the config string is parsed at most once, even when it is empty
        /// or invalid.
        /// </summary>
        private static bool _loaded = false;
        /// <summary>
        /// Counts down in unscaled time, so pausing or changing the time scale does not stretch the
        /// interval.
        /// </summary>
        private static float _checkCooldown = 0f;
        /// <summary>
        /// Shop state last evaluated without a purchase. An empty string forces the next check to
        /// run in full.
        /// </summary>
        private static string _lastEvaluatedShopSignature = "";
        public static string LastActionStatus { get; private set; } = "-";

        // プリセット定義
        public static readonly PowerupScript.Identifier[] Preset666 = new PowerupScript.Identifier[] 
        { 
            PowerupScript.Identifier.Oil_Barrel_666, 
            PowerupScript.Identifier.Warty_Amulet_666, 
            PowerupScript.Identifier.Clover_Bundle_666, 
            PowerupScript.Identifier.Missing_Tooth_666, 
            PowerupScript.Identifier.Handful_Of_Trash_666,
            PowerupScript.Identifier.Rolled_Spoon_666,
            PowerupScript.Identifier.Pebble_666,
            PowerupScript.Identifier.Mini_Lucky_Fork_666,
            PowerupScript.Identifier.Unlucky_Fork_666,
            PowerupScript.Identifier.Unlucky_Boot_666,
            PowerupScript.Identifier.Lucky_Boot_666,
            PowerupScript.Identifier.Yesterday_Note_666,
            PowerupScript.Identifier.Odd_Toy_666
        };

        public static readonly PowerupScript.Identifier[] PresetInterest = new PowerupScript.Identifier[] 
        { 
            PowerupScript.Identifier.Cookie_Jar, 
            PowerupScript.Identifier.Piggy_Bank,
            PowerupScript.Identifier.Penny,
            PowerupScript.Identifier.Lucky_Penny,
            PowerupScript.Identifier.Golden_Brick,
            PowerupScript.Identifier.Money_Bag,
            PowerupScript.Identifier.Mattress,
            PowerupScript.Identifier.Spelldust,
            PowerupScript.Identifier.Versatile_Die,
            PowerupScript.Identifier.Hundreddollarorb,
            PowerupScript.Identifier.Golden_Hesitator
        };

        public static readonly PowerupScript.Identifier[] PresetTicket = new PowerupScript.Identifier[] 
        { 
            PowerupScript.Identifier.Vintage_Four_Leaf_Clover, 
            PowerupScript.Identifier.Clover_Ticket,
            PowerupScript.Identifier.Golden_Ticket,
            PowerupScript.Identifier.Clover_Arch,
            PowerupScript.Identifier.Admission,
            PowerupScript.Identifier.Envelope,
            PowerupScript.Identifier.Mimic,
            PowerupScript.Identifier.Coupon,
            PowerupScript.Identifier.Rapid_Growth_Candy,
            PowerupScript.Identifier.Slimy_Blob,
            PowerupScript.Identifier.Crown
        };

        public sealed class CharmCatalogEntry
        {
            public PowerupScript.Identifier Id;
            public string DisplayName;
            public string CategoryTag;
            public string SearchKey;
        }

        /// <summary>
        /// Returns the live list, not a copy. Changes made through it skip SaveWhitelist, so
        /// neither the config nor the signature is updated.
        /// </summary>
        public static List<PowerupScript.Identifier> GetWhitelist()
        {
            EnsureLoaded();
            return _whitelist;
        }

        private static void EnsureLoaded()
        {
            if (_loaded) return;
            _loaded = true;
            _whitelist.Clear();
            string raw = (ModConfig.AutoPickWhitelistIds != null ? ModConfig.AutoPickWhitelistIds.Value : null) ?? "";
            if (string.IsNullOrWhiteSpace(raw)) return;
            // Accepts comma, semicolon or newline as separators and drops empty pieces, so
            // "Penny;;Crown" gives Penny and Crown.
            string[] parts = raw.Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var p in parts)
            {
                // Names are matched case-sensitively after trimming. Enum.TryParse also accepts
                // numeric strings, and unknown names are dropped without notice.
                if (Enum.TryParse<PowerupScript.Identifier>(p.Trim(), out var id) && id != PowerupScript.Identifier.None && id != PowerupScript.Identifier.Count && !_whitelist.Contains(id))
                    _whitelist.Add(id);
            }
        }

        /// <summary>
        /// Saves the list as comma-joined enum names, the form EnsureLoaded parses, and records the
        /// preset tag when one is given. It then clears the signature so the edited list is applied
        /// even to an unchanged shop.
        /// </summary>
        private static void SaveWhitelist(string presetTag = null)
        {
            if (ModConfig.AutoPickWhitelistIds != null)
            {
                string[] names = new string[_whitelist.Count];
                for (int i = 0; i < _whitelist.Count; i++)
                    names[i] = _whitelist[i].ToString();
                ModConfig.AutoPickWhitelistIds.Value = string.Join(",", names);
            }

            if (!string.IsNullOrEmpty(presetTag) && ModConfig.AutoPickPresetName != null)
            {
                ModConfig.AutoPickPresetName.Value = presetTag;
            }
            _lastEvaluatedShopSignature = ""; 
        }

        /// <summary>
        /// Appends at the lowest priority. It returns false, without saving, for None, Count or an
        /// id already listed.
        /// </summary>
        public static bool AddToWhitelist(PowerupScript.Identifier id)
        {
            EnsureLoaded();
            if (id == PowerupScript.Identifier.None || id == PowerupScript.Identifier.Count) return false;
            if (_whitelist.Contains(id)) return false;
            _whitelist.Add(id);
            SaveWhitelist("Custom");
            return true;
        }

        public static void RemoveAt(int index)
        {
            EnsureLoaded();
            if (index < 0 || index >= _whitelist.Count) return;
            _whitelist.RemoveAt(index);
            SaveWhitelist("Custom");
        }

        /// <summary>
        /// Swaps the item with the one above it. Index 0 and out-of-range indexes do nothing.
        /// </summary>
        public static void MoveUp(int index)
        {
            EnsureLoaded();
            if (index <= 0 || index >= _whitelist.Count) return;
            PowerupScript.Identifier prev = _whitelist[index - 1];
            _whitelist[index - 1] = _whitelist[index];
            _whitelist[index] = prev;
            SaveWhitelist("Custom");
        }

        /// <summary>
        /// The last index has nothing below it, so index must be below Count - 1. On an empty list
        /// that bound is -1, and every index is rejected.
        /// </summary>
        public static void MoveDown(int index)
        {
            EnsureLoaded();
            if (index < 0 || index >= _whitelist.Count - 1) return;
            PowerupScript.Identifier next = _whitelist[index + 1];
            _whitelist[index + 1] = _whitelist[index];
            _whitelist[index] = next;
            SaveWhitelist("Custom");
        }

        public static void ClearWhitelist()
        {
            EnsureLoaded();
            _whitelist.Clear();
            SaveWhitelist("Custom");
        }

        /// <summary>
        /// Replaces the list with the given ids in array order, so array order becomes priority. A
        /// null array clears the list and still saves under presetName.
        /// </summary>
        public static void ApplyPreset(string presetName, PowerupScript.Identifier[] ids)
        {
            EnsureLoaded();
            _whitelist.Clear();
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    if (!_whitelist.Contains(id)) _whitelist.Add(id);
                }
            }
            SaveWhitelist(presetName);
        }

        public static void ResetShopSignature()
        {
            _lastEvaluatedShopSignature = "";
        }

        /// <summary>
        /// Called every frame. The cooldown only counts down once every gate passes (feature
        /// enabled, run active, shop phase, no menu, dialogue, deal or trigger animation), so time
        /// spent blocked does not bring the next check closer.
        /// </summary>
        public static void UpdateAutoPick()
        {
            if (ModCompatibilityDetector.AutoPickDisabledByConflict) return;
            if (ModConfig.AutoPickCharmsEnabled == null || !ModConfig.AutoPickCharmsEnabled.Value) return;
            if (!Panik.Tick.IsGameRunning || GameplayMaster.instance == null || GameplayData.Instance == null) return;
            
            if (GameplayMaster.GetGamePhase() != GameplayMaster.GamePhase.Shop) return;
            if (CloverPitAllInOne.UI.ModMenuUI.IsOpen || DialogueScript.IsEnabled() || MainMenuScript.IsEnabled() || 
                ScreenMenuScript.IsEnabled() || PhoneUiScript.IsEnabled() || DeckBoxUI.IsEnabled() || 
                MemoryPackDealUI.IsDealRunnning() || PowerupTriggerAnimController.HasAnimations()) return;

            _checkCooldown -= Time.unscaledDeltaTime;
            if (_checkCooldown > 0f) return;
            // Reset before any of the returns below, so even a check that finds nothing waits a
            // full interval.
            _checkCooldown = 0.35f;

            EnsureLoaded();
            if (_whitelist.Count == 0) return;

            PowerupScript[] shopPowerups = StoreCapsuleScript.storePowerups;
            if (shopPowerups == null || shopPowerups.Length == 0 || StoreCapsuleScript.list == null || StoreCapsuleScript.list.Count == 0) return;

            int validCount = 0;
            long currentTickets = (long)GameplayData.CloverTicketsGet();
            // Free normal slots are the maximum from MaxEquippablePowerupsGet(true) minus the
            // equipped normal charms, floored at 0. For example, 5 slots with 5 equipped gives 0,
            // so only instant or skeleton charms can pass.
            int freeNormalSlots = Mathf.Max(0, GameplayData.MaxEquippablePowerupsGet(true) - (PowerupScript.list_EquippedNormal != null ? PowerupScript.list_EquippedNormal.Count : 0));

            // For example, 12 tickets, 1 free slot and slots Penny, empty, Crown give
            // "12|1|Penny|_|Crown".
            string signature = string.Format("{0}|{1}", currentTickets, freeNormalSlots);
            for (int i = 0; i < shopPowerups.Length; i++)
            {
                if (shopPowerups[i] != null)
                {
                    validCount++;
                    signature += "|" + shopPowerups[i].identifier.ToString();
                }
                else
                {
                    signature += "|_";
                }
            }

            // An all-empty shop returns before the signature is stored, so it is checked again
            // every interval.
            if (validCount == 0) return;
            // This skip means the search and the automatic stop run once per shop state, not once
            // per interval.
            if (signature == _lastEvaluatedShopSignature) return; 

            bool matchedAnyWhitelistItemInStock = false;
            int bestSlotToBuy = -1;
            PowerupScript itemToBuy = null;

            // The outer loop walks the list in priority order and the inner loop scans the slots,
            // so a higher-priority charm wins whatever its slot position. If a listed charm cannot
            // be bought, the scan tries further slots holding that charm, then moves on to
            // lower-priority charms.
            for (int w = 0; w < _whitelist.Count; w++)
            {
                PowerupScript.Identifier targetId = _whitelist[w];
                for (int i = 0; i < shopPowerups.Length; i++)
                {
                    PowerupScript power = shopPowerups[i];
                    if (power == null || power.identifier != targetId) continue;

                    // Set before the buy check, so a listed charm that is in stock but
                    // unaffordable still prevents the automatic stop.
                    matchedAnyWhitelistItemInStock = true;
                    if (!CanSafelyBuySlot(i, power, currentTickets, freeNormalSlots)) continue;

                    bestSlotToBuy = i;
                    itemToBuy = power;
                    break;
                }
                if (bestSlotToBuy >= 0) break;
            }

            if (bestSlotToBuy >= 0 && itemToBuy != null)
            {
                var result = StoreCapsuleScript.BuyTry(bestSlotToBuy);
                // The signature is cleared rather than stored, so the next interval evaluates
                // again and can buy the next charm; each check buys at most one. A failed BuyTry
                // shows no toast.
                _lastEvaluatedShopSignature = "";
                if (result == StoreCapsuleScript.BuyResult.Success)
                {
                    string name = RunStateExporter.SafeGetPowerupName(itemToBuy);
                    LastActionStatus = CloverPitAllInOne.UI.Localization.F("t1.autopick.bought_msg", name);
                    Tab1RuntimeController.ShowToast(LastActionStatus, 2.4f);
                }
                return;
            }

            _lastEvaluatedShopSignature = signature;
            // Only when no listed charm is in stock at all. With the stop option on, the enabled
            // flag is written to false and stays off until it is turned back on.
            if (!matchedAnyWhitelistItemInStock)
            {
                bool stopIfMissing = ModConfig.AutoPickStopIfNotInList != null && ModConfig.AutoPickStopIfNotInList.Value;
                if (stopIfMissing)
                {
                    ModConfig.AutoPickCharmsEnabled.Value = false;
                    LastActionStatus = CloverPitAllInOne.UI.Localization.T("t1.autopick.stopped_manual");
                    Tab1RuntimeController.ShowToast(LastActionStatus, 3.2f);
                }
            }
        }

        /// <summary>
        /// Prefers the in-game name of the charm instance. Any exception or empty name falls back
        /// to the enum name.
        /// </summary>
        public static string GetCharmDisplayName(PowerupScript.Identifier id)
        {
            try { PowerupScript ps = PowerupScript.GetPowerup_Quick(id); if (ps != null) { string rn = RunStateExporter.SafeGetPowerupName(ps); if (!string.IsNullOrEmpty(rn)) return rn; } } catch { }
            return id.ToString();
        }

        /// <summary>
        /// Builds a new list from PowerupScript.all each call, skipping null, None and Count
        /// entries, and sorts it by display name without regard to case. Returns an empty list when
        /// PowerupScript.all is null or empty.
        /// </summary>
        public static List<CharmCatalogEntry> GetCharmCatalog()
        {
            var list = new List<CharmCatalogEntry>();
            if (PowerupScript.all == null || PowerupScript.all.Count == 0) return list;

            for (int i = 0; i < PowerupScript.all.Count; i++)
            {
                PowerupScript ps = PowerupScript.all[i];
                if (ps == null || ps.identifier == PowerupScript.Identifier.None || ps.identifier == PowerupScript.Identifier.Count) continue;

                string name = RunStateExporter.SafeGetPowerupName(ps);
                // The skeleton category is tested first, so a skeleton charm that is also instant
                // gets the skeleton tag.
                string tag = (ps.category == PowerupScript.Category.Skeleton) ? "骨" : (ps.IsInstantPowerup() ? "即時" : "通常");
                
                list.Add(new CharmCatalogEntry {
                    Id = ps.identifier,
                    DisplayName = name,
                    CategoryTag = tag,
                    SearchKey = (name + " " + ps.identifier.ToString() + " " + tag).ToLowerInvariant()
                });
            }

            list.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase));
            return list;
        }

        /// <summary>
        /// The capsule must exist, be enabled and not be the refresh button. Its cost must be
        /// non-negative and no more than the tickets held (4 tickets against a cost of 5 fails).
        /// Instant charms need no slot, skeleton charms need fewer equipped skeletons than skeleton
        /// slots, and all other charms need a free normal slot.
        /// </summary>
        private static bool CanSafelyBuySlot(int slotIndex, PowerupScript charm, long currentTickets, int freeNormalSlots)
        {
            StoreCapsuleScript slot = StoreCapsuleScript.GetStoreCapsuleById(slotIndex);
            if (slot == null || !slot.IsEnabled() || slot.isRefreshButton) return false;

            System.Numerics.BigInteger cost = slot.GetCapsuleCost();
            if (cost < 0L || currentTickets < cost) return false;

            if (charm.IsInstantPowerup()) return true; // 即時効果アイテムは常に購入可
            if (charm.category == PowerupScript.Category.Skeleton)
                return (PowerupScript.list_EquippedSkeleton != null ? PowerupScript.list_EquippedSkeleton.Count : 0) < ItemOrganizerScript.SkeletonSlotsN();

            return freeNormalSlots > 0;
        }
    }
}
