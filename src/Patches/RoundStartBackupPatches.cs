/*
 * Backs up the save files after GameplayMaster.RoundStart while AutoBackupSaveOnRoundStart is on.
 */
using System;
using CloverPitAllInOne.Config;
using CloverPitAllInOne.Features;
using HarmonyLib;

namespace CloverPitAllInOne.Patches;

internal static class RoundStartBackupPatches
{
    /// <summary>
    /// RoundStart is named by string, not nameof, so a rename in the game leaves this patch without
    /// a target.
    /// </summary>
    [HarmonyPatch(typeof(GameplayMaster), "RoundStart")]
    internal static class RoundStartAutoBackupPatch
    {
        private static void Postfix()
        {
            try
            {
                if (ModConfig.AutoBackupSaveOnRoundStart == null || !ModConfig.AutoBackupSaveOnRoundStart.Value)
                {
                    return;
                }

                // The backup is taken after the game's RoundStart body has run. Its out value is
                // discarded, so only exceptions are logged here.
                SaveBackupHelper.TryBackupSave("RoundStart", out _);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"[RoundStartBackup] {ex}");
            }
        }
    }
}
