/*
 * Copies the game's top-level .json save files into a new timestamped folder under a backup root,
 * then deletes all but the newest thirty backup folders. TryBackupSave reports its outcome through
 * its return value and a message instead of throwing. It updates LastBackupSummary only when the
 * copy succeeds.
 */
using System;
using System.IO;
using System.Globalization;
using Panik;
using UnityEngine;

namespace CloverPitAllInOne.Features
{
    /// <summary>
    /// プレイ中のセーブデータをModの管理下のフォルダへ
    /// バックアップするユーティリティ。
    /// 借金返済に失敗したり、何らかの不具合が起きた際に素早くリカバリできるようにする。
    /// </summary>
    public static class SaveBackupHelper
    {
        /// <summary>
        /// Number of Backup_* folders kept after pruning, with the newly created folder among them.
        /// </summary>
        private const int MaxBackupFolders = 30;

        /// <summary>バックアップの保管ルートフォルダ</summary>
        public static string GetBackupRootDirectory()
        {
            try
            {
                string commonPath = PlatformDataMaster.CommonPath;
                return Path.GetFullPath(Path.Combine(commonPath, "ModBackups"));
            }
            catch
            {
                // Used when reading CommonPath or building the path throws, so backups still have
                // a location under the BepInEx root.
                return Path.Combine(BepInEx.Paths.BepInExRootPath, "CloverPitAllInOne_Backups");
            }
        }

        /// <summary>
        /// 現在のセーブフォルダの.jsonファイルをタイムスタンプ付きでバックアップする。
        /// 何段目の借金かわかるようラン中の情報も名前に含める。
        /// </summary>
        public static bool TryBackupSave(string reason, out string message)
        {
            try
            {
                string saveDir = Path.GetFullPath(PlatformDataMaster.GameFolderPath);
                if (!Directory.Exists(saveDir))
                {
                    message = "セーブフォルダが見つかりません: " + saveDir;
                    return false;
                }

                // Only files directly in the save folder are copied; subfolders are ignored.
                string[] files = Directory.GetFiles(saveDir, "*.json", SearchOption.TopDirectoryOnly);
                if (files.Length == 0)
                {
                    message = "バックアップ対象のセーブファイル(.json)がまだ作成されていません";
                    return false;
                }

                string backupRoot = GetBackupRootDirectory();
                Directory.CreateDirectory(backupRoot);

                // Adds the debt level to the folder name, e.g. a DebtIndexGet() of 2 gives
                // "Debt2", or "NoRun" outside a run. The reason is appended as given, so the
                // folder reads Backup_<yyyyMMdd_HHmmss>_Debt2_<reason>.
                string debtIndex = GameplayData.Instance != null
                    ? "Debt" + GameplayData.DebtIndexGet()
                    : "NoRun";
                string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                string folderName = "Backup_" + stamp + "_" + debtIndex + "_" + reason;
                string dest = Path.Combine(backupRoot, folderName);
                Directory.CreateDirectory(dest);

                int copied = 0;
                foreach (string src in files)
                {
                    string name = Path.GetFileName(src);
                    string to = Path.Combine(dest, name);
                    // Overwrite is on because two backups in the same second with the same debt
                    // and reason resolve to the same folder, which CreateDirectory reuses.
                    File.Copy(src, to, true);
                    copied++;
                }

                // Pruning runs after the copy so the new folder counts among the thirty kept.
                PruneOldBackups(backupRoot);

                LastBackupSummary = DateTime.Now.ToString("HH:mm:ss") + " (" + folderName + ")";
                message = "セーブをバックアップしました（" + copied + "ファイル → " + folderName + "）";
                Plugin.Log?.LogInfo(message);
                return true;
            }
            catch (Exception ex)
            {
                message = "バックアップに失敗しました: " + ex.Message;
                Plugin.Log?.LogWarning(message);
                return false;
            }
        }

        private static void PruneOldBackups(string backupRoot)
        {
            try
            {
                var dirInfo = new DirectoryInfo(backupRoot);
                var dirs = dirInfo.GetDirectories("Backup_*");
                // Sorted newest first by creation time, so indices from 30 upward are the oldest;
                // with 32 folders, the last two are deleted recursively. Any exception ends
                // pruning silently and leaves the already finished backup reported as a success.
                System.Array.Sort(dirs, (a, b) => b.CreationTimeUtc.CompareTo(a.CreationTimeUtc));

                for (int i = MaxBackupFolders; i < dirs.Length; i++)
                {
                    dirs[i].Delete(true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps its initial text until the first successful backup in this process; failed backups
        /// leave it unchanged.
        /// </summary>
        public static string LastBackupSummary { get; private set; } = "未実行";
    }
}
