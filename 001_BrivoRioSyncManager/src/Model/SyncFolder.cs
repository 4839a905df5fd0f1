namespace BrivoRio.SyncManager.Model
{
    using Redemption;

    /// <summary>
    /// A folder chosen for sync: Id (a GUID string) names its replica, EntryId and StoreId locate it
    /// (for a task list, EntryId is the list id).
    /// </summary>
    public class SyncFolder
    {
        public string Id { get; set; }

        public string EntryId { get; set; }

        public string StoreId { get; set; }
    }

    public static class SyncFolderExtensions
    {
        /// <summary>
        /// Opens the Outlook folder that a sync folder points at.
        /// </summary>
        public static RDOFolder GetFolder(this RDOSession session, SyncFolder folder)
        {
            return session.GetFolderFromID(folder.EntryId, folder.StoreId);
        }
    }
}
