/*
 * Holds settable display names for the backup folder, the conflicts folder and the
 * duplicate-issues entry.
 */
namespace BrivoRio.SyncManager.DublicateManager
{
    public class FTLocalization
    {
        public string BackupFolderName { get; set; }

        public string ConflictsFolderName { get; set; }


        public string DuplicateIssuesName { get; set; }
    }
}
