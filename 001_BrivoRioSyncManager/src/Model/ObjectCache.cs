/*
 * Keeps items of a reference type under string ids in a dictionary guarded by a
 * ReaderWriterLockSlim, so several threads can read at once while adds, updates and removals run
 * alone. Each add, update, lookup and removal turns a dictionary exception into a false result
 * instead of throwing. Dispose releases the lock; the finalizer releases nothing.
 */
namespace BrivoRio.SyncManager.Model
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public sealed class ObjectCache<T> : IDisposable where T : class
    {
        private readonly Dictionary<string, T> cache = new Dictionary<string, T>();
        private ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        public bool AddOrUpdate(string id, T item)
        {
            // The lock is taken before the try, so the finally only exits a lock that was actually
            // entered.
            _lock.EnterWriteLock();

            try
            {
                // Returns true for both a new and a replaced id; the result is false only when the
                // dictionary throws, as it does for a null id.
                if (this.cache.ContainsKey(id))
                {
                    this.cache[id] = item;
                }
                else
                {
                    this.cache.Add(id, item);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            return true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns false when the id already exists; the cached entry is then left as it was.
        /// </summary>
        public bool TryAdd(string id, T item)
        {
            _lock.EnterWriteLock();

            try
            {
                this.cache.Add(id, item);
            }
            catch
            {
                return false;
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            return true;
        }

        public bool TryGet(string id, out T item)
        {
            _lock.EnterReadLock();

            try
            {
                // A read lock lets concurrent TryGet calls proceed together; item is null when the
                // id is absent.
                return this.cache.TryGetValue(id, out item);
            }
            catch
            {
                item = null;
                return false;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public bool TryRemove(string id)
        {
            _lock.EnterWriteLock();

            try
            {
                return this.cache.Remove(id);
            }
            catch
            {
                return false;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        ~ObjectCache()
        {
            this.Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // The lock is disposed only on an explicit Dispose, and setting it to null turns a
            // repeat Dispose into a no-op.
            if (disposing && _lock != null)
            {
                _lock.Dispose();
                _lock = null;
            }
        }
    }
}
