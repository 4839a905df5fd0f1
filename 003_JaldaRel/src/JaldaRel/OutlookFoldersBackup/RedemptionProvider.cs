/*
 * Wraps one Redemption session to back up an Outlook folder into a PST file and restore it from
 * there. The constructor logs on, every other method works through that session, and Dispose logs
 * off and frees it. SaveFolderToPST copies each item into a PST, recording a local-to-PST EntryID
 * mapping, and stores the serialized FolderBackupInfo in an OFBInfo folder. GetFolderBackupInfo
 * reads that record back. RestoreFolderFromPST uses it to move newer or unknown local items to
 * Deleted Items and to copy missing ones back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using JaldaRel.Utils;

namespace JaldaRel.OutlookFoldersBackup {
    internal sealed class RedemptionProvider : IDisposable {
        /// <summary>
        /// Set by the constructor and cleared by Dispose. Every method other than ToString uses it
        /// without a null check, so calling them after Dispose throws a NullReferenceException.
        /// </summary>
        private Interop.Redemption.IRDOSession _rdoSession = null;

        /// <summary>
        /// Creates the session and logs on at once, so a failed logon surfaces as an exception from
        /// the constructor and no provider instance is returned.
        /// </summary>
        public RedemptionProvider(string ProfileName, string PSTPassword) {
            this._rdoSession = new Interop.Redemption.RDOSession();
            this._rdoSession.Logon(ProfileName, PSTPassword, false, false);
        }

        public string GetCurrentEmailAddress() {
            return this._rdoSession.CurrentUser.SMTPAddress;
        }

        /// <summary>
        /// Reports the session's Version, falling back to the type name once Dispose has cleared
        /// the session.
        /// </summary>
        public override string ToString() {
            if (this._rdoSession == null) {
                return base.ToString();
            } else {
                return this._rdoSession.Version;
            }
        }

        /// <summary>
        /// Returns true only for IMAP and Exchange stores. Every other account type, and a store
        /// with no account such as an added archive file, counts as unrestricted.
        /// </summary>
        public bool IsRestrictedAccount(Interop.Redemption.IRDOFolder Folder) {
            // The null-conditional access turns a missing StoreAccount into null, which matches no
            // case and falls to default.
            switch (Folder.Store.StoreAccount?.AccountType) {
                case Interop.Redemption.rdoAccountType.atIMAP:
                case Interop.Redemption.rdoAccountType.atExchange:
                    return true;
                default:
                    return false;
            }
        }

        public Interop.Redemption.IRDOFolder SelectFolder(string DialogCaption) {
            // A null from the picker passes through the cast unchanged and is returned as null.
            Interop.Redemption.IRDOFolder folder = (Interop.Redemption.IRDOFolder)this._rdoSession.PickFolder(null, DialogCaption, null, Interop.Redemption.rdoPickFolderFlags.pffNoSizing);
            return folder;
        }

        public Interop.Redemption.IRDOFolder GetFolder(string EntryID) {
            return this.GetFolder(EntryID, null);
        }

        /// <summary>
        /// An empty StoreID falls back to the default store's EntryID. Any exception from the
        /// lookup is swallowed, so an unknown EntryID yields null instead of throwing. Only a null
        /// or empty EntryID throws, and an empty string also gets ArgumentNullException.
        /// </summary>
        public Interop.Redemption.IRDOFolder GetFolder(string EntryID, string StoreID) {
            if (string.IsNullOrEmpty(EntryID)) {
                throw new ArgumentNullException("EntryID");
            }
            if (string.IsNullOrEmpty(StoreID)) {
                StoreID = this._rdoSession.Stores.DefaultStore.EntryID;
            }
            try {
                Interop.Redemption.IRDOFolder folder = (Interop.Redemption.IRDOFolder)this._rdoSession.GetFolderFromID(EntryID, StoreID);
                if (folder != null) {
                    return folder;
                }
            } catch {
                // not exit
            }
            return null;
        }

        /// <summary>
        /// Without a store, FolderPath is resolved across the whole session. With a store, the
        /// returned value comes from CreateFolder after the try, which finds or creates each level
        /// of the session folder at FolderPath under the store's IPM root. Exceptions inside the
        /// try are discarded.
        /// </summary>
        public Interop.Redemption.IRDOFolder GetFolder(Interop.Redemption.IRDOStore RemotePSTStore, string FolderPath) {
            Interop.Redemption.IRDOFolder folder = null;
            try {
                if (RemotePSTStore == null) {
                    folder = (Interop.Redemption.IRDOFolder)this._rdoSession.GetFolderFromPath(FolderPath);
                } else {
                    Interop.Redemption.IRDOFolder root = (Interop.Redemption.IRDOFolder)RemotePSTStore.RootFolder;
                    // Example: \Mailbox\Inbox\Projects splits into Mailbox, Inbox and Projects.
                    // The loop starts at index 1, so Inbox is the first name looked up under the
                    // root.
                    string[] path = FolderPath.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 1; i < path.Length; i++) {
                        // SingleOrDefault gives null when no subfolder has the name, which ends
                        // the walk. It throws when two subfolders share the name, and the catch
                        // below absorbs that.
                        root = root.Folders.Cast<Interop.Redemption.RDOFolder>().Where(f => f.Name == path[i]).SingleOrDefault();
                        if (root == null) {
                            break;
                        }
                    }
                }
            } catch { }
            if (folder == null && RemotePSTStore != null) {
                // The session folder at FolderPath is cast to IRDOFolder2 so that CreateFolder can
                // read its FolderPath and Store.
                folder = this.CreateFolder(RemotePSTStore, (Interop.Redemption.IRDOFolder2)this._rdoSession.GetFolderFromPath(FolderPath));
            }
            return folder;
        }

        /// <summary>
        /// Mirrors LocalFolder's path under the IPM root of RemotePSTStore, one level at a time. At
        /// each level the local child with the same name supplies DefaultItemType, and the remote
        /// child is reused if it exists or added with the matching folder type otherwise. The last
        /// folder reached is returned; a single-segment path never runs the loop and returns null.
        /// </summary>
        public Interop.Redemption.IRDOFolder CreateFolder(Interop.Redemption.IRDOStore RemotePSTStore, Interop.Redemption.IRDOFolder2 LocalFolder) {
            Interop.Redemption.IRDOFolder remoteFolder = null;
            string[] path = LocalFolder.FolderPath.Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
            Interop.Redemption.IRDOFolder localRoot = LocalFolder.Store.IPMRootFolder;
            Interop.Redemption.IRDOFolder root = (Interop.Redemption.IRDOFolder)RemotePSTStore.IPMRootFolder;
            for (int i = 1; i < path.Length; i++) {
                localRoot = localRoot.Folders.Cast<Interop.Redemption.RDOFolder>().Where(f => f.Name == path[i]).SingleOrDefault();
                remoteFolder = root.Folders.Cast<Interop.Redemption.RDOFolder>().Where(f => f.Name == path[i]).SingleOrDefault();
                if (remoteFolder == null) {
                    // Example: a local folder with DefaultItemType 2 maps through
                    // ItemTypeToFolderType to olFolderContacts, so its PST counterpart is created
                    // as a contacts folder.
                    remoteFolder = root.Folders.Add(path[i], ItemTypeToFolderType(localRoot.DefaultItemType));
                }
                root = remoteFolder;
            }
            return remoteFolder;
        }

        /// <summary>
        /// Maps DefaultItemType values 0 to 5 to the rdoDefaultFolders value used as the folder
        /// type when adding a folder. Any other value, such as 6, becomes 0.
        /// </summary>
        internal int ItemTypeToFolderType(int ItemType) {
            switch (ItemType) {
                case 0:
                    return (int)Interop.Redemption.rdoDefaultFolders.olFolderInbox;
                case 1:
                    return (int)Interop.Redemption.rdoDefaultFolders.olFolderCalendar;
                case 2:
                    return (int)Interop.Redemption.rdoDefaultFolders.olFolderContacts;
                case 3:
                    return (int)Interop.Redemption.rdoDefaultFolders.olFolderTasks;
                case 4:
                    return (int)Interop.Redemption.rdoDefaultFolders.olFolderJournal;
                case 5:
                    return (int)Interop.Redemption.rdoDefaultFolders.olFolderNotes;
                default:
                    return 0;
            }
        }

        public Interop.Redemption.IRDOMail GetItem(string EntryID) {
            return this.GetItem(EntryID, null);
        }

        /// <summary>
        /// Follows the same rules as GetFolder(EntryID, StoreID): an empty StoreID means the
        /// default store, lookup failures give null, and a null or empty EntryID throws.
        /// </summary>
        public Interop.Redemption.IRDOMail GetItem(string EntryID, string StoreID) {
            if (string.IsNullOrEmpty(EntryID)) {
                throw new ArgumentNullException("EntryID");
            }
            if (string.IsNullOrEmpty(StoreID)) {
                StoreID = this._rdoSession.Stores.DefaultStore.EntryID;
            }
            try {
                Interop.Redemption.IRDOMail item = (Interop.Redemption.IRDOMail)this._rdoSession.GetMessageFromID(EntryID, StoreID);
                if (item != null) {
                    return item;
                }
            } catch {
                // not exit
            }
            return null;
        }

        /// <summary>
        /// A folder is incompatible if it is the IPM root of any store in the session, or if it is
        /// a search folder. Errors are logged and keep the result reached so far, which is true
        /// unless a root match was already found.
        /// </summary>
        public bool IsCompatibleFolder(Interop.Redemption.IRDOFolder LocalFolder) {
            bool res = true;
            try {
                string entryID = LocalFolder.EntryID;
                foreach (Interop.Redemption.IRDOStore store in this._rdoSession.Stores) {
                    if (store.IPMRootFolder.EntryID == entryID) {
                        res = false;
                        break;
                    }
                }
                if (LocalFolder is Interop.Redemption.RDOSearchFolder) {
                    res = false;
                }
            } catch (Exception ex) {
                Logs.Log(ex);
            }
            return res;
        }

        /// <summary>
        /// Attaches the PST file shown under the localized backupof text, formatted with the folder
        /// name. The finally block removes it whether or not the copy succeeds. BackupInfo is
        /// filled in as the steps run, so after an exception it can hold a partial mapping.
        /// </summary>
        public void SaveFolderToPST(Interop.Redemption.IRDOFolder LocalFolder, FolderBackupInfo BackupInfo) {
            Interop.Redemption.RDOPstStore PST = this._rdoSession.Stores.AddPSTStore(BackupInfo.PSTFileInfo.FullName, Interop.Redemption.rdoStoreType.olStoreUnicode, string.Format(Language.GetText("RedemptionProvider", "backupof"), LocalFolder.Name));
            try {
                // Passing the PST store makes GetFolder rebuild the local folder's path inside the
                // PST through CreateFolder.
                Interop.Redemption.IRDOFolder folder = this.GetFolder(PST, ((Interop.Redemption.RDOFolder2)LocalFolder).FolderPath);
                BackupInfo.FolderName = LocalFolder.Name;
                BackupInfo.FolderPathInPST = ((Interop.Redemption.RDOFolder2)folder).FolderPath;
                BackupInfo.LocalFolderID = LocalFolder.EntryID;
                BackupInfo.RemoteFolderID = folder.EntryID;
                Interop.Redemption.RDOItems items = LocalFolder.Items;
                // save all items
                for (int i = 1; i <= items.Count; i++) {
                    Interop.Redemption.RDOMail localMail = items[i];
                    localMail.CopyTo(folder);
                    // The copy's EntryID is taken from the target folder's last item right after
                    // CopyTo. This pairs each local EntryID with the item most recently added to
                    // the PST folder.
                    Interop.Redemption.RDOMail remoteMail = folder.Items.GetLast();
                    BackupInfo.ItemsMapping.Add(new FolderBackupInfo.KeyVal() { LocalID = localMail.EntryID, RemoteID = remoteMail.EntryID });
                    // The short sleep and DoEvents let the window process queued messages between
                    // items during a long copy.
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                }
                // A count mismatch aborts before the settings item is written. The PST is then
                // left without OFBInfo, so GetFolderBackupInfo later rejects it.
                if (folder.Items.Count != items.Count) {
                    throw new Exception("Failed to copy items");
                }
                BackupInfo.BackupCreationTime = DateTime.UtcNow;
                BackupInfo.ItemsCount = folder.Items.Count;
                // save settings item
                Interop.Redemption.RDOFolder fINFO = PST.RootFolder.Folders.Add("OFBInfo", System.Reflection.Missing.Value);
                Interop.Redemption.RDOMail iINFO = fINFO.Items.Add();
                iINFO.Subject = "OFBInfoItem";
                iINFO.Body = BackupInfo.Serialize();
                iINFO.Save();
                if (fINFO.Items.Count != 1) {
                    throw new Exception("Failed to save serialization info");
                }
                // check
                iINFO = fINFO.Items.Item(1);
                FolderBackupInfo test = FolderBackupInfo.Deserialize(iINFO.Body);
                if (test == null) {
                    throw new Exception("Failed to check serialization info");
                }
                // These COM references are released only on success; after an exception they are
                // left to the runtime.
                ReleaseObject(iINFO);
                ReleaseObject(items);
                ReleaseObject(fINFO);
                ReleaseObject(folder);
            } finally {
                PST.Remove();
            }
            ReleaseObject(PST);
        }

        /// <summary>
        /// Returns true when every step completes. Failures surface as exceptions after the finally
        /// block has removed the PST.
        /// </summary>
        public bool RestoreFolderFromPST(Interop.Redemption.IRDOFolder LocalFolder, FolderBackupInfo BackupInfo) {
            bool res = false;
            if (!File.Exists(BackupInfo.PSTFileInfo.FullName)) {
                throw new FileNotFoundException("PST file not found", BackupInfo.PSTFileInfo.FullName);
            }
            Interop.Redemption.RDOPstStore PST = this._rdoSession.Stores.AddPSTStore(BackupInfo.PSTFileInfo.FullName, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            try {
                Interop.Redemption.RDOFolder remoteFolder = null;
                try {
                    // The stored RemoteFolderID is tried first. If that lookup fails, the folder
                    // is found by FolderPathInPST through GetFolder, which can also create it.
                    remoteFolder = PST.GetFolderFromID(BackupInfo.RemoteFolderID);
                } catch {
                    remoteFolder = (Interop.Redemption.RDOFolder)this.GetFolder(PST, BackupInfo.FolderPathInPST);
                }
                Interop.Redemption.RDOFolder deleted = this._rdoSession.GetDefaultFolder(Interop.Redemption.rdoDefaultFolders.olFolderDeletedItems);
                Interop.Redemption.RDOItems items = LocalFolder.Items;
                Interop.Redemption.MAPITable table = items.MAPITable;
                Interop.Redemption.ITableFilter filter = (Interop.Redemption.ITableFilter)table.Filter;
                filter.Clear();
                // The filter is an AND holding a single property test, and Restrict applies it
                // before the items are counted and moved below.
                Interop.Redemption.IRestrictionAnd and = (Interop.Redemption.IRestrictionAnd)filter.SetKind(Interop.Redemption.RestrictionKind.RES_AND);
                Interop.Redemption.IRestrictionProperty prop = (Interop.Redemption.IRestrictionProperty)and.Add(Interop.Redemption.RestrictionKind.RES_PROPERTY);
                // The test keeps items whose value under the given tag is greater than or equal to
                // BackupCreationTime.
                prop.relop = Interop.Redemption.PropsRelop.RELOP_GE;
                prop.ulPropTag = 0x30080040;
                prop.lpProp = BackupInfo.BackupCreationTime;
                filter.Restrict();
                // Items passing the filter are moved to Deleted Items in a single MoveMultiple
                // call, by their EntryIDs.
                if (items.Count > 0) {
                    object entryIds = items.Cast<Interop.Redemption.RDOMail>().Select(item => item.EntryID).ToArray();
                    // move items to deleted
                    items.MoveMultiple(entryIds, deleted);
                }
                // copy missing items to original folder
                string[] actualItems = LocalFolder.Items.Cast<Interop.Redemption.RDOMail>().Select(i => i.EntryID).ToArray();
                // saved lists every local EntryID recorded at backup time. actualItems was read
                // after the earlier move, so it holds only what is still in the folder.
                string[] saved = BackupInfo.ItemsMapping.Select(map => map.LocalID).ToArray();
                // Example: the backup mapped A and B, and the folder now holds B and C. C is not
                // in the backup and is moved to Deleted Items, while A is missing and its RemoteID
                // is copied back from the PST folder.
                string[] toDeleted = actualItems.Except(saved).ToArray();
                if (toDeleted != null && toDeleted.Length > 0) {
                    LocalFolder.Items.MoveMultiple(toDeleted, deleted);
                }
                // Single throws unless each missing LocalID appears exactly once in ItemsMapping.
                string[] toRestore = saved.Except(actualItems).Select(loaclID => BackupInfo.ItemsMapping.Where(map => map.LocalID == loaclID).Single().RemoteID).ToArray();
                if (toRestore != null && toRestore.Length > 0) {
                    // BackupInfo is not changed here, so its mapping still names the EntryIDs
                    // recorded at backup time.
                    remoteFolder.Items.CopyMultiple(toRestore, (Interop.Redemption.RDOFolder)LocalFolder);
                }
                ReleaseObject(remoteFolder);
                res = true;
            } finally {
                PST.Remove();
            }
            ReleaseObject(PST);
            return res;
        }

        /// <summary>
        /// Attaches a PST as a Unicode store and leaves it attached. The returned EntryID is what
        /// ClosePST(string) needs to remove it later.
        /// </summary>
        public string OpenPST(string PSTPath) {
            Interop.Redemption.RDOPstStore pst = this._rdoSession.Stores.AddPSTStore(PSTPath, Interop.Redemption.rdoStoreType.olStoreUnicode, System.Type.Missing);
            return pst.EntryID;
        }

        /// <summary>
        /// Removes the store whose EntryID OpenPST returned.
        /// </summary>
        public void ClosePST(string EntryID) {
            this._rdoSession.Stores.GetStoreFromID(EntryID, System.Reflection.Missing.Value).Remove();
        }

        /// <summary>
        /// Paths are compared case-insensitively. Only the first matching store is removed, and
        /// stores that are not PST files, such as a mailbox, are passed over.
        /// </summary>
        public void ClosePST(FileInfo PSTFileInfo) {
            foreach (Interop.Redemption.RDOPstStore pstStore in this._rdoSession.Stores.OfType<Interop.Redemption.RDOPstStore>()) {
                if (string.Compare(pstStore.PstPath, PSTFileInfo.FullName, true, CultureInfo.InvariantCulture) == 0) {
                    pstStore.Remove();
                    break;
                }
            }
        }

        /// <summary>
        /// Attaches the PST only to read the OFBInfo record written by SaveFolderToPST, then
        /// removes and releases it in the finally block. Every failure is rethrown as one exception
        /// with the original as its inner exception. This includes a missing folder or item, and a
        /// body that deserializes to null, which makes the PSTFileInfo assignment throw.
        /// </summary>
        public FolderBackupInfo GetFolderBackupInfo(FileInfo PSTFile) {
            FolderBackupInfo info = null;
            try {
                Interop.Redemption.RDOPstStore pst = this._rdoSession.Stores.AddPSTStore(PSTFile.FullName, System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                try {
                    Interop.Redemption.RDOFolder fINFO = pst.RootFolder.Folders["OFBInfo"];
                    Interop.Redemption.RDOMail iINFO = fINFO.Items["OFBInfoItem"];
                    info = FolderBackupInfo.Deserialize(iINFO.Body);
                    // PSTFileInfo is set from the argument, so the returned info points at the
                    // file that was just read.
                    info.PSTFileInfo = PSTFile;
                    ReleaseObject(iINFO);
                    ReleaseObject(fINFO);
                } finally {
                    pst.Remove();
                    this.ReleaseObject(pst);
                }
            } catch (Exception ex) {
                throw new Exception("Not compatible PST file, cannot get backuped folder info", ex);
            }
            return info;
        }

        /// <summary>
        /// Logs off and releases the session. The field is nulled even if Logoff throws, and every
        /// exception is swallowed. A second call finds null and does nothing.
        /// </summary>
        public void Dispose() {
            try {
                if (this._rdoSession != null) {
                    try {
                        this._rdoSession.Logoff();
                        ReleaseObject(this._rdoSession);
                    } finally {
                        this._rdoSession = null;
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Calls ReleaseComObject until the wrapper's count reaches zero, freeing the COM object
        /// even if the wrapper was handed out several times. Afterwards, no other reference to that
        /// wrapper can be used. Exceptions are ignored, such as the one for an object that is not a
        /// COM wrapper.
        /// </summary>
        private void ReleaseObject(object o) {
            try {
                while (Marshal.ReleaseComObject(o) != 0) ;
            } catch {
                // not care
            }
        }
    }
}
