namespace BrivoRio.SyncManager
{
    /// <summary>
    /// Supplied by the library's caller to translate the texts the engine reports.
    /// </summary>
    public interface ILocalization
    {
        string GetLocalizedString(int id, string defaultValue);
    }
}
