using System;

namespace BrivoRio.SyncManager.Storage
{
    /// <summary>
    /// Storage interface
    /// </summary>
    public interface IKeyValueStorage : IDisposable
    {
        /// <summary>
        /// Sets value by key. Replaces values if available.
        /// </summary>
        /// <param name="id">Value key.</param>
        /// <param name="value">Value.</param>
        void AddOrUpdate(string id, string value);

        /// <summary>
        /// Tries to get a value from the storage.
        /// </summary>
        /// <param name="id">Value's key.</param>
        /// <param name="value">Value.</param>
        /// <returns>True if operation has been completed.</returns>
        bool TryGet(string id, out string value);

        /// <summary>
        /// Tries to remove value by key.
        /// </summary>
        /// <param name="id">Value key.</param>
        /// <returns> True if succeed</returns>
        bool TryRemove(string id);
    }
}
