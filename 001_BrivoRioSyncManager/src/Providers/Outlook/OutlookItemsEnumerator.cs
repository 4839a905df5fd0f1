/*
 * Wraps an Outlook folder, reached through Redemption RDO objects, for the sync framework.
 * OutlookItemsEnumerator drives an ItemEnum over a folder and hands out each position as a
 * SyncRawItem, disposing the previous wrapper on every move. SyncFolder adds, finds and deletes
 * items in its folder. It also finds and merges duplicates through a DuplicatesManager that logs
 * on the first time it is used. DuplicatesEnumerator walks the items list of a Duplicates object
 * by index. Each type disposes its own COM or managed resources only on an explicit Dispose call;
 * the finalizer path does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BrivoRio.SyncManager.Providers.Base;


using Microsoft.Synchronization;
using JaldaRel.Sync2.Backup;
using Redemption;


using NLog;

namespace BrivoRio.SyncManager.Providers.Outlook
{
    public sealed class OutlookItemsEnumerator : IEnumerator<SyncItem>
    {
        /// <summary>
        /// The enumerator owns the ItemEnum it creates here and disposes it in Dispose(true).
        /// </summary>
        public OutlookItemsEnumerator(IRDOFolder folder)
        {
            ItemsEnum = new ItemEnum(folder);
        }

        public ItemEnum ItemsEnum { get; set; }

        #region IEnumerator<SyncItem> Members
        /// <summary>
        /// Holds the wrapper for the current position. It stays null until Current is read, and
        /// MoveNext and Reset dispose and clear it, so each position gets at most one wrapper.
        /// </summary>
        private SyncItem current;
        public SyncItem Current
        {
            get 
            {
                // lazy initialization
                if (current == null)
                {
                    // Example: reading Current twice after one MoveNext returns the same
                    // SyncRawItem. The next MoveNext disposes it, and the following read builds a
                    // new wrapper for the new position.
                    current = new SyncRawItem(ItemsEnum.Current);
                }
                return current;
            }
        }
        #endregion

        #region IDisposable

        ~OutlookItemsEnumerator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // lets system know that cleanup are finished...
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// On the finalizer path (disposing false) it returns at once and leaves current and
        /// ItemsEnum alone. Those managed objects may already have been finalized.
        /// </summary>
        private void Dispose (bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (current != null)
            {
                current.Dispose();
            }
            if (ItemsEnum != null)
            {
                ItemsEnum.Dispose();
            }
        }

        #endregion

        #region IEnumerator
        object IEnumerator.Current { get { return Current; } }

        public bool MoveNext()
        {
            // The old wrapper is released before advancing, so it is not left undisposed when
            // Current is rebuilt for the new position.
            DisposeCurrent();
            return ItemsEnum.MoveNext();
        }

        public void Reset()
        {
            DisposeCurrent();
            ItemsEnum.Reset();
        }

        private void DisposeCurrent()
        {
            if (current != null)
            {
                current.Dispose();
                current = null;
            }
        }
        #endregion
    }

    public sealed class SyncFolder : IEnumerable, IDisposable
    {
        /// <summary>
        /// Created on first access of the DuplicatesManager property, then disposed and set to null
        /// by Dispose(true).
        /// </summary>
        private BrivoRio.SyncManager.DublicateManager.DuplicatesManager duplicatesManager;

        /// <summary>
        /// Creates a new instance of the SyncFolder class.
        /// </summary>
        public SyncFolder(IRDOFolder folder)
        {
            Folder = folder;
        }

        ~SyncFolder()
        {
            Dispose (false);
        }

        public IRDOFolder Folder { get; private set; }

        public string Name { get { return Folder.Name; } }

        public string EntryId { get { return Folder.EntryID; } }

        public string StoreId { get { return Folder.StoreID; } }

        public BrivoRio.SyncManager.DublicateManager.DuplicatesManager DuplicatesManager
        {
            get
            {
                // Only the first access builds the manager and calls LogOn, using the folder's
                // session, the drafts folder and fixed folder names. Later accesses return the
                // same logged-on instance.
                if (duplicatesManager == null)
                {
                    duplicatesManager = new BrivoRio.SyncManager.DublicateManager.DuplicatesManager();

                    RDOSession session = Folder.Session;
                    RDOFolder draftsFolder = session.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);
                    BrivoRio.SyncManager.DublicateManager.FTLocalization localization = new BrivoRio.SyncManager.DublicateManager.FTLocalization
                    {
                        BackupFolderName = "Backup",
                        ConflictsFolderName = "Conflicts",
                        DuplicateIssuesName = "Duplicate Issues"
                    };
                    duplicatesManager.LogOn(session,
                        "bravebex.synchronizer",
                        string.Empty,
                        draftsFolder,
                        true,
                        localization);
                }

                return duplicatesManager;
            }
        }

        public SyncRawItem CreateItem(SyncItem data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Output box will create new object on folder
            SyncRawItem entry = new SyncRawItem(Folder.Items.Add(data.MessageClass));

            // The new item is created with data's message class, and then data's content is copied
            // into it.
            data.CopyTo(entry);
            return entry;
        }

        public void DeleteItem(string entryId)
        {
            IRDOItems items = null;
            RDOMail entry = null;

            try
            {
                items = Folder.Items;
                // The id is escaped so a quote cannot end the literal early. If Find matches
                // nothing it returns null and nothing is deleted.
                entry = items.Find(string.Format("SELECT EntryId FROM Folder  WHERE EntryId = '{0}'", EscapeSqlLiteral(entryId)));

                if (entry != null)
                {
                    entry.Delete(0);
                }
            }
            finally
            {
                // The finally block releases the items and entry COM wrappers even when Find or
                // Delete throws. The IsComObject checks skip objects that are not COM wrappers.
                if (items != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(items)) System.Runtime.InteropServices.Marshal.ReleaseComObject(items);
                }

                if (entry != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(entry)) System.Runtime.InteropServices.Marshal.ReleaseComObject(entry);
                }
            }
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">If true, the method was called explicitly through the API and both native and managed resources should be disposed. If false, the method was called by the finalizer.</param>
        public void Dispose (bool disposing)
        {
            // freeup managed objects
            if (disposing)
            {
                // freeup COM object
                if (Folder != null)
                {
                    // After this, Folder is null, so Name, EntryId, StoreId and any method that
                    // reads Folder will throw a NullReferenceException.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(Folder)) System.Runtime.InteropServices.Marshal.ReleaseComObject(Folder);
                    Folder = null;
                }

                if (duplicatesManager != null)
                {
                    duplicatesManager.Dispose();
                    duplicatesManager = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose (true);
            // lets system know that cleanup are finished...
            GC.SuppressFinalize(this);
        }

        #region IEnumerable Members

        public IEnumerable<SyncRawItem> FindDuplicates(SyncRawItem targetItem)
        {
            if (targetItem == null)
            {
                throw new ArgumentException("targetItem");
            }

            RDOMail[] items;

            // Any result of zero or less counts as no duplicates, and items is replaced by an
            // empty array. Example: a result of 0 yields an empty Duplicates, whatever the out
            // parameter held.
            if (DuplicatesManager.FindDuplicates(targetItem.RdoItem, out items, Folder.EntryID, Folder.StoreID, BrivoRio.SyncManager.DublicateManager.EUsrSelection.UsrMergeItems, "") <= 0)
                {
                items = new RDOMail[0];
                }

            List<SyncRawItem> duplicates = new List<SyncRawItem>();
            if (items.Length > 0)
            {
                // Each matching RDOMail is wrapped in its own SyncRawItem, in the order the
                // manager returned them.
                duplicates.AddRange(items.Select(item => new SyncRawItem(item)));
            }

            return new Duplicates(duplicates);
        }

        public ItemEnum GetEnumerator()
        {
            return new ItemEnum(Folder);
        }

        public SyncRawItem GetItem(string entryId)
        {
            // Find's result is wrapped without a null check, so an id with no match still produces
            // a SyncRawItem around that result.
            var item = Folder.Items.Find(string.Format("SELECT EntryId, LastModificationTime FROM Folder  WHERE EntryId = '{0}'", EscapeSqlLiteral(entryId)));
            return new SyncRawItem(item);
        }

        public void MergeDuplicates(SyncRawItem remoteItem, SyncRawItem localItem)
        {
            short resultCode = DuplicatesManager.ProceedDuplicates(remoteItem.RdoItem, new List<RDOMail> { localItem.RdoItem }, BrivoRio.SyncManager.DublicateManager.EUsrSelection.UsrMergeItems, "");
            // Success is either the code 1 or the numeric value of UsrMergeItems. Any other code
            // throws, for example 0 gives "Merging failed (0)".
            if (resultCode != 1 && resultCode != (short)BrivoRio.SyncManager.DublicateManager.EUsrSelection.UsrMergeItems)
            {
                throw new Exception(string.Format("Merging failed ({0})", resultCode));
            }
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling each single quote keeps the value inside a quoted literal, so O'Neil
            // becomes O''Neil. A null value is passed through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }

    /// <summary>
    /// Walks duplicates.items by position. It starts before the first item and holds no resources
    /// of its own.
    /// </summary>
    internal class DuplicatesEnumerator : IEnumerator<SyncRawItem>
    {
        #region Constructor

        public DuplicatesEnumerator(Duplicates duplicates)
        {
            this.duplicates = duplicates;
        }

        #endregion

        #region Destructors

        ~DuplicatesEnumerator()
        {
            Dispose (false);
        }

        #endregion

        #region Properies

        internal bool IsDisposed { get; private set; }

        #endregion

        #region IDisposable methods

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // lets system know that cleanup are finished...
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="isDisposing">If true, the method was called explicitly through the API and both native and managed resources should be disposed. If false, the method was called by the finalizer.</param>
        private void Dispose (bool isDisposing)
        {
            if (!IsDisposed)
            {
                // The items belong to the duplicates list, which may be walked again, so they
                // stay usable after the enumerator is disposed.
            }

            // The flag is set on every call, but MoveNext and Current never read it, so
            // enumeration keeps working after Dispose.
            IsDisposed = true;
        }

        #endregion

        #region IEnumerator<SyncItem> Members

        /// <summary>
        /// Moves to the next element in the enumeration.
        /// </summary>
        /// <returns>True if the move was successful, or false otherwise.</returns>
        public bool MoveNext()
        {
            // Index starts at -1, so the first call moves to 0. With 2 items the third call
            // reaches 2 and returns false, and later calls keep incrementing past the end.
            index++;

            if (index >= duplicates.items.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the enumeration by starting over.
        /// </summary>
        public void Reset()
        {
            index = -1;
        }

        /// <summary>
        /// Get the item at the current enumeration position.
        /// </summary>
        public SyncRawItem Current
        {
            get
            {
                try
                {
                    // Reading before the first MoveNext (index -1) or past the end makes the list
                    // access throw.
                    return duplicates.items[index];
                }
                catch
                {
                    // Any exception from the access, including a null list, is replaced by
                    // InvalidOperationException, which is what IEnumerator expects for an invalid
                    // position.
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Get the item at the current enumeration position.
        /// </summary>
        object IEnumerator.Current
        {
            get { return Current; }
        }

        #endregion

        #region Private members

        private readonly Duplicates duplicates;
        /// <summary>
        /// -1 marks the position before the first item, and Reset returns the index here.
        /// </summary>
        private int index = -1;

        #endregion
    }

}
