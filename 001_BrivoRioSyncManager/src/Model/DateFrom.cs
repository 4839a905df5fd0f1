namespace BrivoRio.SyncManager.Model
{
    /// <summary>
    /// How far back an item's last modification may lie for the item to take part in a sync.
    /// </summary>
    public enum DateFrom
    {
        AllTime = 0,
        Last3Days,
        LastWeek,
        Last2Weeks,
        LastMonth,
        Last3Months,
        Last6Months
    }
}
