/*
 * Tracks how many items have changed in each folder, identified by an entry id and a store id,
 * since its last backup. The running totals are kept as JSON in a SQLite key-value store under the
 * configured working path. BackupFolder adds each reported count to the stored total and, once the
 * total reaches the configured threshold, runs a backup through BackupRestore, resetting the total
 * on success. Backup, restore and file counting all take one named mutex, so they do not overlap
 * with each other in this or other processes using the same name.
 */
using JaldaRel.OutlookFoldersBackup;
using BrivoRio.SyncManager.Storage;
using BrivoRio.SyncManager.Storage.SQLite;
using System;
using System.Configuration;
using System.Threading;
using static JaldaRel.Utils.Language;
using Newtonsoft.Json;

namespace JaldaRel.Sync2.Backup
{
    public sealed class BackupManager
    {
        /// <summary>
        /// Lazy builds the instance on first access to Instance and is thread-safe by default, so
        /// the storage is opened once per process.
        /// </summary>
        private static readonly Lazy<BackupManager> instance = new Lazy<BackupManager>(() => new BackupManager());

        /// <summary>
        /// The mutex is not owned at creation, and the thread that acquires it owns it. Each
        /// release therefore sits in a finally block on the same thread.
        /// </summary>
        private readonly Mutex mutex = new Mutex(false, "sync2_backup_restore");
        /// <summary>
        /// Field initializers run before the constructor body, so the BackupManager section must
        /// exist; if it is missing, config is null and the constructor fails on WorkingPath.
        /// </summary>
        private readonly BackupManagerSettings config = (BackupManagerSettings)ConfigurationManager.GetSection("BackupManager");
        private readonly IKeyValueStorage storage;

        private BackupManager()
        {
            StorageFactory factory = new SQLiteStorageFactory(config.WorkingPath);
            this.storage = factory.OpenKeyValueStorage(null, "backup_info", "misc");
        }

        private string GetKey(string entryId, string storeId)
        {
            // Example: entry "A1" in store "S9" gives the key "A1|S9".
            return string.Format("{0}|{1}", entryId, storeId);
        }

        private uint GetTotalChanges(string entryId, string storeId)
        {
            string value;
            if (!this.storage.TryGet(GetKey(entryId, storeId), out value))
            {
                // по умолчанию, нельзя выполнить восстановление после
                // бэкапа, т.к. данных о доборе нет.
                return uint.MaxValue;
            }

            try
            {
                return JsonConvert.DeserializeObject<FolderInfo>(value).TotalChanges;
            }
            catch
            {
                // A stored value that cannot be parsed counts as zero, so counting starts again
                // instead of forcing a backup.
                return 0;
            }
        }

        private void SetTotalChanges(string entryId, string storeId, uint totalChanges)
        {
            var folderInfo = new FolderInfo
            {
                EntryId = entryId,
                StoreId = storeId,
                TotalChanges = totalChanges
            };

            string json = JsonConvert.SerializeObject(folderInfo);
            this.storage.AddOrUpdate(GetKey(entryId, storeId), json);
        }

        public static BackupManager Instance { get { return instance.Value; } }

        public void BackupFolder(string entryId, string storeId, uint changedItems, int langCode)
        {
            uint totalChanges = GetTotalChanges(entryId, storeId);
            // uint.MaxValue is kept as it is, so a folder with no record reaches any threshold at
            // once; otherwise a stored 15 plus 7 changed gives 22.
            totalChanges = totalChanges == uint.MaxValue ? uint.MaxValue : totalChanges + changedItems;
            
            // если папка слишком сильно изменилась, то выполняем Backup
            if (totalChanges >= this.config.MaxChangedItems && this.mutex.WaitOne(this.config.TimeoutAfter))
            {
                // The wait uses the configured timeout, unlike restore and count, which wait
                // without limit; when it times out, no backup runs and the total is kept below.
                try
                {
                    using (var br = new BackupRestore((LangCodes)langCode))
                    {
                        if (br.BackupFolder(entryId, storeId, true))
                        {
                            // Only a successful backup resets the total; a false result keeps it,
                            // so the next call tries again.
                            totalChanges = 0;
                        }
                    }
                }
                finally
                {
                    this.mutex.ReleaseMutex();
                }
            }

            // Every path that returns normally saves the newest total, including timeouts and
            // failed backups.
            SetTotalChanges(entryId, storeId, totalChanges);
        }

        public bool RestoreFolder(string entryId, string storeId, int langCode)
        {
            // This wait has no limit, so a restore blocks for as long as a backup holds the mutex.
            this.mutex.WaitOne();
            try
            {
                using (var br = new BackupRestore((LangCodes)langCode))
                {
                    return br.RestoreFolder(entryId, storeId);
                }
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }
        }

        public int GetFolderBackupFilesCount(string entryId, string storeId, int langCode)
        {
            this.mutex.WaitOne();
            try
            {
                using (var br = new BackupRestore((LangCodes)langCode))
                {
                    return br.GetFolderBackupFilesCount(entryId, storeId);
                }
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }
        }
    }
}
