/*
 * Plain data types describing how items are filtered for synchronization and which folders a
 * provider offers, with one flagged as the default.
 */
namespace BrivoRio.SyncManager.Model
{
    public class Filter
    {
        public DateFrom DateFrom { get; set; }

        public string[] IncludesCategories { get; set; }

        public string[] ExcludedCategories { get; set; }

        public bool SyncPrivate { get; set; }
    }

    public struct ProviderInfo
    {
        public ProviderFolder[] AvailableFolders { get; internal set; }
    }

    public class ProviderFolder
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public bool IsDefault { get; set; }
    }
}
