using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JaldaRel.Utils;

namespace JaldaRel.OutlookFoldersBackup
{
    /// <summary>
    /// The commands of the backup tool: back up, restore, count and options. One Redemption
    /// session is held until Dispose.
    /// </summary>
    public class BackupRestore : IDisposable
    {
        public enum RunModes
        {
            rmUI,
            rmTrial,
            Restricted
        }

        /// <summary>
        /// Set by the constructor, before BackupRestoreSettings is first read: its static
        /// constructor applies the restricted edition's fixed values.
        /// </summary>
        public static RunModes Mode { get; private set; }

        public static string AppTitle { get; private set; }

        public static string PurchaseLink
        {
            get { return "http://www.product-site.example/purchase"; }
        }

        public static Action<string> Help { get; private set; }

        public Action<string> HelpAction
        {
            get { return Help; }
            set { Help = value; }
        }

        private RedemptionProvider _provider;

        public BackupRestore(RunModes Mode, Language.LangCodes LangCode)
        {
            BackupRestore.Mode = Mode;
            // The settings' static constructor points Logs at LogsDirectory before anything here logs.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(BackupRestoreSettings).TypeHandle);
            try
            {
                Language.SetLanguage(LangCode);
            }
            catch
            {
                // A language without its file leaves the table empty, and GetText loads English.
            }
            AppTitle = Language.GetText("BackupRestore", "AppTitle");
            _provider = new RedemptionProvider(null, null);
        }

        /// <summary>
        /// The restricted edition, run by another product's host.
        /// </summary>
        public BackupRestore(Language.LangCodes LangCode)
            : this(RunModes.Restricted, LangCode)
        {
        }

