/*
 * Finds and resolves duplicate items in a MAPI store through Redemption RDO objects.
 * ManageDuplicates calls FindDuplicates, which narrows a folder's contents table with GetFilter's
 * restriction, and then passes any candidates to ProceedDuplicates. ProceedDuplicates deletes a
 * received item that IsIdenticalItems finds identical, or else applies the caller's EUsrSelection.
 * Merge, for classes it cannot merge, and LeaveItemByDate, when it can act on no candidate, fall
 * back to Conflict, which moves the received item into a Conflicts folder and stamps it.
 * GetBackupConflictFolder finds or creates the Backups and Conflicts folders and caches their IDs
 * in the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Redemption;

namespace BrivoRio.SyncManager.DublicateManager
{
    /// <summary>
    /// Holds state across calls: receivedItemsList and mergedFolders keep growing or changing for
    /// the life of the instance, and LogMerge compares against the last logged IDs, so separate
    /// instances share none of this.
    /// </summary>
    class Lib4Dups
    {

        /// <summary>
        /// Returned by Merge and Conflict when the received item is null or the candidate list is
        /// empty. Callers receive these codes in the same short as EUsrSelection values cast to
        /// short.
        /// </summary>
        private const short ErrUnknown = -100;
        /// <summary>
        /// Returned only by Conflict, after the received item has been moved and stamped.
        /// </summary>
        private const short InfConflict = 9;
        /// <summary>
        /// FindDuplicates returns this whenever at least one candidate survives its filter, before
        /// any identity test. ProceedDuplicates returns it after deleting a received item judged
        /// identical.
        /// </summary>
        private const short InfIdentical = 1;
        /// <summary>
        /// Also the result of a swallowed exception in FindDuplicates and of null or empty input to
        /// the Leave methods, so zero alone does not prove that no candidate existed.
        /// </summary>
        private const short InfNoduplicates = 0;
        /// <summary>
        /// Keyed by folder EntryID and created on first use in Backup. Each FolderInfo counts the
        /// merges into that folder and records whether the whole folder has already been copied.
        /// </summary>
        private Dictionary<string, FolderInfo> mergedFolders;
        /// <summary>
        /// Holds the EntryIDs of every item passed to FindDuplicates on this instance. Entries are
        /// only ever added, and any item in the list is excluded from later candidate sets.
        /// </summary>
        private List<string> receivedItemsList;
        /// <summary>
        /// Together with lastLoggedItemID, this lets LogMerge write a header block only when the
        /// pair of logged items changes.
        /// </summary>
        private string lastLoggedBaseID;
        private string lastLoggedItemID;

        /// <summary>
        /// Bodies that are both null count as equal, and exactly one null counts as different.
        /// Otherwise both bodies go through CleanBody and are compared ordinally ignoring case. So
        /// "Call Bob\r\n" and "callbob" are equal, while a tab inside one body still makes them
        /// differ.
        /// </summary>
        public static bool CompareBody(IRDOMail item1, IRDOMail item2)
        {
            bool CompareBodyRet = default;
            if (item1.Body == null & item2.Body == null)
            {
                CompareBodyRet = true;
                return CompareBodyRet;
            }
            if (item1.Body != null & item2.Body == null)
            {
                CompareBodyRet = false;
                return CompareBodyRet;
            }
            if (item2.Body != null & item1.Body == null)
            {
                CompareBodyRet = false;
                return CompareBodyRet;
            }
            CompareBodyRet = string.Compare(CleanBody(item1), CleanBody(item2), StringComparison.OrdinalIgnoreCase) == 0;
            return CompareBodyRet;
        }

        /// <summary>
        /// Returns InfIdentical when at least one other item in the searched folder passes
        /// GetFilter's restriction and was not processed before. Whether that item is really
        /// identical is decided later by ProceedDuplicates. foundItems stays null on every early
        /// return and holds the candidates otherwise.
        /// </summary>
        public short FindDuplicates(RDOMail receivedItem, out RDOMail[] foundItems, string folderID = "", string storeID = "", EUsrSelection userSelection = EUsrSelection.UsrMergeItems, string sID = "")
        {
            short FindDuplicatesRet = default;
            // The out parameter is set first so that every early return and the exception path
            // leave it defined.
            foundItems = null;
            try
            {
                var foundItemsList = new List<RDOMail>();
                if (receivedItem == null)
                {
                    FindDuplicatesRet = InfNoduplicates;
                    return FindDuplicatesRet;
                }
                FTErrorLogger.LogInfo("Received item subject = " + receivedItem.Subject);
                if (receivedItemsList == null)
                    receivedItemsList = new List<string>();
                if (receivedItemsList.Contains(receivedItem.EntryID) == false)
                    // We need to remember what items was processed before, for situations when conflict.. Infinity loops will start
                    receivedItemsList.Add(receivedItem.EntryID);
                RDOFolder folder;
                // With a folderID, the folder is opened from storeID, or from the default store
                // when storeID is empty.
                if (!string.IsNullOrEmpty(folderID))
                {
                    if (string.IsNullOrEmpty(storeID))
                        storeID = DuplicatesManager.RdoSession.Stores.DefaultStore.EntryID;
                    folder = DuplicatesManager.RdoSession.GetFolderFromID(folderID, storeID);
                }
                else
                    folder = (RDOFolder)receivedItem.Parent;
                FTErrorLogger.LogInfo("Folder name = " + folder.Name);
                // The collection, its MAPITable and the table's Filter are kept in locals because
                // Restrict on that filter changes what this same fItems collection counts and
                // enumerates. All three are released at the end.
                var fItems = folder.Items;
                var tab = fItems.MAPITable;
                var filter = tab.Filter;
                // GetFilter fills this table's filter object in place, and gives null for a class
                // it builds no restriction for. The filter must come from the same MAPITable, or
                // Restrict will not narrow fItems.
                filter = GetFilter(receivedItem, filter);
                if (filter == null)
                {
                    FTErrorLogger.LogInfo("Filter is nothing");
                    FindDuplicatesRet = InfNoduplicates;
                    return FindDuplicatesRet;
                }

                // After Restrict, Count and the foreach below see only rows that match the
                // restriction. The received item itself can be one of them when it lives in this
                // folder.
                filter.Restrict();
                FTErrorLogger.LogInfo("Subject = " + receivedItem.Subject + " " + folder.Name + " count = " + fItems.Count);

                // No matching rows means no candidates, and foundItems stays null.
                if (fItems.Count == 0)
                {
                    FindDuplicatesRet = InfNoduplicates;
                    return FindDuplicatesRet;
                }
                foreach (RDOMail item in fItems)
                {
                    // Skipping the received item's own EntryID and every previously received one
                    // keeps an item from matching itself. It also keeps items already handled out
                    // of the candidate set.
                    if (item.EntryID != receivedItem.EntryID && receivedItemsList.Contains(item.EntryID) == false)
                    {
                        foundItemsList.Add(item);
                        FTErrorLogger.LogInfo("Added item to list subject = " + item.Subject);
                    }
                }

                short Info = InfNoduplicates;
                if (foundItemsList.Count > 0)
                    Info = InfIdentical;
                foundItems = foundItemsList.ToArray();
                // FinalReleaseComObject drops the runtime wrappers for the filter, collection,
                // folder and table once the array is built. The RDOMail candidates are not
                // released, so the caller can still use them.
                if (Marshal.IsComObject(filter)) Marshal.FinalReleaseComObject(filter);
                if (Marshal.IsComObject(fItems)) Marshal.FinalReleaseComObject(fItems);
                if (Marshal.IsComObject(folder)) Marshal.FinalReleaseComObject(folder);
                if (Marshal.IsComObject(tab)) Marshal.FinalReleaseComObject(tab);
                FindDuplicatesRet = Info;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as InfNoduplicates. foundItems is then null
                // unless the array had already been built.
                FTErrorLogger.Log(ex);
                FindDuplicatesRet = InfNoduplicates;
            }

            return FindDuplicatesRet;
        }

        /// <summary>
        /// Gets 'Backups' or 'Conflicts' folder inside the 'Duplicate Issues' folder next to 'Inbox' folder.
        /// </summary>
        /// <param name="bBackupFolder">Gets default backup folder</param>
        /// <param name="bDoNotCreate">Do not try to found or create 'Duplicate Issues' folders, receive existing one only</param>
        public RDOFolder GetBackupConflictFolder(bool bBackupFolder = true, bool bDoNotCreate = false)
        {
            // At each level the folder is resolved by registry EntryID first, then by localized
            // name, then by creation unless bDoNotCreate is set. A folder found under Deleted
            // Items is discarded. On success both EntryIDs are written back to the registry, and
            // any thrown exception yields null.
            RDOFolder GetBackupConflictFolderRet = default(RDOFolder);
            try
            {
                string DeletedDupIssuesRegEntryID = string.Empty, DupIssuesRegEntryID;
                RDOFolder DupIssuesFolder = default(RDOFolder), BackupConflictFolder = null;
                // The "DuplicateIssues" value holds the cached EntryID. An empty value skips the
                // ID lookup, and a stale ID fails into the empty catch, so resolution falls
                // through to the name search.
                DupIssuesRegEntryID = DuplicatesManager.Registry.GetValue(DuplicatesManager.RegistryPathDefault, "DuplicateIssues", "");
                try
                {
                    if (string.IsNullOrEmpty(DupIssuesRegEntryID) == false)
                        DupIssuesFolder = DuplicatesManager.RdoSession.GetFolderFromID(DupIssuesRegEntryID, DuplicatesManager.RdoSession.Stores.DefaultStore.EntryID);
                }
                catch
                {
                }

                try
                {
                    // The fallback looks for a subfolder with the localized name beside the Inbox,
                    // that is, under the Inbox's parent.
                    if (DupIssuesFolder == null)
                        DupIssuesFolder = DuplicatesManager.RdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Parent.Folders.Item(DuplicatesManager.GetLocalizedText("CLib4Dups", "DuplicateIssues"));
                }
                catch
                {
                }

                try
                {
                    // A Duplicate Issues folder whose parent is Deleted Items is not reused. Its
                    // EntryID is kept so that a Backups or Conflicts child still inside it can be
                    // rejected later.
                    if (DupIssuesFolder != null)
                    {
                        if (DupIssuesFolder.Parent.EntryID == DuplicatesManager.RdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems).EntryID)
                        {
                            DeletedDupIssuesRegEntryID = DupIssuesFolder.EntryID;
                            DupIssuesFolder = default(RDOFolder);
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    // Creation is attempted only when bDoNotCreate is false. A failure leaves
                    // DupIssuesFolder null for the check below.
                    if (DupIssuesFolder == null & !bDoNotCreate)
                        DupIssuesFolder = DuplicatesManager.RdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Parent.Folders.Add(DuplicatesManager.GetLocalizedText("CLib4Dups", "DuplicateIssues"));
                }
                catch
                {
                }

                // This throw is caught by the outer handler, which logs it and returns null.
                if (DupIssuesFolder == null & !bDoNotCreate)
                    throw new Exception("Can't get and create 'Duplicate Issues' folder");
                string BackupConflictFolderName;
                // The same local that held the Duplicate Issues ID is reused for the cached ID of
                // the child folder chosen by bBackupFolder.
                if (bBackupFolder)
                {
                    BackupConflictFolderName = DuplicatesManager.GetLocalizedText("CLib4Dups", "BackupsFolder");
                    DupIssuesRegEntryID = Convert.ToString(DuplicatesManager.Registry.GetValue(DuplicatesManager.RegistryPathDefault, "BackupsFolder", ""));
                }
                else
                {
                    BackupConflictFolderName = DuplicatesManager.GetLocalizedText("CLib4Dups", "ConflictsFolder");
                    DupIssuesRegEntryID = Convert.ToString(DuplicatesManager.Registry.GetValue(DuplicatesManager.RegistryPathDefault, "ConflictsFolder", ""));
                }

                try
                {
                    if (string.IsNullOrEmpty(DupIssuesRegEntryID) == false)
                        BackupConflictFolder = DuplicatesManager.RdoSession.GetFolderFromID(DupIssuesRegEntryID, DuplicatesManager.RdoSession.Stores.DefaultStore.EntryID);
                }
                catch
                {
                }

                try
                {
                    // Looks the child up by name inside Duplicate Issues. When DupIssuesFolder is
                    // null the dereference throws, and the empty catch leaves BackupConflictFolder
                    // null.
                    if (BackupConflictFolder == null)
                        BackupConflictFolder = DupIssuesFolder.Folders.Item(BackupConflictFolderName);
                }
                catch
                {
                }

                // A resolved child is rejected when it sits directly in Deleted Items or inside
                // the Duplicate Issues folder found there, so a child of a deleted tree is not
                // returned. A new child is then created below.
                if (BackupConflictFolder != null && BackupConflictFolder.Parent != null)
                {
                    if (BackupConflictFolder.Parent.EntryID == DuplicatesManager.RdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems).EntryID)
                        BackupConflictFolder = default(RDOFolder);
                    else if (BackupConflictFolder.Parent.EntryID == DeletedDupIssuesRegEntryID)
                        BackupConflictFolder = default(RDOFolder);
                }

                try
                {
                    if (BackupConflictFolder == null & !bDoNotCreate)
                        BackupConflictFolder = DupIssuesFolder.Folders.Add(BackupConflictFolderName);
                }
                catch
                {
                }

                if (BackupConflictFolder == null & !bDoNotCreate)
                    throw new Exception("Can't get and create '" + (bBackupFolder ? "Backups" : "Conflicts") + "' folder");
                // Both EntryIDs are rewritten on each successful call so the next call resolves by
                // ID. When bDoNotCreate is set and a folder was not found, reading its EntryID
                // here throws, and the method returns null through the outer catch.
                DuplicatesManager.Registry.SetValue(DuplicatesManager.RegistryPathDefault, "DuplicateIssues", DupIssuesFolder.EntryID, RegistryValueKind.String);
                if (bBackupFolder)
                    DuplicatesManager.Registry.SetValue(DuplicatesManager.RegistryPathDefault, "BackupsFolder", BackupConflictFolder.EntryID, RegistryValueKind.String);
                else
                    DuplicatesManager.Registry.SetValue(DuplicatesManager.RegistryPathDefault, "ConflictsFolder", BackupConflictFolder.EntryID, RegistryValueKind.String);

                GetBackupConflictFolderRet = BackupConflictFolder;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
                GetBackupConflictFolderRet = default(RDOFolder);
            }

            return GetBackupConflictFolderRet;
        }

        /// <summary>
        /// Without a folderID the search runs in the received item's parent folder.
        /// </summary>
        public short ManageDuplicates(RDOMail receivedItem, string folderID = "", string storeID = "", EUsrSelection userSelection = EUsrSelection.UsrMergeItems, string sID = "")
        {
            short ManageDuplicatesRet = default(short);
            try
            {
                RDOMail[] foundItems;
                short findDuplicateRet = FindDuplicates(receivedItem, out foundItems, folderID, storeID, userSelection, sID);
                // Candidates go to ProceedDuplicates. With none, FindDuplicates' own code is
                // returned, which in that case is InfNoduplicates. An exception leaves the result
                // at zero.
                if (foundItems != null && foundItems.Length > 0)
                    ManageDuplicatesRet = ProceedDuplicates(receivedItem, foundItems, userSelection, sID);
                else
                    ManageDuplicatesRet = findDuplicateRet;
                return ManageDuplicatesRet;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return ManageDuplicatesRet;
        }

        public short Merge(RDOMail receivedItem, ICollection<RDOMail> foundItemsList, string sIdentificator = "")
        {
            // Only candidates with the received item's MessageClass are considered. For a task,
            // the first candidate whose merge succeeds becomes the kept item: the received item is
            // folded into it and deleted, and UsrMergeItems is returned. Listed classes with an
            // empty case are left untouched, and an unlisted class sets conflictCalled. If no
            // merge succeeds, that flag sends everything to Conflict; otherwise the result is
            // zero.
            short MergeRet = default(short);
            try
            {
                bool itemMerged = false;
                var conflictCalled = false;
                // The non-short-circuit | reads foundItemsList.Count even when receivedItem is
                // null. A null list throws, is logged, and the method returns zero.
                if (receivedItem == null | foundItemsList.Count == 0)
                {
                    MergeRet = ErrUnknown;
                    return MergeRet;
                }

                foreach (var item in foundItemsList)
                {
                    if (item.MessageClass == receivedItem.MessageClass)
                    {
                        var baseItem = item;
                        var newItem = receivedItem;
                        switch (receivedItem.MessageClass ?? "")
                        {
                            case "IPM.Appointment":
                            case "IPM.Contact":
                            case "IPM.Mail":
                            case "IPM.Note":
                            case "IPM.Activity":
                            case "IPM.Post":
                                {
                                    break;
                                }
                            case "IPM.Task":
                                {
                                    // Both items of class IPM.Task are cast to RDOTaskItem. A
                                    // failed cast is caught by the outer handler.
                                    var tskItem = (RDOTaskItem)newItem;
                                    var tskBaseItem = (RDOTaskItem)baseItem;
                                    // The existing item is backed up before any of its properties
                                    // change, so the copy holds its state from before the merge.
                                    Backup(item);
                                    // Importance and Sensitivity each keep the greater numeric
                                    // value. For example, a base at 1 and a received item at 2
                                    // leaves the base at 2, while a lower received value changes
                                    // nothing.
                                    if (tskItem.Importance > tskBaseItem.Importance)
                                    {
                                        tskBaseItem.Importance = tskItem.Importance;
                                        LogMerge(tskBaseItem, tskItem, DuplicatesManager.DebugMode, "Merged Importance");
                                    }

                                    if (tskItem.Sensitivity > tskBaseItem.Sensitivity)
                                    {
                                        tskBaseItem.Sensitivity = tskItem.Sensitivity;
                                        LogMerge(tskBaseItem, tskItem, DuplicatesManager.DebugMode, "Merged Sensitivity");
                                    }

                                    MergeCategories(tskItem, tskBaseItem);
                                    bool attachFail = MergeAttachments((RDOMail)tskItem, tskBaseItem) == false;
                                    // Notes move over only when the base's body is empty after
                                    // CleanBody. A base body of just spaces and line breaks is
                                    // replaced, and a base with any text keeps it.
                                    if (CleanBody(tskBaseItem).Length == 0 & CleanBody(tskItem).Length != 0)
                                    {
                                        tskBaseItem.Body = tskItem.Body;
                                        tskBaseItem.BodyFormat = tskItem.BodyFormat;
                                        LogMerge(tskBaseItem, tskItem, DuplicatesManager.DebugMode, "Merged Notes");
                                    }

                                    // When attachments could not be merged, the base is not saved
                                    // and the received item is not deleted. The switch exits, the
                                    // loop goes on to the next candidate, and the changes already
                                    // made to this base stay unsaved.
                                    if (attachFail)
                                        break;
                                    // Save comes before Delete, so the received item is removed
                                    // only after the merged base has been written.
                                    tskBaseItem.Save();
                                    tskItem.Delete();
                                    itemMerged = true;
                                    break;
                                }

                            default:
                                {
                                    LogMerge(baseItem, newItem, DuplicatesManager.DebugMode, "Can't merge, called conflict, MessageClass = " + receivedItem.MessageClass);
                                    conflictCalled = true;
                                    break;
                                }
                        }
                    }

                    // The first successful merge ends the loop, and the remaining candidates are
                    // not touched.
                    if (itemMerged)
                    {
                        MergeRet = (short)EUsrSelection.UsrMergeItems;
                        return MergeRet;
                    }
                }

                // Conflict runs only if some same-class candidate fell into the default case and
                // no merge succeeded.
                if (conflictCalled)
                    MergeRet = Conflict(receivedItem, foundItemsList, sIdentificator);
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return MergeRet;
        }

        public short ProceedDuplicates(RDOMail receivedItem, ICollection<RDOMail> duplicates, EUsrSelection userSelection = EUsrSelection.UsrMergeItems, string sIdentificator = "")
        {
            // The identity test runs before userSelection is consulted. An identical received item
            // is deleted through LeaveItem, and InfIdentical is returned whatever the selection.
            // Otherwise each selection maps to one strategy. UsrKeepBothItems changes nothing and
            // returns itself, and an unmatched selection or an exception returns zero.
            short ProceedDuplicatesRet = default;
            try
            {
                if (IsIdenticalItems(receivedItem, duplicates))
                {
                    LeaveItem(receivedItem, duplicates, true, sIdentificator);
                    // LeaveItem's own result is discarded here in favor of InfIdentical.
                    ProceedDuplicatesRet = InfIdentical;
                    return ProceedDuplicatesRet;
                }

                switch (userSelection)
                {
                    case EUsrSelection.UsrMergeItems:
                        {
                            ProceedDuplicatesRet = Merge(receivedItem, duplicates, sIdentificator);
                            break;
                        }

                    case EUsrSelection.UsrLeaveExistingItem:
                        {
                            ProceedDuplicatesRet = LeaveItem(receivedItem, duplicates, true, sIdentificator);
                            break;
                        }

                    case EUsrSelection.UsrLeaveReceivedItem:
                        {
                            ProceedDuplicatesRet = LeaveItem(receivedItem, duplicates, false, sIdentificator);
                            break;
                        }

                    case EUsrSelection.UsrKeepBothItems:
                        {
                            ProceedDuplicatesRet = (short)userSelection;
                            break;
                        }

                    case EUsrSelection.UsrLeaveOlderItem:
                        {
                            ProceedDuplicatesRet = LeaveItemByDate(receivedItem, duplicates, true, sIdentificator);
                            break;
                        }

                    case EUsrSelection.UsrLeaveNewerItem:
                        {
                            ProceedDuplicatesRet = LeaveItemByDate(receivedItem, duplicates, false, sIdentificator);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return ProceedDuplicatesRet;
        }

        /// <summary>
        /// Treats a null body as empty and removes CR, LF and space characters, so "a b\r\n"
        /// becomes "ab". Tabs and other whitespace remain. Used both for comparison and for the
        /// empty-notes test in Merge.
        /// </summary>
        private static string CleanBody(IRDOMail item1)
        {
            string body = item1.Body ?? string.Empty;
            return body.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty);
        }

        private static int GetFolderType(RDOFolder oFolder)
        {
            // Maps a folder's default item type to an rdoDefaultFolders value, which CopyOlFolder
            // passes to Folders.Add as the type of the new folder. Distribution lists share the
            // contacts value, and post, mail and unlisted types fall back to the inbox value. A
            // null folder throws into the local catch and yields 0.
            try
            {
                if (oFolder == null)
                    throw new ArgumentNullException();
                switch ((rdoItemType)oFolder.DefaultItemType)
                {
                    case rdoItemType.olAppointmentItem:
                        return (int)rdoDefaultFolders.olFolderCalendar;
                    case rdoItemType.olContactItem:
                        return (int)rdoDefaultFolders.olFolderContacts;
                    case rdoItemType.olDistributionListItem:
                        return (int)rdoDefaultFolders.olFolderContacts;
                    case rdoItemType.olJournalItem:
                        return (int)rdoDefaultFolders.olFolderJournal;
                    case rdoItemType.olMailItem:
                        return (int)rdoDefaultFolders.olFolderInbox;
                    case rdoItemType.olNoteItem:
                        return (int)rdoDefaultFolders.olFolderNotes;
                    case rdoItemType.olPostItem:
                        return (int)rdoDefaultFolders.olFolderInbox;
                    case rdoItemType.olTaskItem:
                        return (int)rdoDefaultFolders.olFolderTasks;
                    default:
                        return (int)rdoDefaultFolders.olFolderInbox;
                }
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return 0;
        }

        private void Backup(IRDOMail item)
        {
            // Copies the item into the Backups folder before a merge, but only while the registry
            // value BackupDuringMerge is "1", which is its default. Copies are counted per folder.
            // With the default SafeMergeLimit of 15, merges 1 through 15 each copy their item, and
            // the 16th copies the whole folder through BackupFolder and sets Backed. Every later
            // merge in that folder copies nothing.
            try
            {
                FolderInfo folderInfo = null;
                RDOMail backupItem = null;
                if (item is null)
                    return;
                var folder = (RDOFolder)item.Parent;
                if (DuplicatesManager.Registry.GetValue(DuplicatesManager.RegistryPathDefault, "BackupDuringMerge", "1") != "1")
                    return;
                // On the first call the dictionary is created and folderInfo stays null, so the
                // folder starts a new tally.
                if (mergedFolders is null)
                {
                    mergedFolders = new Dictionary<string, FolderInfo>();
                }
                else if (mergedFolders.ContainsKey(folder.EntryID))
                {
                    folderInfo = mergedFolders[folder.EntryID];
                }

                if (folderInfo is null)
                {
                    folderInfo = new FolderInfo() { EntryID = folder.EntryID, StoreID = folder.StoreID };
                }
                else
                {
                    if (folderInfo.Backed)
                        return;
                    // Removing the entry here and adding it back below keeps one entry per folder,
                    // since Dictionary.Add throws on a key that is already present.
                    mergedFolders.Remove(folder.EntryID);
                    // The test is for equality with the parsed limit, so the whole-folder copy
                    // happens once, on the call after MergeCount reaches the limit. A non-numeric
                    // limit makes int.Parse throw into the outer catch.
                    if (folderInfo.MergeCount == int.Parse(DuplicatesManager.Registry.GetValue(DuplicatesManager.RegistryPathDefault, "SafeMergeLimit", "15")))
                    {
                        folderInfo.Backed = true;
                        mergedFolders.Add(folderInfo.EntryID, folderInfo);
                        BackupFolder(folder);
                        return;
                    }
                }

                folderInfo.MergeCount = folderInfo.MergeCount + 1;
                mergedFolders.Add(folderInfo.EntryID, folderInfo);
                var BackupConflictFolder = GetBackupConflictFolder();
                if (BackupConflictFolder is null)
                    return;
                item.CopyTo(BackupConflictFolder);

                try
                {
                    // The item at the last index of the Backups collection is taken as the copy
                    // just made and is marked unread. If that lookup fails, the copy is left as it
                    // is.
                    backupItem = (RDOMail)BackupConflictFolder.Items[BackupConflictFolder.Items.Count];
                }
                catch
                {
                }

                if (backupItem != null)
                {
                    backupItem.UnRead = true;
                    backupItem.Save();
                }

                folder = null;
                BackupConflictFolder = null;
                folderInfo = null;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }
        }

        private void BackupFolder(RDOFolder oFolder)
        {
            // Copies a whole folder under Backups, with a time stamp appended to the copy's name.
            try
            {
                RDOFolder folderRoot = null, existBackup = null;
                RDOFolder updateFolder = null;
                string folderName = null;
                var timeNow = default(DateTime);
                string sDate = null;
                if (oFolder is null)
                    return;
                folderRoot = GetBackupConflictFolder();
                if (folderRoot is null)
                    return;
                timeNow = DateTime.Now;
                // When the current culture has an AM/PM designator, the stamp uses an unpadded
                // 12-hour hour and minute plus the designator. Otherwise it uses padded 24-hour
                // fields. So 2:05 PM ends in 2_5_PM in the first case and 14_05 in the second.
                if (!string.IsNullOrEmpty(timeNow.ToString("tt")))
                    sDate = timeNow.ToString("yyyy_MM_dd_h_m_tt");
                else
                    sDate = timeNow.ToString("yyyy_MM_dd_HH_mm");
                folderName = oFolder.Name;
                existBackup = (RDOFolder)folderRoot.Folders.Item(folderName);
                // A backup with the same name already exists, so the copy is made through
                // UpdFolder, then renamed with the stamp and moved under Backups. Without UpdFolder
                // no backup is made.
                if (existBackup != null)
                {
                    try
                    {
                        // DuplicatesManager.UpdFolder is reopened by EntryID and StoreID. A
                        // failure leaves updateFolder null and leads to the throw below.
                        updateFolder = DuplicatesManager.RdoSession.GetFolderFromID(DuplicatesManager.UpdFolder.EntryID, DuplicatesManager.UpdFolder.StoreID);
                    }
                    catch
                    {
                    }

                    RDOFolder folderCopy;
                    if (updateFolder != null)
                    {
                        // Copying into the update folder avoids the name clash, because
                        // CopyOlFolder returns null when the destination already has a subfolder
                        // with that name.
                        folderCopy = CopyOlFolder(oFolder, updateFolder);
                    }
                    else
                    {
                        throw new Exception("Can't resolve the update folder to back up '" + folderName + "'");
                    }

                    // The copy is renamed before the move so it does not collide with the existing
                    // backup under Backups.
                    folderCopy.Name = folderName + "_" + sDate;
                    folderCopy.MoveTo(folderRoot);
                }
                else
                {
                    {
                        // Without a clash, the copy lands directly under Backups and is only
                        // renamed.
                        var folderCopy = CopyOlFolder(oFolder, folderRoot);
                        folderCopy.Name = folderName + "_" + sDate;
                    }
                }
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }
        }

        private bool CheckAttachments(RDOMail oReceivedItem, RDOMail oItem)
        {
            // Two items match when they have the same number of attachments and every received
            // file name appears among the other item's names, ignoring case. Counts are not
            // matched per name: received [a.txt, a.txt] against [A.TXT, b.doc] passes, because 2
            // equals 2 and each a.txt finds A.TXT. Null items or an exception give false.
            bool CheckAttachmentsRet = default;
            bool isFound = default;
            try
            {
                isFound = false;
                if (oReceivedItem is null | oItem is null)
                {
                    CheckAttachmentsRet = false;
                    return CheckAttachmentsRet;
                }

                // The counts are boxed and compared with object.Equals, which compares the values
                // when both have the same type.
                if (!object.Equals(oReceivedItem.Attachments.Count, oItem.Attachments.Count))
                {
                    CheckAttachmentsRet = false;
                    return CheckAttachmentsRet;
                }

                // The counts are equal at this point, so zero here means neither item has
                // attachments.
                if (oReceivedItem.Attachments.Count == 0) // There are no attachments in both items
                {
                    CheckAttachmentsRet = true;
                    return CheckAttachmentsRet;
                }

                foreach (RDOAttachment receiveAttach in oReceivedItem.Attachments)
                {
                    foreach (RDOAttachment oAttach in oItem.Attachments)
                    {
                        if (string.Compare(receiveAttach.FileName, oAttach.FileName, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            isFound = false;
                        }
                        else
                        {
                            isFound = true;
                            break;
                        }
                    }

                    // isFound holds the last comparison or the break, so a received name with no
                    // match in the inner loop ends the check with false.
                    if (!isFound)
                    {
                        CheckAttachmentsRet = false;
                        return CheckAttachmentsRet;
                    }
                }

                CheckAttachmentsRet = true;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
                CheckAttachmentsRet = false;
            }

            return CheckAttachmentsRet;
        }

        private bool CheckRecurrence(RDOMail receivedItem, RDOMail existingItem)
        {
            // Decides whether two items share a recurrence. Tasks are compared field by field,
            // appointments skip reading their patterns, and any other class returns false.
            bool CheckRecurrenceRet = default;
            bool ret = false;
            RDORecurrencePattern recPatternReceivedItem = null, recPatternExistingItem = null;
            rdoRecurrenceType? recTypeReceivedItem = null, recTypeExistingItem = null;
            try
            {
                if (receivedItem is null | existingItem is null)
                {
                    CheckRecurrenceRet = false;
                    return CheckRecurrenceRet;
                }

                switch (receivedItem.MessageClass ?? "")
                {
                    case "IPM.Appointment": // Cast to RDOAppointmentItem fails
                        {
                            break;
                        }
                    case "IPM.Task":
                        {
                            try
                            {
                                var theTask = (RDOTaskItem)receivedItem;
                                if (theTask.IsRecurring)
                                {
                                    recPatternReceivedItem = theTask.GetRecurrencePattern();
                                    recTypeReceivedItem = recPatternReceivedItem.RecurrenceType;
                                }

                                var foundTask = (RDOTaskItem)existingItem;
                                if (foundTask.IsRecurring)
                                {
                                    recPatternExistingItem = foundTask.GetRecurrencePattern();
                                    recTypeExistingItem = recPatternExistingItem.RecurrenceType;
                                }
                            }
                            catch
                            {
                            }

                            break;
                        }

                    default:
                        {
                            CheckRecurrenceRet = false;
                            return CheckRecurrenceRet;
                        }
                }

                // This is reached when at least one type is unset, and the result is true only
                // when both are unset. Two non-recurring tasks, or two appointments whose patterns
                // were never read, give true. A weekly task against a non-recurring one gives
                // false.
                if (recTypeReceivedItem.HasValue == false | recTypeExistingItem.HasValue == false)
                {
                    CheckRecurrenceRet = recTypeReceivedItem.GetValueOrDefault() == recTypeExistingItem.GetValueOrDefault() & recTypeReceivedItem.HasValue == recTypeExistingItem.HasValue;
                    return CheckRecurrenceRet;
                }

                // Both patterns exist here. Every listed field must match, with Description
                // compared ignoring case and Exceptions compared only by count.
                if (recPatternReceivedItem.RecurrenceType == recPatternExistingItem.RecurrenceType)
                {
                    if (recPatternReceivedItem.DayOfMonth == recPatternExistingItem.DayOfMonth && recPatternReceivedItem.DayOfWeekMask == recPatternExistingItem.DayOfWeekMask && string.Compare(recPatternReceivedItem.Description, recPatternExistingItem.Description, StringComparison.OrdinalIgnoreCase) == 0 && recPatternReceivedItem.Duration == recPatternExistingItem.Duration && recPatternReceivedItem.EndTime == recPatternExistingItem.EndTime && recPatternReceivedItem.Exceptions.Count == recPatternExistingItem.Exceptions.Count && recPatternReceivedItem.Instance == recPatternExistingItem.Instance && recPatternReceivedItem.Interval == recPatternExistingItem.Interval && recPatternReceivedItem.MonthOfYear == recPatternExistingItem.MonthOfYear && recPatternReceivedItem.NoEndDate == recPatternExistingItem.NoEndDate && recPatternReceivedItem.Occurrences == recPatternExistingItem.Occurrences && recPatternReceivedItem.PatternEndDate == recPatternExistingItem.PatternEndDate && recPatternReceivedItem.PatternStartDate == recPatternExistingItem.PatternStartDate && recPatternReceivedItem.REgenerate == recPatternExistingItem.REgenerate && recPatternReceivedItem.StartTime == recPatternExistingItem.StartTime)
                    {
                    }
                    else
                    {
                        CheckRecurrenceRet = false;
                        return CheckRecurrenceRet;
                    }
                }
                else
                {
                    CheckRecurrenceRet = false;
                    return CheckRecurrenceRet;
                }

                ret = true;
            }
            catch (Exception ex)
            {
                // An exception leaves ret false, so the result is false.
                FTErrorLogger.Log(ex);
            }

            CheckRecurrenceRet = ret;
            return CheckRecurrenceRet;
        }

        private short Conflict(RDOMail receivedItem, ICollection<RDOMail> foundItemsList, string sIdentificator = "")
        {
            // Deletes any earlier item in Conflicts stamped with the same sIdentificator, then
            // moves the received item there. It marks the item unread and stamps it with that
            // identifier and with one link property per found item, holding that item's EntryID.
            // Returns InfConflict on success, InfNoduplicates when the Conflicts folder is
            // unavailable, ErrUnknown for null or empty input, and zero on an exception.
            short ConflictRet = default;
            try
            {
                RDOFolder BackupConflictFolder = null;
                TableFilter filter = null;
                RDOItems fItems = null;
                var idProp = default(int);
                MAPIUtils util = null;
                if (receivedItem is null | foundItemsList.Count == 0)
                {
                    ConflictRet = ErrUnknown;
                    return ConflictRet;
                }

                // Passing false selects the Conflicts folder rather than Backups, and that folder
                // may be created here.
                BackupConflictFolder = GetBackupConflictFolder(false);
                if (BackupConflictFolder is null)
                {
                    ConflictRet = InfNoduplicates;
                    return ConflictRet;
                }

                // The same named-property tag is used for the restriction below and for the stamp
                // written on the moved item, so both must stay built the same way.
                idProp = receivedItem.GetIDsFromNames("{00020329-0000-0000-C000-000000000046}", "Lib4Dups_Identification") + 30;

                fItems = BackupConflictFolder.Items;
                var tab = fItems.MAPITable;
                filter = tab.Filter;
                // The restriction is an AND holding one content restriction, which matches the
                // identifier property against sIdentificator ignoring case in the Conflicts
                // folder's table.
                RestrictionAnd andrs = (RestrictionAnd)filter.SetKind(RestrictionKind.RES_AND);
                RestrictionContent contentRestr = (RestrictionContent)andrs.Add(RestrictionKind.RES_CONTENT);
                contentRestr.ulFuzzyLevel = ContentFuzzyLevel.FL_IGNORECASE;
                contentRestr.ulPropTag = idProp;
                contentRestr.lpProp = sIdentificator;
                filter.Restrict();
                // Each earlier conflict item with this identifier is deleted. A failing delete is
                // ignored and the rest go on.
                foreach (RDOMail fItem in fItems)
                {
                    try
                    {
                        fItem.Delete();
                    }
                    catch
                    {
                    }
                }

                // Move returns the item in its new folder. The variable is reassigned so the
                // unread flag and the properties below land on the moved item.
                receivedItem = receivedItem.Move(BackupConflictFolder);
                LogMerge(receivedItem, receivedItem, DuplicatesManager.DebugMode, "Item moved to Conflicts folder");
                util = new MAPIUtils();
                receivedItem.UnRead = true;
                // The identifier is written onto the moved item so a later conflict with the same
                // identifier finds and replaces it through the restriction above.
                util.HrSetOneProp(receivedItem.MAPIOBJECT, idProp, sIdentificator, true);
                // Link names are numbered from 1 in list order. Two found items give
                // Lib4Dups_LinkToOriginal_1 and Lib4Dups_LinkToOriginal_2, each holding its item's
                // EntryID, and idProp is overwritten for each one.
                int i = 0;
                foreach (var existingItem in foundItemsList)
                {
                    LogMerge(receivedItem, receivedItem, DuplicatesManager.DebugMode, "Original ID = " + existingItem.EntryID);
                    i += 1;
                    idProp = receivedItem.GetIDsFromNames("{00020329-0000-0000-C000-000000000046}", "Lib4Dups_LinkToOriginal_" + i) + 30;
                    util.HrSetOneProp(receivedItem.MAPIOBJECT, idProp, existingItem.EntryID, true);
                }

                // Each wrapper is released with ReleaseComObject, which drops one reference. util
                // is cleaned up before its own release.
                if (Marshal.IsComObject(BackupConflictFolder)) Marshal.ReleaseComObject(BackupConflictFolder);
                if (Marshal.IsComObject(filter)) Marshal.ReleaseComObject(filter);
                if (Marshal.IsComObject(fItems)) Marshal.ReleaseComObject(fItems);
                util.Cleanup();
                if (Marshal.IsComObject(util)) Marshal.ReleaseComObject(util);
                if (Marshal.IsComObject(andrs)) Marshal.ReleaseComObject(andrs);
                if (Marshal.IsComObject(contentRestr)) Marshal.ReleaseComObject(contentRestr);
                ConflictRet = InfConflict;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return ConflictRet;
        }

        private RDOFolder CopyOlFolder(RDOFolder oFolder, IRDOFolder oDestinationFolder)
        {
            // Returns null when either argument is null, when the destination already has a
            // subfolder of the same name, or on any exception. A folder without subfolders is
            // copied whole with CopyTo, and the copy is found again by name. Otherwise a new
            // folder of the type from GetFolderType is created, and the items directly in oFolder
            // are copied into it one at a time.
            RDOFolder CopyOlFolderRet = default(RDOFolder);
            try
            {
                RDOFolder trgtFolder;
                RDOFolder destinationFolderCheck = null;
                if (oFolder is null | oDestinationFolder is null)
                {
                    throw new ArgumentNullException();
                }

                string folderName = oFolder.Name;
                // A failure of this lookup counts as no existing folder.
                try
                {
                    destinationFolderCheck = oDestinationFolder.Folders.Item(folderName);
                }
                catch
                {
                }

                if (destinationFolderCheck != null)
                {
                    CopyOlFolderRet = default(RDOFolder);
                    return CopyOlFolderRet;
                }

                if (oFolder.Folders.Count == 0)
                {
                    oFolder.CopyTo(oDestinationFolder);
                    CopyOlFolderRet = oDestinationFolder.Folders.Item(folderName);
                    return CopyOlFolderRet;
                }

                trgtFolder = oDestinationFolder.Folders.Add(folderName, GetFolderType(oFolder));
                foreach (RDOMail item in oFolder.Items)
                    item.CopyTo(trgtFolder);
                CopyOlFolderRet = trgtFolder;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return CopyOlFolderRet;
        }

        /// <summary>
        /// Only tasks get a restriction. The subject must match, ignoring case and non-spacing
        /// characters. Each of the two named date properties must lie within one second either side
        /// of the received value, or be absent when the received item lacks it. For example,
        /// 10:00:00 matches 09:59:59 through 10:00:01. Other classes, and a failure, give null.
        /// </summary>
        private TableFilter GetFilter(RDOMail oItem, TableFilter filter)
        {
            try
            {
                if (oItem is null || filter is null)
                    throw new ArgumentNullException();
                // The top-level AND is set on the caller's table filter itself, so the restriction
                // built below is the one FindDuplicates applies with Restrict.
                RestrictionAnd andrs = (RestrictionAnd)filter.SetKind(RestrictionKind.RES_AND);
                RestrictionAnd andrs2;
                RestrictionContent contentRestr;
                var startTime = default(DateTime);
                RestrictionProperty startLe, startGe;
                RestrictionNot notrs;
                RestrictionExist existRestr;
                var endTime = default(DateTime);
                RestrictionProperty dueLe, dueGe;
                RestrictionNot notrs2;
                RestrictionExist existRestr2;
                // FindDuplicates stops when this method returns null. So an item whose class is
                // exactly IPM.Task is the only kind for which FindDuplicates returns candidates,
                // and the only kind ManageDuplicates passes on to ProceedDuplicates.
                switch (oItem.MessageClass ?? "")
                {
                    case "IPM.Appointment":
                    case "IPM.Contact":
                    case "IPM.DistList":
                    case "IPM.Activity":
                    case "IPM.Mail":
                    case "IPM.Note":
                    case "IPM.StickyNote":
                    case "IPM.Post":
                        {
                            return null;
                        }

                    // no special processing required
                    case "IPM.Task":
                        {
                            // The task's conditions sit in a nested AND under the top-level one.
                            andrs2 = (RestrictionAnd)andrs.Add(RestrictionKind.RES_AND);
                            contentRestr = (RestrictionContent)andrs2.Add(RestrictionKind.RES_CONTENT);
                            contentRestr.ulFuzzyLevel = ContentFuzzyLevel.FL_IGNORECASE | ContentFuzzyLevel.FL_IGNORENONSPACE;
                            // Ignore case and non-spacing characters
                            contentRestr.ulPropTag = 0x0037001E; // PR_SUBJECT
                            contentRestr.lpProp = oItem.Subject;
                            // A failure while reading or adding the date conditions is swallowed.
                            // The filter then keeps the subject condition and whichever date
                            // conditions were added before the failure.
                            try
                            {
                                if (oItem[oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33028) + 64] != null)
                                {
                                    startTime = Convert.ToDateTime(oItem[oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33028) + 64]);
                                    startLe = (RestrictionProperty)andrs2.Add(RestrictionKind.RES_PROPERTY);
                                    startLe.relop = PropsRelop.RELOP_LE;
                                    startLe.ulPropTag = oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33028) + 64;
                                    startLe.lpProp = startTime.AddSeconds(1d);
                                    startGe = (RestrictionProperty)andrs2.Add(RestrictionKind.RES_PROPERTY);
                                    startGe.relop = PropsRelop.RELOP_GE;
                                    startGe.ulPropTag = oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33028) + 64;
                                    startGe.lpProp = startTime.AddSeconds(-1d);
                                }
                                else
                                {
                                    notrs = (RestrictionNot)andrs2.Add(RestrictionKind.RES_NOT);
                                    existRestr = (RestrictionExist)notrs.SetKind(RestrictionKind.RES_EXIST);
                                    existRestr.ulPropTag = oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33028) + 64;
                                }

                                if (oItem[oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33029) + 64] != null)
                                {
                                    endTime = Convert.ToDateTime(oItem[oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33029) + 64]);
                                    dueLe = (RestrictionProperty)andrs2.Add(RestrictionKind.RES_PROPERTY);
                                    dueLe.relop = PropsRelop.RELOP_LE;
                                    dueLe.ulPropTag = oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33029) + 64;
                                    dueLe.lpProp = endTime.AddSeconds(1d);
                                    dueGe = (RestrictionProperty)andrs2.Add(RestrictionKind.RES_PROPERTY);
                                    dueGe.relop = PropsRelop.RELOP_GE;
                                    dueGe.ulPropTag = oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33029) + 64;
                                    dueGe.lpProp = endTime.AddSeconds(-1d);
                                }
                                else
                                {
                                    notrs2 = (RestrictionNot)andrs2.Add(RestrictionKind.RES_NOT);
                                    existRestr2 = (RestrictionExist)notrs2.SetKind(RestrictionKind.RES_EXIST);
                                    existRestr2.ulPropTag = oItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33029) + 64;
                                }
                            }
                            catch
                            {
                            }

                            break;
                        }

                    default:
                        {
                            return null;
                        }
                }
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
                return null;
            }

            // Returns the filter that was passed in, after configuring it in place.
            return filter;
        }

        private bool IsIdenticalItems(RDOMail receivedItem, ICollection<RDOMail> foundItemsList)
        {
            // Walks the candidates of the received item's class, and the first candidate that
            // settles the question decides. A task candidate that differs in any compared field is
            // skipped, while one that matches them all decides the result through reminders,
            // attachments and recurrence. Same-class sticky notes, and classes starting with
            // IPM.Document, count as identical at once; other classes are skipped. With no
            // deciding candidate, or on an exception, the result is false.
            bool IsIdenticalItemsRet = default;
            try
            {
                if (foundItemsList.Count == 0)
                {
                    IsIdenticalItemsRet = false;
                    return IsIdenticalItemsRet;
                }

                foreach (var item in foundItemsList)
                {
                    if (item.MessageClass == receivedItem.MessageClass)
                    {
                        switch (receivedItem.MessageClass ?? "")
                        {
                            case "IPM.Appointment":
                                {
                                    continue;
                                }

                            case "IPM.Contact":
                            case "IPM.Activity":
                            case "IPM.Mail":
                            case "IPM.Note":
                            case "IPM.Post":
                            case "IPM.DistList":
                                {
                                    continue;
                                }

                            case "IPM.Task":
                                {
                                    var newTask = (RDOTaskItem)receivedItem;
                                    var oldTask = (RDOTaskItem)item;
                                    // String fields other than Categories are compared ignoring
                                    // case. Categories uses plain string inequality, so "Red" and
                                    // "red" differ and the candidate is skipped. FlagStatus and
                                    // the body are compared against receivedItem directly.
                                    if (oldTask.DueDate != newTask.DueDate || oldTask.Sensitivity != newTask.Sensitivity || oldTask.Status != newTask.Status || oldTask.PercentComplete != newTask.PercentComplete || string.Compare(oldTask.Owner, newTask.Owner, StringComparison.OrdinalIgnoreCase) != 0 || oldTask.Importance != newTask.Importance || oldTask.Categories != newTask.Categories || oldTask.DateCompleted != newTask.DateCompleted || oldTask.TotalWork != newTask.TotalWork || oldTask.ActualWork != newTask.ActualWork || string.Compare(oldTask.Companies, newTask.Companies, StringComparison.OrdinalIgnoreCase) != 0 || string.Compare(oldTask.Mileage, newTask.Mileage, StringComparison.OrdinalIgnoreCase) != 0 || string.Compare(oldTask.BillingInformation, newTask.BillingInformation, StringComparison.OrdinalIgnoreCase) != 0 || oldTask.FlagStatus != receivedItem.FlagStatus || CompareBody(oldTask, receivedItem) == false)
                                    {
                                        continue;
                                    }
                                    else if (oldTask.ReminderSet == receivedItem.ReminderSet && oldTask.ReminderSet && oldTask.ReminderTime != receivedItem.ReminderTime)
                                    {
                                        IsIdenticalItemsRet = false;
                                        return IsIdenticalItemsRet;
                                    }

                                    // The non-short-circuit | runs both checks even when the first
                                    // has already failed.
                                    if (CheckAttachments(receivedItem, item) == false | CheckRecurrence(receivedItem, item) == false)
                                    {
                                        IsIdenticalItemsRet = false;
                                        return IsIdenticalItemsRet;
                                    }

                                    IsIdenticalItemsRet = true;
                                    return IsIdenticalItemsRet;
                                }

                            case "IPM.StickyNote":
                                {
                                    IsIdenticalItemsRet = true;
                                    return IsIdenticalItemsRet;
                                }

                            default:
                                {
                                    // A class starting with IPM.Document matches any same-class
                                    // candidate regardless of its content.
                                    if (receivedItem.MessageClass.StartsWith("IPM.Document"))
                                    {
                                        IsIdenticalItemsRet = true;
                                        return IsIdenticalItemsRet;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return IsIdenticalItemsRet;
        }

        private short LeaveItem(RDOMail receivedItem, ICollection<RDOMail> foundItemsList, bool bLeaveExisting = false, string sIdentificator = "")
        {
            // Acts on the first candidate only, since each loop returns on its first pass. Keeping
            // the existing item deletes the received item, ignoring a failed delete, and returns
            // UsrLeaveExistingItem. Keeping the received item deletes the first candidate and
            // returns UsrLeaveReceivedItem, and a failed delete there reaches the outer catch and
            // returns zero. Null or empty input returns InfNoduplicates.
            short LeaveItemRet = default;
            try
            {
                if (receivedItem is null || foundItemsList.Count == 0)
                {
                    LeaveItemRet = InfNoduplicates;
                    return LeaveItemRet;
                }

                if (bLeaveExisting)
                {
                    foreach (var item in foundItemsList)
                    {
                        try
                        {
                            receivedItem.Delete();
                        }
                        catch
                        {
                        }

                        LeaveItemRet = (short)EUsrSelection.UsrLeaveExistingItem;
                        return LeaveItemRet;
                    }
                }
                else
                {
                    foreach (var existingItem in foundItemsList)
                    {
                        existingItem.Delete();
                        LeaveItemRet = (short)EUsrSelection.UsrLeaveReceivedItem;
                        return LeaveItemRet;
                    }
                }

                LeaveItemRet = Conflict(receivedItem, foundItemsList, sIdentificator);
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return LeaveItemRet;
        }

        private short LeaveItemByDate(RDOMail receivedItem, ICollection<RDOMail> foundItemsList, bool bLeaveOlder = false, string sIdentificator = "")
        {
            // Compares the LastModificationTime of the received item with the first candidate and
            // deletes one of the two. When leaving the older item, a received item modified at
            // 10:05 against a candidate at 10:00 is deleted. When leaving the newer item, the
            // received item is deleted only when it is strictly older. In both modes a tie deletes
            // the candidate.
            short LeaveItemByDateRet = default;
            try
            {
                if (receivedItem is null | foundItemsList.Count == 0)
                {
                    LeaveItemByDateRet = InfNoduplicates;
                    return LeaveItemByDateRet;
                }

                foreach (var item in foundItemsList)
                {
                    try
                    {
                        if (bLeaveOlder)
                        {
                            if (receivedItem.LastModificationTime > item.LastModificationTime)
                            {
                                receivedItem.Delete();
                            }
                            else
                            {
                                item.Delete();
                            }

                            LeaveItemByDateRet = (short)EUsrSelection.UsrLeaveOlderItem;
                            return LeaveItemByDateRet;
                        }
                        else if (receivedItem.LastModificationTime < item.LastModificationTime)
                        {
                            receivedItem.Delete();
                        }
                        else
                        {
                            item.Delete();
                        }

                        LeaveItemByDateRet = (short)EUsrSelection.UsrLeaveNewerItem;
                        return LeaveItemByDateRet;
                    }
                    catch
                    {
                    }
                }

                // Reached when the attempt for every candidate threw. The received item then goes
                // to Conflict.
                LeaveItemByDateRet = Conflict(receivedItem, foundItemsList, sIdentificator);
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }

            return LeaveItemByDateRet;
        }

        private void LogMerge(IRDOMail oBaseItem, IRDOMail oItem, bool bLog, string sMessage)
        {
            // Writes nothing unless bLog is true and both items are non-null. Each call opens the
            // log file in PersonalDir in append mode and closes it when done.
            try
            {
                if (oBaseItem is null | oItem is null | bLog == false)
                    return;
                using (var writer = new StreamWriter(DuplicatesManager.PersonalDir + "Lib4Dups.log", true))
                {
                    // The header is written only when both IDs differ from the last logged pair.
                    // Consecutive messages about the same pair therefore share one header, such as
                    // the Conflict messages, which pass one item twice.
                    if (oBaseItem.EntryID != lastLoggedBaseID & oItem.EntryID != lastLoggedItemID)
                    {
                        writer.WriteLine("=======================================================");
                        writer.WriteLine(DateTime.Now.ToString());
                        writer.WriteLine("Base item = " + oBaseItem.Subject + " ID = " + oBaseItem.EntryID);
                        writer.WriteLine("Temp item = " + oItem.Subject + " ID = " + oItem.EntryID);
                        writer.WriteLine("-------------------------------------------------------");
                        lastLoggedBaseID = oBaseItem.EntryID;
                        lastLoggedItemID = oItem.EntryID;
                    }

                    if (!string.IsNullOrEmpty(sMessage))
                        writer.WriteLine(sMessage);
                }
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
            }
        }

        private bool MergeAttachments(RDOMail oReceivedItem, IRDOMail oBaseItem)
        {
            // Adds to the base each received attachment whose file name the base lacks, ignoring
            // case; names already present are skipped. A received item with no attachments returns
            // true without touching the base. Null input or any exception returns false, and Merge
            // then skips saving.
            bool MergeAttachmentsRet = default;
            bool isFound = default;
            try
            {
                isFound = false;
                if (oReceivedItem is null | oBaseItem is null)
                {
                    MergeAttachmentsRet = false;
                    return MergeAttachmentsRet;
                }

                if (oReceivedItem.Attachments.Count == 0) // There are no attachments to merge
                {
                    MergeAttachmentsRet = true;
                    return MergeAttachmentsRet;
                }

                foreach (RDOAttachment receiveAttach in oReceivedItem.Attachments)
                {
                    foreach (RDOAttachment oAttach in oBaseItem.Attachments)
                    {
                        if (string.Compare(receiveAttach.FileName, oAttach.FileName, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            isFound = false;
                        }
                        else
                        {
                            isFound = true;
                            break;
                        }
                    }

                    if (!isFound)
                    {
                        LogMerge(oBaseItem, oReceivedItem, DuplicatesManager.DebugMode, "Add attachment = " + receiveAttach.FileName);
                        oBaseItem.Attachments.Add(receiveAttach);
                        // After each addition, the attachment at index 1 gets a Position equal to
                        // the length of the base body text.
                        oBaseItem.Attachments.Item(1).Position = oBaseItem.Body.Length;
                    }
                }

                MergeAttachmentsRet = true;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
                MergeAttachmentsRet = false;
            }

            return MergeAttachmentsRet;
        }

        /// <summary>
        /// Appends each category of oReceivedItem to the base item using the system list separator. The
        /// presence test is a substring search, so "Work" is not added when the base already
        /// contains "Homework".
        /// </summary>
        private bool MergeCategories(IRDOMail oReceivedItem, IRDOMail oBaseItem)
        {
            // For example, with ";" as the separator, a base of "Red" and a received "Red;Blue"
            // leave the base at "Red;Blue", and "Merged Categories" is logged. An exception is
            // logged and returns false.
            bool MergeCategoriesRet = default;
            try
            {
                short catIterator = 0;
                bool categoriesAdded = false;
                var listSep = Helper.GetListSep();
                if (!string.IsNullOrEmpty(oReceivedItem.Categories))
                {
                    // Empty entries are dropped, so "Red;;Blue" yields two categories.
                    string[] categArray = oReceivedItem.Categories.Split(new[] { listSep }, StringSplitOptions.RemoveEmptyEntries);
                    if (categArray.Length > 0)
                    {
                        catIterator = 0;
                        while (catIterator < categArray.Length)
                        {
                            if (oBaseItem.Categories.Contains(categArray[catIterator]) == false)
                            {
                                oBaseItem.Categories = oBaseItem.Categories + listSep + categArray[catIterator];
                                categoriesAdded = true;
                            }

                            catIterator = (short)(catIterator + 1);
                        }
                    }
                    else if (oBaseItem.Categories.Contains(categArray[catIterator]) == false)
                    {
                        oBaseItem.Categories = oBaseItem.Categories + listSep + categArray[catIterator];
                        categoriesAdded = true;
                    }
                }

                if (categoriesAdded)
                    LogMerge(oBaseItem, oReceivedItem, DuplicatesManager.DebugMode, "Merged Categories");
                MergeCategoriesRet = true;
            }
            catch (Exception ex)
            {
                FTErrorLogger.Log(ex);
                MergeCategoriesRet = false;
            }


            return MergeCategoriesRet;
        }
    }
}
