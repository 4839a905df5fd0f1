/*
 * Checks, through BackupManager's shared instance, when BackupFolder turns a folder's change
 * counts into a new .pst backup, and how that count survives a held lock, an unreadable record and
 * a refused backup. The constructor writes a mailbox XML file with a store, an IPM root ID and two
 * folders, and publishes it through OUTLOOK_MAILBOX. It then empties the backups directory and
 * takes the instance; Dispose clears the variable and deletes the file. Most tests compare Count,
 * which reads GetFolderBackupFilesCount for this test's store, after each BackupFolder call, and
 * two of them answer dialogs with BackupRestoreTests.Drive.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BrivoRio.SyncManager.Storage.SQLite;
using JaldaRel.OutlookFoldersBackup;
using JaldaRel.Sync2.Backup;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 004's jobs through BackupManager.Instance (tests/App.config: MaxChangedItems 3) on a mailbox file written
    /// here (OUTLOOK_MAILBOX). Records and backups are kept by EntryID, so each test has folders of its own.
    /// </summary>
    [Collection("OUTLOOK_MAILBOX")]
    public class BackupManagerTests : IDisposable
    {
        /// <summary>
        /// 1033 is the Windows locale ID for English (United States), and every call passes it as
        /// the language.
        /// </summary>
        const int English = 1033;
        /// <summary>
        /// Fresh IDs for each instance, made by Hex. The root ID is written only as the store's
        /// ipmRootId, not as a folder element, and AFailedBackupKeepsTheCount relies on that.
        /// </summary>
        readonly string store = Hex(), root = Hex(), a = Hex(), b = Hex();
        readonly string mailbox = Path.Combine(Path.GetTempPath(), "bm-" + Guid.NewGuid().ToString("N") + ".xml");
        readonly string backups;
        readonly BackupManager manager;

        public BackupManagerTests()
        {
            // 004 expands %APPDATA% in its WorkingPath; Mono doesn't set that variable.
            if (Environment.GetEnvironmentVariable("APPDATA") == null)
                Environment.SetEnvironmentVariable("APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            // The store carries its EntryID, its IPM root ID and a POP3 account. Folder a is the
            // Inbox, with one item, and folder b is an empty Projects folder.
            new XElement("store", new XAttribute("name", "Mailbox"), new XAttribute("entryId", store), new XAttribute("ipmRootId", root), new XAttribute("account", "POP3"),
                new XElement("folder", new XAttribute("name", "Inbox"), new XAttribute("entryId", a), new XAttribute("default", "Inbox"),
                    new XElement("item", new XElement("Subject", "first"))),
                new XElement("folder", new XAttribute("name", "Projects"), new XAttribute("entryId", b))).Save(mailbox);
            // The variable is process-wide, which is why this class shares the OUTLOOK_MAILBOX
            // collection with BackupRestoreTests and the two never run in parallel.
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", mailbox);
            // Each test starts below 003's limits.
            backups = BackupRestoreSettings.Settings.BackupsDirectory;
            // Only files directly in the directory are deleted; subdirectories are left as they
            // are.
            foreach (var file in Directory.GetFiles(backups))
                File.Delete(file);
            manager = BackupManager.Instance;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", null);
            File.Delete(mailbox);
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, which are then upper-cased.
        /// </summary>
        static string Hex()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        int Count(string folder)
        {
            return manager.GetFolderBackupFilesCount(folder, store, English);
        }

        [Fact]
        public void FirstCallBacksUpThenChangesAddUpToTheThreshold()
        {
            // With MaxChangedItems 3 the expected trace is as follows. The first call backs up (1
            // file). The next two add 1 each, a total of 2, which is below 3, so no file is made.
            // The fourth brings the total to 3 and backs up (2 files). The last call's 2 changes
            // after the reset stay below 3.
            manager.BackupFolder(a, store, 1, English);
            Assert.Equal(1, Count(a));
            manager.BackupFolder(a, store, 1, English);
            manager.BackupFolder(a, store, 1, English);
            Assert.Equal(1, Count(a));
            manager.BackupFolder(a, store, 1, English);
            Assert.Equal(2, Count(a));
            // The count started over after that backup.
            manager.BackupFolder(a, store, 2, English);
            Assert.Equal(2, Count(a));
        }

        [Fact]
        public void ABackupDueWhileTheMutexIsHeldPastTheTimeoutIsPutOff()
        {
            // A mutex belongs to the thread that waited on it, and only that thread may release
            // it, so the holder thread both takes and releases it. The held event makes sure the
            // lock is taken before BackupFolder runs, and done lets it go afterwards.
            using (var held = new ManualResetEvent(false))
            using (var done = new ManualResetEvent(false))
            {
                // Another holder keeps the lock longer than TimeoutAfter (tests/App.config).
                var holder = new Thread(() =>
                {
                    using (var other = new Mutex(false, "sync2_backup_restore"))
                    {
                        other.WaitOne();
                        held.Set();
                        done.WaitOne();
                        other.ReleaseMutex();
                    }
                });
                holder.Start();
                held.WaitOne();
                try
                {
                    manager.BackupFolder(a, store, 1, English);
                }
                finally
                {
                    // Set in finally, so the holder releases the mutex and the thread ends even if
                    // BackupFolder throws.
                    done.Set();
                    holder.Join();
                }
            }
            // No backup was written while the lock was held past the timeout.
            Assert.Equal(0, Count(a));
            // The total was kept, so the next call backs up.
            manager.BackupFolder(a, store, 1, English);
            Assert.Equal(1, Count(a));
        }

        [Fact]
        public void AnUnreadableRecordCountsAsZero()
        {
            // Reads WorkingPath from the BackupManager element of the test config and expands its
            // environment variables, so the SQLite storage opened below is the one 004 reads.
            string workingPath = Environment.ExpandEnvironmentVariables((string)XElement.Load(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath)
                .Element("BackupManager").Attribute("WorkingPath"));
            // Stores text that isn't valid JSON as folder a's record, under the key "a|store",
            // with "backup_info" and "misc" as OpenKeyValueStorage's names.
            new SQLiteStorageFactory(workingPath).OpenKeyValueStorage(null, "backup_info", "misc").AddOrUpdate(a + "|" + store, "{not json");
            // Without a record this first call would back up.
            manager.BackupFolder(a, store, 2, English);
            Assert.Equal(0, Count(a));
            // Trace: the unreadable record counts as 0, so the 2 changes make a total of 2, below
            // 3, and no file is made. This one more change makes 3, and the backup is made.
            manager.BackupFolder(a, store, 1, English);
            Assert.Equal(1, Count(a));
        }

        [Fact]
        public void AFailedBackupKeepsTheCount()
        {
            // BackupRestore refuses the store's IPM root with a message box, which is closed here.
            var refusals = new List<string>();
            // Each window is recorded by its caption and closed, and returning true marks it as
            // answered, so every message box is handled once.
            using (BackupRestoreTests.Drive(f => { refusals.Add(f.Text); f.Close(); return true; }))
            {
                manager.BackupFolder(root, store, 1, English);
                // Had the count been reset, one change would not reach the threshold and nothing would be tried.
                manager.BackupFolder(root, store, 1, English);
            }
            Assert.Equal(new[] { BackupRestore.AppTitle, BackupRestore.AppTitle }, refusals);
            // Neither refused attempt left a .pst behind.
            Assert.Empty(Directory.GetFiles(backups, "*.pst"));
        }

        [Fact]
        public void RestoreFolderListsThatFoldersBackups()
        {
            manager.BackupFolder(a, store, 1, English);
            manager.BackupFolder(b, store, 1, English);
            // b backs up on its first call, and then its 3 changes reach the threshold, so b ends
            // with two backups and a with one.
            manager.BackupFolder(b, store, 3, English);
            List<string> listed = null;
            // Waits until every row carries its FolderBackupInfo tag, since tagless rows are
            // loading placeholders. It then records the rows' folder IDs and closes the dialog.
            using (BackupRestoreTests.Drive(f =>
            {
                var rows = f.Controls.Find("RestoreListView", true).Cast<ListView>().SelectMany(l => l.Items.Cast<ListViewItem>()).ToList();
                if (rows.Count == 0 || rows.Any(r => r.Tag == null))
                    return false;
                listed = rows.Select(r => ((FolderBackupInfo)r.Tag).LocalFolderID).ToList();
                return BackupRestoreTests.Click(f, "CloseRestoreButton");
            }))
                Assert.False(manager.RestoreFolder(b, store, English));
            // Only b's two backups are listed; a's backup is not.
            Assert.Equal(new[] { b, b }, listed);
        }

        [Fact]
        public void BackupFilesCountIsThatFoldersPstFiles()
        {
            manager.BackupFolder(a, store, 1, English);
            manager.BackupFolder(b, store, 1, English);
            manager.BackupFolder(b, store, 3, English);
            // Counts are kept per folder: a has one .pst and b two, while the directory holds
            // three in all.
            Assert.Equal(1, Count(a));
            Assert.Equal(2, Count(b));
            Assert.Equal(3, Directory.GetFiles(backups, "*.pst").Length);
        }
    }
}
