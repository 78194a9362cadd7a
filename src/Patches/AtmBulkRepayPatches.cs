/*
 * While ApplyBulkRepayToAtmButton is on, the ATM deposit button runs the two-stage bulk repay
 * instead of the game's deposit and shows its message as a toast. Off, a null entry or an
 * exception lets the game's button run.
 */
using System;
using CloverPitAllInOne.Config;
using CloverPitAllInOne.Features;
using HarmonyLib;

namespace CloverPitAllInOne.Patches;

internal static class AtmBulkRepayPatches
{
    [HarmonyPatch(typeof(ATMScript), "DepositButtonPress")]
    internal static class AtmBulkDepositPatch
    {
        private static bool Prefix()
        {
            try
            {
                if (ModConfig.ApplyBulkRepayToAtmButton == null || !ModConfig.ApplyBulkRepayToAtmButton.Value)
                {
                    return true;
                }

                Tab1RuntimeController.ShowToast(DebtBulkRepayHelper.ExecuteBulkRepay(), 2.6f);
                return false;
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[AtmBulkRepay] {ex}");
                return true;
            }
        }
    }
}
