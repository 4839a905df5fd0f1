/*
 * Abstract base for an item exchanged during synchronization; subclasses supply the content hash,
 * hiding and filter rules, saving, copying and resource cleanup.
 */
namespace BrivoRio.SyncManager.Providers.Base
{
    using System;
    using BrivoRio.SyncManager.Model;
    using Microsoft.Synchronization.MetadataStorage;

    public abstract class SyncItem : IDisposable
    {
        private bool disposed;

        public virtual string Body { get; set; }

        public virtual string Container { get; set; }

        public virtual string MessageClass { get; set; }

        public abstract string Hash { get; }

        public virtual string ProviderId { get; set; }

        public virtual string Subject { get; set; }

        public abstract bool IsHidden { get; }

        public void Dispose()
        {
            // The flag makes repeat Dispose calls do nothing, and suppressing finalization keeps
            // the finalizer from freeing unmanaged resources a second time.
            if (!this.disposed)
            {
                GC.SuppressFinalize(this);
                this.DisposeUnmanagedResources();
                this.DisposeManagedResources();
                this.disposed = true;
            }
        }

        public abstract void CopyTo(SyncItem item);

        public virtual bool IsUpdated(ItemMetadata meta)
        {
            // Compares the stored "HASH" metadata field with the current Hash, ignoring case; any
            // difference, including a missing stored hash against a non-null one, reports the item
            // as updated.
            string hash = meta.GetStringField("HASH");

            return string.Compare(hash, Hash, StringComparison.OrdinalIgnoreCase) != 0;
        }

        public abstract void Save();

        public abstract bool IsFiltered(Filter syncFilter);

        protected abstract void DisposeManagedResources();

        protected abstract void DisposeUnmanagedResources();

        /// <summary>
        /// Runs only when Dispose was never called and frees unmanaged resources alone.
        /// </summary>
        ~SyncItem()
        {
            this.DisposeUnmanagedResources();
        }
    }
}
