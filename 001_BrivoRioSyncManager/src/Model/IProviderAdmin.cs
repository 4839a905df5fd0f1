namespace BrivoRio.SyncManager.Model
{
    /// <summary>
    /// Lets a caller list the folders a provider offers before a sync is set up.
    /// </summary>
    public interface IProviderAdmin
    {
        ProviderInfo? GetProviderInfo();
    }
}
