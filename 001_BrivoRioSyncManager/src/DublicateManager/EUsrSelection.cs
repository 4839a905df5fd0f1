namespace BrivoRio.SyncManager.DublicateManager
{
    /// <summary>
    /// How a duplicate is resolved; each value equals the code Lib4Dups returns for it.
    /// </summary>
    public enum EUsrSelection
    {
        UsrMergeItems = 2,
        UsrLeaveExistingItem = 3,
        UsrLeaveReceivedItem = 4,
        UsrKeepBothItems = 5,
        UsrLeaveOlderItem = 7,
        UsrLeaveNewerItem = 8
    }
}
