namespace BrivoRio.SyncManager.DublicateManager
{
    /// <summary>
    /// Per-folder merge count, and whether the whole folder has been backed up.
    /// </summary>
    internal class FolderInfo
    {
        public string EntryID { get; set; }

        public string StoreID { get; set; }

        public int MergeCount { get; set; }

        public bool Backed { get; set; }
    }
}
