/*
 * Phone patches, each guarded by its own setting at call time: free rerolls, four choices with
 * Dear Diary in a drawer, and the reserved choices written over each roll.
 */
using System;
using CloverPitAllInOne.Config;
using CloverPitAllInOne.Features;
using HarmonyLib;

namespace CloverPitAllInOne.Patches;

internal static class PhoneControlPatches
{
    /// <summary>
    /// Each patch reads its setting on every call, so flipping a toggle takes effect on the next
    /// call without re-patching.
    /// </summary>
    [HarmonyPatch(typeof(GameplayData), nameof(GameplayData.PhoneRerollCostGet))]
    internal static class FreePhoneRerollPatch
    {
        private static void Postfix(ref long __result)
        {
            try
            {
                // `__result` is long to match the patched getter; a null or false setting leaves
                // the game's cost unchanged.
                if (ModConfig.FreePhoneReroll != null && ModConfig.FreePhoneReroll.Value) __result = 0;
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[PhoneControl] Reroll cost: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(GameplayData), nameof(GameplayData.PhoneAbilitiesNumber_Get))]
    internal static class DiaryInDrawerPhoneChoicesPatch
    {
        private static void Postfix(ref int __result)
        {
            try
            {
                // This only raises the count, never lowers it. For example, a result of 3 becomes
                // 4 when the setting is on and the helper finds Dear Diary in a drawer, while a
                // result of 4 or more is left as is.
                if (ModConfig.DiaryWorksInDrawer != null && ModConfig.DiaryWorksInDrawer.Value
                    && __result < 4 && Tab2MildCheatHelper.IsDearDiaryInDrawer())
                {
                    __result = 4;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[PhoneControl] Diary: {ex}");
            }
        }
    }

    /// <summary>
    /// DefinePhoneStuff is named by string because it is not public. As a postfix, it writes the
    /// reserved choices over the list the game has just rolled.
    /// </summary>
    [HarmonyPatch(typeof(PhoneUiScript), "DefinePhoneStuff")]
    internal static class PhoneAbilityOverridePatch
    {
        private static void Postfix()
        {
            try
            {
                if (ModConfig.EnablePhoneOverridePatch != null && ModConfig.EnablePhoneOverridePatch.Value)
                {
                    Tab2MildCheatHelper.ApplyReservedSlotsToCurrentPhone();
                }
            }
            catch (Exception ex)
            {
                // On an exception the roll stays exactly as the game made it.
                Plugin.Log?.LogError($"[PhoneControl] Override: {ex}");
            }
        }
    }
}