        /// <summary>
        /// Backs up the folder given by its IDs, or the folder the user picks when no EntryID is
        /// given. ShowProgress shows the tray icon when the settings allow it.
        /// </summary>
        public bool BackupFolder(string EntryID, string StoreID, bool ShowProgress)
        {
            try
            {
                Interop.Redemption.IRDOFolder folder = String.IsNullOrEmpty(EntryID)
                    ? _provider.SelectFolder(Language.GetText("BackupRestore", "selectfolder"))
                    : _provider.GetFolder(EntryID, StoreID);
                if (folder == null)
                {
                    if (!String.IsNullOrEmpty(EntryID))
                        Logs.Log("Folder not found: {0}", EntryID);
                    return false;
                }
                if (!_provider.IsCompatibleFolder(folder))
                {
                    MessageBox.Show(Language.GetText("BackupRestore", "notcompatible"), AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                return Backup(folder, ShowProgress, null);
            }
            catch (Exception ex)
            {
                Logs.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Shows the restore dialog with the folder's backups, or with all backups when no EntryID
        /// is given, and restores or copies the chosen one. True when that completed.
        /// </summary>
        public bool RestoreFolder(string EntryID, string StoreID)
        {
            TrayIconAndNotifications tray = null;
            try
            {
                Interop.Redemption.IRDOFolder folder = String.IsNullOrEmpty(EntryID) ? null : _provider.GetFolder(EntryID, StoreID);
                string folderID = folder != null ? folder.EntryID : EntryID;
                FolderBackupInfo info;
                using (var form = new MainForm())
                {
                    form.OnOpenPST += (PSTPath) => _provider.OpenPST(PSTPath);
                    // The list is filled from a worker thread once the dialog is on screen.
                    form.Shown += (s, e) => new Thread(() => LoadBackups(form, folderID)) { IsBackground = true }.Start();
                    info = form.ShowRestoreDialog();
                }
                if (info == null)
                    return false;
                if (folder == null)
                    folder = _provider.GetFolder(info.LocalFolderID);
                if (folder == null)
                {
                    MessageBox.Show(Language.GetText("BackupRestore", "foldernotfound"), AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // A copy goes into a new folder beside the original, which stays as it is.
                if (info.IsCopyAction)
                    folder = folder.Parent.Folders.Add(String.Format(Language.GetText("BackupRestore", "copyname"), info.FolderName, info.BackupCreationTime.ToLocalTime()), _provider.ItemTypeToFolderType(folder.DefaultItemType));
                else if (info.IsBackupBeforeRestoreAction && !Backup(folder, false, info))
                    return false;
                tray = ShowTray(true, "restore", folder.Name);
                if (!_provider.RestoreFolderFromPST(folder, info))
                    return false;
                if (BackupRestoreSettings.Settings.OpenFolderAfterRestore)
                    ShowInOutlook(folder);
                return true;
            }
            catch (Exception ex)
            {
                Logs.Log(ex);
                if (tray != null)
                    tray.Failed = true;
                return false;
            }
            finally
            {
                if (tray != null)
                    tray.Dispose();
            }
        }

        /// <summary>
        /// The journal's live entries for the folder.
        /// </summary>
        public int GetFolderBackupFilesCount(string EntryID, string StoreID)
        {
            return new BackupsStore(BackupRestoreSettings.Settings.BackupsDirectory).Backups.Values.Count(b => !b.Deleted && IsBackupOf(b, EntryID));
        }

        /// <summary>
        /// OK in the dialog writes the settings back to the config file.
        /// </summary>
        public void ShowOptionsDialog()
        {
            using (var form = new MainForm())
            {
                form.ShowOptionsDialog();
            }
        }

        public void Dispose()
        {
            if (_provider != null)
            {
                _provider.Dispose();
                _provider = null;
            }
        }

        /// <summary>
        /// EntryIDs are hex, and the program's command line arrives upper-cased.
        /// </summary>
        private static bool IsBackupOf(FolderBackupInfo Backup, string EntryID)
        {
            return String.Equals(Backup.LocalFolderID, EntryID, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes the folder Outlook's current one, late-bound as MainForm's Open PST reaches Outlook.
        /// A failure is only logged.
        /// </summary>
        private static void ShowInOutlook(Interop.Redemption.IRDOFolder Folder)
        {
            try
            {
                dynamic app = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                app.ActiveExplorer().CurrentFolder = app.Session.GetFolderFromID(Folder.EntryID, Folder.StoreID);
            }
            catch (Exception ex)
            {
                Logs.Log(ex);
            }
        }

        private void LoadBackups(MainForm Form, string EntryID)
        {
            try
            {
                Form.StartLoadingList();
                var backups = new BackupsStore(BackupRestoreSettings.Settings.BackupsDirectory).Backups.Values
                    .Where(b => !b.Deleted && (String.IsNullOrEmpty(EntryID) || IsBackupOf(b, EntryID)))
                    .OrderByDescending(b => b.BackupCreationTime);
                foreach (var backup in backups)
                    Form.AppendFoldersList(backup);
                Form.DoneLoadingList();
                if (Form.FolderListCount == 0)
                    Form.AppendFoldersList(null);
            }
            catch (Exception ex)
            {
                Logs.Log(ex);
            }
        }

        /// <summary>
        /// Saves the folder to a new PST file in the backups directory and records it in the
        /// journal. False when the user keeps the backups that the limits leave no room for.
        /// </summary>
        private bool Backup(Interop.Redemption.IRDOFolder Folder, bool ShowProgress, FolderBackupInfo Keep)
        {
            string directory = BackupRestoreSettings.Settings.BackupsDirectory;
            var store = new BackupsStore(directory);
            if (!MakeRoom(store, Folder.EntryID, Keep))
                return false;
            var info = new FolderBackupInfo { BackupFileName = String.Format("{0}.pst", Guid.NewGuid().ToString("N")) };
            info.PSTFileInfo = new FileInfo(Path.Combine(directory, info.BackupFileName));
            TrayIconAndNotifications tray = ShowTray(ShowProgress, "backup", Folder.Name);
            try
            {
                _provider.SaveFolderToPST(Folder, info);
                if (BackupRestoreSettings.Settings.StoreAsHiddenFiles)
                    File.SetAttributes(info.PSTFileInfo.FullName, File.GetAttributes(info.PSTFileInfo.FullName) | FileAttributes.Hidden);
                store.Save(info);
                return true;
            }
            catch
            {
                if (tray != null)
                    tray.Failed = true;
                info.PSTFileInfo.Delete();
                throw;
            }
            finally
            {
                if (tray != null)
                    tray.Dispose();
            }
        }

        /// <summary>
        /// Removes the oldest backups until one more fits the limits: backups per folder, in all,
        /// and their total size in GB. Keep, the backup about to be restored, is never removed.
        /// The restricted edition asks first.
        /// </summary>
        private bool MakeRoom(BackupsStore Store, string EntryID, FolderBackupInfo Keep)
        {
            var settings = BackupRestoreSettings.Settings;
            var live = Store.Backups.Values.Where(b => !b.Deleted).ToList();
            int own = live.Count(b => IsBackupOf(b, EntryID));
            int all = live.Count;
            long size = live.Sum(b => b.PSTFileInfo.Length);
            var remove = new List<FolderBackupInfo>();
            foreach (var backup in live.Where(b => Keep == null || b.BackupFileName != Keep.BackupFileName).OrderBy(b => b.BackupCreationTime))
            {
                bool mine = IsBackupOf(backup, EntryID);
                if (!(mine && own >= settings.OneFolderBackupFilesCount) && all < settings.TotalBackupFilesCount && size <= ((long)settings.TotalBackupFilesSize << 30))
                    continue;
                remove.Add(backup);
                all--;
                size -= backup.PSTFileInfo.Length;
                if (mine)
                    own--;
            }
            if (remove.Count > 0 && Mode == RunModes.Restricted
                && RestrictionMessageBox.ShowDialog(AppTitle,
                    String.Format(Language.GetText("BackupRestore", "limittext"), settings.OneFolderBackupFilesCount, settings.TotalBackupFilesCount, settings.TotalBackupFilesSize),
                    Language.GetText("BackupRestore", "RemoveButton"), Language.GetText("BackupRestore", "CloseButton"), Language.GetText("BackupRestore", "PurchaseButton"))
                    != RestrictionMessageBox.RestricDialogResult.OK)
                return false;
            foreach (var backup in remove)
            {
                backup.Deleted = true;
                Store.Save(backup);
                try
                {
                    _provider.ClosePST(backup.PSTFileInfo);
                    backup.PSTFileInfo.Delete();
                    Store.Backups.Remove(backup.BackupFileName);
                }
                catch (Exception ex)
                {
                    // The entry stays marked Deleted, and the next load of the journal removes it.
                    Logs.Log(ex);
                }
            }
            return true;
        }

        private TrayIconAndNotifications ShowTray(bool ShowProgress, string Job, string FolderName)
        {
            if (!ShowProgress || !BackupRestoreSettings.Settings.ShowTrayIconAndNotifications)
                return null;
            var tray = new TrayIconAndNotifications
            {
                AppTitle = AppTitle,
                Strings = new[] { "BackupRestore", Job + "start", Job + "end", Job + "error" },
                MessageParam = FolderName,
                TodaysAdv = new KeyValuePair<string, string>(Language.GetText("BackupRestore", "trialadv"), PurchaseLink),
                // The program ends right after its command, so it waits for the last balloon.
                WaitEnd = Mode != RunModes.Restricted
            };
            tray.Show(BackupRestoreSettings.Settings.NotificationTimout, Mode != RunModes.rmTrial);
            return tray;
        }
    }
}
