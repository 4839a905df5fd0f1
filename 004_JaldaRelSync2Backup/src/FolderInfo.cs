/*
 * Holds one folder's accumulated change count, which BackupManager stores as JSON.
 */
using System;

namespace JaldaRel.Sync2.Backup
{
    [Serializable]
    public class FolderInfo
    {
        public string EntryId;
        public string StoreId;
        public uint TotalChanges;
    }
}
