/*
 * Checks BackupRestore's backup, restore, copy and options paths and MainForm's restore list
 * against a mailbox XML file that each instance writes and names through OUTLOOK_MAILBOX. Each
 * test then looks at the .pst files in the backups directory, the mailbox XML or the log. Dialogs
 * opened during a call are handed by Drive's timer to a callback built from Choose, Click,
 * SetAndClick and Dismiss, and Dismiss records captions that no test asked for. Tests that change
 * BackupRestoreSettings put the old value back in finally, because every test shares those
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using JaldaRel.OutlookFoldersBackup;
using JaldaRel.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003's jobs through BackupRestore, created as the program creates it behind the licence gate, on
    /// a mailbox file written here (named by OUTLOOK_MAILBOX). A timer on the test's thread answers the
    /// dialogs while they are open.
    /// </summary>
    [Collection("OUTLOOK_MAILBOX")]
    public class BackupRestoreTests
    {
        /// <summary>
        /// F1 is the Inbox and F0 the store's IPM root, which has no folder element of its own. The
        /// store has no entryId, so every call passes null as the store ID.
        /// </summary>
        const string Inbox = "F1", IpmRoot = "F0";
        readonly string mailbox = Path.Combine(Path.GetTempPath(), "ofb-" + Guid.NewGuid().ToString("N") + ".xml");
        readonly string backups = BackupRestoreSettings.Settings.BackupsDirectory;
        /// <summary>
        /// Captions of windows that a test's callback didn't expect; several tests assert that it
        /// stays empty.
        /// </summary>
        readonly List<string> dismissed = new List<string>();

        public BackupRestoreTests()
        {
            // The Inbox holds the three items A1 to A3, and Deleted Items is an empty default
            // folder without an entryId.
            new XElement("store", new XAttribute("name", "Mailbox"), new XAttribute("ipmRootId", IpmRoot), new XAttribute("account", "POP3"),
                new XElement("folder", new XAttribute("name", "Inbox"), new XAttribute("entryId", Inbox), new XAttribute("default", "Inbox"),
                    Item("A1", "first"), Item("A2", "second"), Item("A3", "third")),
                new XElement("folder", new XAttribute("name", "Deleted Items"), new XAttribute("default", "DeletedItems"))).Save(mailbox);
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", mailbox);
            foreach (var file in Directory.GetFiles(backups))
                File.Delete(file);
        }

        [Fact]
        public void EachBackupIsANewPstWithTheFolderItems()
        {
            using (var br = new BackupRestore(BackupRestore.RunModes.rmUI, Language.LangCodes.EN))
            {
                // Two backups of the unchanged Inbox are expected to give two separate .pst files,
                // each holding all three subjects.
                Assert.True(br.BackupFolder(Inbox, null, true));
                Assert.True(br.BackupFolder(Inbox, null, true));
                Assert.Equal(2, br.GetFolderBackupFilesCount(Inbox, null));
            }
            var psts = Directory.GetFiles(backups, "*.pst");
            Assert.Equal(2, psts.Length);
            Assert.All(psts, pst => Assert.Equal(new[] { "first", "second", "third" }, Subjects(pst, "Inbox")));
        }

        [Fact]
        public void PerFolderLimitRemovesTheOldestBackup()
        {
            // The settings object is shared by every test, so the old limit is put back in
            // finally.
            int was = BackupRestoreSettings.Settings.OneFolderBackupFilesCount;
            BackupRestoreSettings.Settings.OneFolderBackupFilesCount = 1;
            try
            {
                using (var br = new BackupRestore(BackupRestore.RunModes.rmUI, Language.LangCodes.EN))
                {
                    Assert.True(br.BackupFolder(Inbox, null, true));
                    // Single also asserts that exactly one file exists after the first backup.
                    string first = Directory.GetFiles(backups, "*.pst").Single();
                    Assert.True(br.BackupFolder(Inbox, null, true));
                    Assert.Equal(1, br.GetFolderBackupFilesCount(Inbox, null));
                    // There is still one file, but under another name: the older backup was
                    // removed once the limit of 1 was passed.
                    Assert.NotEqual(first, Directory.GetFiles(backups, "*.pst").Single());
                }
            }
            finally
            {
                BackupRestoreSettings.Settings.OneFolderBackupFilesCount = was;
            }
        }

        [Fact]
        public void RestoreUndoesChangesAddsAndDeletes()
        {
            using (var br = new BackupRestore(BackupRestore.RunModes.rmUI, Language.LangCodes.EN))
            {
                Assert.True(br.BackupFolder(Inbox, null, true));
                // Changes the mailbox file directly: A1 gets a new subject and a newer
                // LastModificationTime, A3 is removed and A4 is added.
                var doc = XElement.Load(mailbox);
                var inbox = Folder(doc, "Inbox");
                var items = inbox.Elements("item").ToList();
                items[0].Element("Subject").Value = "first, changed";
                items[0].Element("LastModificationTime").Value = DateTime.UtcNow.ToString("o");
                items[2].Remove();
                inbox.Add(Item("A4", "fourth"));
                doc.Save(mailbox);
                // The log's length before the restore, so LogSince reads only what the restore
                // writes.
                long logged = LogLength();
                // The user answers Yes to a backup of the folder as it is before the restore.
                using (Drive(f => f.Name == "MainForm" ? Choose(f, "RestoreButton") : f.Name == "CustomMessageBox" ? Click(f, "YesButton") : Dismiss(f)))
                    Assert.True(br.RestoreFolder(Inbox, null));
                // Two files: the first backup, and the one that the Yes answer made before
                // restoring.
                Assert.Equal(2, br.GetFolderBackupFilesCount(Inbox, null));
                // OpenFolderAfterRestore is on by default: Outlook can't be reached here, so the attempt is logged.
                Assert.Contains("ShowInOutlook", LogSince(logged));
            }
            // The Inbox is expected to return to the three backed-up items, while the changed A1
            // and the added A4 end up in Deleted Items.
            Assert.Equal(new[] { "first", "second", "third" }, Subjects(mailbox, "Inbox"));
            Assert.Equal(new[] { "first, changed", "fourth" }, Subjects(mailbox, "Deleted Items"));
            Assert.Empty(dismissed);
        }

        [Fact]
        public void CopyPutsTheBackupIntoAFolderBesideTheOriginal()
        {
            // Turned off so the log can be checked for the absence of ShowInOutlook; finally turns
            // it back on, which is its default.
            BackupRestoreSettings.Settings.OpenFolderAfterRestore = false;
            try
            {
                using (var br = new BackupRestore(BackupRestore.RunModes.rmUI, Language.LangCodes.EN))
                {
                    Assert.True(br.BackupFolder(Inbox, null, true));
                    long logged = LogLength();
                    // Picks the oldest backup and copies it instead of restoring it; any other
                    // window is dismissed and recorded.
                    using (Drive(f => f.Name == "MainForm" ? Choose(f, "CopyButton") : Dismiss(f)))
                        Assert.True(br.RestoreFolder(Inbox, null));
                    Assert.DoesNotContain("ShowInOutlook", LogSince(logged));
                }
            }
            finally
            {
                BackupRestoreSettings.Settings.OpenFolderAfterRestore = true;
            }
            // The copy is a new top-level folder whose name starts with "Inbox (backup of ". It
            // holds the three backed-up items, and the original Inbox keeps its three.
            var copy = XElement.Load(mailbox).Elements("folder").Single(f => ((string)f.Attribute("name")).StartsWith("Inbox (backup of "));
            Assert.Equal(new[] { "first", "second", "third" }, copy.Elements("item").Select(i => (string)i.Element("Subject")).OrderBy(s => s));
            Assert.Equal(3, Folder(XElement.Load(mailbox), "Inbox").Elements("item").Count());
        }

        [Fact]
        public void OptionsDialogSavesToTheConfigFile()
        {
            int was = BackupRestoreSettings.Settings.TotalBackupFilesCount;
            try
            {
                using (var br = new BackupRestore(BackupRestore.RunModes.rmUI, Language.LangCodes.EN))
                using (Drive(f => f.Name == "MainForm" ? SetAndClick(f, "TotalBackupsNumberNumericUpDown", 40, "OKButton") : Dismiss(f)))
                    br.ShowOptionsDialog();
                // Both the setting in memory and the attribute in the test config file must read
                // 40.
                Assert.Equal(40, BackupRestoreSettings.Settings.TotalBackupFilesCount);
                var saved = XElement.Load(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath).Element("OutlookFoldersBackup");
                Assert.Equal("40", (string)saved.Attribute("TotalBackupFilesCount"));
            }
            finally
            {
                // Put back and saved, because the dialog wrote 40 to the config file.
                BackupRestoreSettings.Settings.TotalBackupFilesCount = was;
                BackupRestoreSettings.Save();
            }
        }

        [Fact]
        public void BackupOfAStoreRootFolderIsRefused()
        {
            using (var br = new BackupRestore(BackupRestore.RunModes.rmUI, Language.LangCodes.EN))
            using (Drive(Dismiss))
                Assert.False(br.BackupFolder(IpmRoot, null, true));
            Assert.Equal(new[] { BackupRestore.AppTitle }, dismissed);
            // No file of any kind was written to the backups directory.
            Assert.Empty(Directory.GetFiles(backups));
        }

        [Fact]
        public void RestrictedEditionAsksBeforeRemovingAndKeepsOnClose()
        {
            int was = BackupRestoreSettings.Settings.OneFolderBackupFilesCount;
            BackupRestoreSettings.Settings.OneFolderBackupFilesCount = 1;
            try
            {
                // The constructor without a run mode, which the test name calls the restricted
                // edition. With a limit of 1, the second backup opens RestrictionMessageBox.
                using (var br = new BackupRestore(Language.LangCodes.EN))
                {
                    Assert.True(br.BackupFolder(Inbox, null, false));
                    using (Drive(f => f.Name == "RestrictionMessageBox" ? Click(f, "CloseButton") : Dismiss(f)))
                        Assert.False(br.BackupFolder(Inbox, null, false));
                    Assert.Equal(1, br.GetFolderBackupFilesCount(Inbox, null));
                    Assert.Empty(dismissed);
                }
            }
            finally
            {
                BackupRestoreSettings.Settings.OneFolderBackupFilesCount = was;
            }
        }

        [Fact]
        public void RestoreListPlaceholdersTakeNoActionAndGoWhenLoadingEnds()
        {
            // MainForm on its own, without BackupRestore; the test fills its list by hand.
            using (var form = new MainForm())
            {
                var list = (ListView)form.Controls.Find("RestoreListView", true)[0];
                form.Show();
                // Loading puts a placeholder row first, and selecting that row must leave
                // CopyButton disabled.
                form.StartLoadingList();
                list.Items[0].Selected = true;
                Assert.False(form.Controls.Find("CopyButton", true)[0].Enabled);
                // No backups found while loading.
                form.AppendFoldersList(null);
                form.DoneLoadingList();
                // Once loading ends with no backups, the placeholder is gone and the only row
                // shows the "nopst" text.
                Assert.Equal(new[] { Language.GetText("MainForm", "nopst") }, list.Items.Cast<ListViewItem>().Select(r => r.Text));
            }
        }

        [Fact]
        public void RestoreListSortsDatesSizesAndCountsByValue()
        {
            // As text, "10" sorts before "9", but as numbers it sorts after, so the sizes and item
            // counts of 9 and 10 show whether the list sorts by value. The newer backup is larger
            // in every column.
            var older = Listed("older", new DateTime(2019, 12, 1, 12, 0, 0, DateTimeKind.Utc), 9, 9);
            var newer = Listed("newer", new DateTime(2020, 1, 2, 12, 0, 0, DateTimeKind.Utc), 10, 10);
            using (var form = new MainForm())
            {
                var list = (ListView)form.Controls.Find("RestoreListView", true)[0];
                form.Show();
                form.StartLoadingList();
                form.AppendFoldersList(older);
                form.AppendFoldersList(newer);
                form.DoneLoadingList();
                // Each click flips the order, and the first sorts descending.
                foreach (var column in new[] { 1, 2, 3 })
                {
                    // OnColumnClick is protected, so it is called through reflection to raise
                    // ColumnClick as a header click would.
                    typeof(ListView).GetMethod("OnColumnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(list, new object[] { new ColumnClickEventArgs(column) });
                    // Trace: column 1 sorts descending, so newer comes first. Column 2 flips to
                    // ascending, so the older 9 MB backup comes first. Column 3 flips back to
                    // descending, so the newer backup with 10 items comes first.
                    Assert.Equal(column == 2 ? new[] { older, newer } : new[] { newer, older }, list.Items.Cast<ListViewItem>().Select(r => r.Tag));
                }
            }
            // Listed made these files in the backups directory, so they are removed here.
            older.PSTFileInfo.Delete();
            newer.PSTFileInfo.Delete();
        }

        FolderBackupInfo Listed(string name, DateTime created, int megabytes, int items)
        {
            var pst = new FileInfo(Path.Combine(backups, name + ".pst"));
            using (var file = pst.Create())
                file.SetLength(megabytes << 20);
            return new FolderBackupInfo { FolderPathInPST = @"\Backup of Inbox\Inbox", BackupCreationTime = created, PSTFileInfo = pst, ItemsCount = items };
        }

        static XElement Item(string entryId, string subject)
        {
            // Each item carries its EntryID, the IPM.Note message class and a fixed
            // LastModificationTime. That time is older than the one the restore test gives its
            // changed item.
            return new XElement("item", new XAttribute("entryId", entryId), new XAttribute("class", "IPM.Note"),
                new XElement("Subject", subject), new XElement("LastModificationTime", "2020-01-01T00:00:00Z"));
        }

        static XElement Folder(XElement store, string name)
        {
            // Descendants finds nested folders too, and First throws when no folder has the name.
            return store.Descendants("folder").First(f => (string)f.Attribute("name") == name);
        }

        static string[] Subjects(string storeFile, string folder)
        {
            // Ordinal order keeps the result the same in every culture: "first, changed" comes
            // before "fourth" because 'i' is below 'o'.
            return Folder(XElement.Load(storeFile), folder).Elements("item").Select(i => (string)i.Element("Subject")).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        static string LogFile
        {
            get { return Path.Combine(Logs.Path, "FullLogs.log"); }
        }

        static long LogLength()
        {
            // Gives 0 when no log exists yet, so that LogSince then reads the whole file.
            return File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
        }

        static string LogSince(long length)
        {
            // Skips the bytes that were present before the call, so only text logged since then is
            // searched; gives an empty string when no log exists.
            return File.Exists(LogFile) ? System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(LogFile).Skip((int)length).ToArray()) : "";
        }

        /// <summary>
        /// Calls answer for each open window until it returns true for that window.
        /// </summary>
        internal static Timer Drive(Func<Form, bool> answer)
        {
            // Forms that have already returned true are never handed to the callback again, while
            // the others are retried on every tick.
            var answered = new HashSet<Form>();
            // A Windows Forms timer ticks through the message loop of the thread that created it,
            // so it fires while a modal dialog opened by the test's call pumps messages. Disposing
            // it in the caller's using stops it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms first, since a callback that closes a form changes
                // Application.OpenForms.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => !answered.Contains(f)).ToList())
                    if (answer(form))
                        answered.Add(form);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Once the restore dialog's list is loaded, chooses the oldest backup and clicks the button.
        /// </summary>
        static bool Choose(Form form, string button)
        {
            var rows = ((ListView)form.Controls.Find("RestoreListView", true)[0]).Items.Cast<ListViewItem>().ToList();
            // Rows without a Tag are loading placeholders, so returning false leaves the form to
            // be tried again on the next tick.
            if (rows.Count == 0 || rows.Any(r => r.Tag == null))
                return false;
            // Orders the rows by BackupCreationTime, so the first one is the oldest backup.
            rows.OrderBy(r => ((FolderBackupInfo)r.Tag).BackupCreationTime).First().Selected = true;
            return Click(form, button);
        }

        static bool SetAndClick(Form form, string numeric, int value, string button)
        {
            ((NumericUpDown)form.Controls.Find(numeric, true)[0]).Value = value;
            return Click(form, button);
        }

        /// <summary>
        /// Posted, so a dialog that the click opens runs outside the timer's tick, and gets its own.
        /// </summary>
        internal static bool Click(Form form, string button)
        {
            // PerformClick is wrapped as an Action so that BeginInvoke can queue it on the form's
            // thread; returning true marks the form as answered.
            form.BeginInvoke((Action)((Button)form.Controls.Find(button, true)[0]).PerformClick);
            return true;
        }

        /// <summary>
        /// Any other window, such as a message box: its caption is kept and it is closed.
        /// </summary>
        bool Dismiss(Form form)
        {
            dismissed.Add(form.Text);
            form.Close();
            return true;
        }
    }
}
