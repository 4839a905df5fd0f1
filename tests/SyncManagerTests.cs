/*
 * Covers duplicate handling in an Outlook task folder, a Google Tasks client, direction labels, an
 * object cache and refresh-token caching, all against files made for each test. The constructor
 * creates a unique temp directory and points the OUTLOOK_MAILBOX and GOOGLE_TASKS_STORE
 * environment variables at a mailbox XML file and a task JSON file inside it. Tasks and
 * WriteTaskStore write those files before the code under test reads them, and FileItems and
 * StoredTask read them back so assertions see what was saved. Environment variables and registry
 * values are shared by the whole process, so the class joins an xUnit collection, and classes in
 * one collection do not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrivoRio.SyncManager.DublicateManager;
using BrivoRio.SyncManager.Providers.Google.Tasks;
using BrivoRio.SyncManager.Providers.Outlook;
using BrivoRio.SyncManager.Storage.SQLite;
using DotNetOpenAuth.OAuth2;
using Google;
using Microsoft.Synchronization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Redemption;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001's duplicates manager (through SyncFolder), Google Tasks client and AuthManager, on a mailbox
    /// file (OUTLOOK_MAILBOX) and a task store file (GOOGLE_TASKS_STORE) written here.
    /// </summary>
    [Collection("OUTLOOK_MAILBOX")]
    public class SyncManagerTests : IDisposable
    {
        /// <summary>
        /// Shared due date. Two items with this date and subjects that differ only in case are
        /// treated as duplicates by the tests below.
        /// </summary>
        const string Due = "2024-05-01T10:00:00Z";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own directory and
        /// files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "sm-" + Guid.NewGuid().ToString("N"));
        readonly string mailbox, store;

        public SyncManagerTests()
        {
            Directory.CreateDirectory(dir);
            mailbox = Path.Combine(dir, "mailbox.xml");
            store = Path.Combine(dir, "tasks.json");
            // These must be set before Tasks logs on or a client is built, because the code under
            // test finds its files through them.
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", mailbox);
            Environment.SetEnvironmentVariable("GOOGLE_TASKS_STORE", store);
        }

        /// <summary>
        /// The recursive delete also removes the SQLite files that the clients and storage
        /// factories create under dir.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// A null due leaves out the DueDate element entirely, so the item has no due date rather
        /// than an empty one. XElement ignores the null, and the extra content in more is added as
        /// property elements or attachments.
        /// </summary>
        static XElement Task(string id, string subject, string due, params object[] more)
        {
            return new XElement("item", new XAttribute("entryId", id), new XAttribute("class", "IPM.Task"), new XElement("Subject", subject),
                due == null ? null : new XElement("DueDate", due), more);
        }

        /// <summary>Writes the mailbox with the given items in its Tasks folder and opens that folder.</summary>
        SyncFolder Tasks(params XElement[] items)
        {
            // Saving replaces the whole file, so each call starts from a fresh mailbox. The
            // default attributes mark the Inbox, Deleted Items, Drafts and Tasks folders.
            new XElement("store", new XAttribute("name", "Mailbox"), new XAttribute("account", "Exchange"),
                new XElement("folder", new XAttribute("name", "Inbox"), new XAttribute("default", "Inbox")),
                new XElement("folder", new XAttribute("name", "Deleted Items"), new XAttribute("default", "DeletedItems")),
                new XElement("folder", new XAttribute("name", "Drafts"), new XAttribute("default", "Drafts")),
                new XElement("folder", new XAttribute("name", "Tasks"), new XAttribute("default", "Tasks"), items)).Save(mailbox);
            // The session logs on only after the file is saved, so it opens the mailbox just
            // written.
            var session = RedemptionLoader.new_RDOSession();
            session.Logon();
            return new SyncFolder(session.GetDefaultFolder(rdoDefaultFolders.olFolderTasks));
        }

        static SyncRawItem Item(SyncFolder folder, string entryId)
        {
            // Looks the item up by entry id with a SQL-style query on the folder's items and wraps
            // the result for the duplicate calls.
            return new SyncRawItem(folder.Folder.Items.Find("SELECT EntryId FROM Folder WHERE EntryId = '" + entryId + "'"));
        }

        /// <summary>The items of a folder in the file, by the folder's path below the IPM root.</summary>
        List<XElement> FileItems(params string[] path)
        {
            // Starts at the store root, and each name narrows to the child folders with that name,
            // so ("Duplicate Issues", "Backup") descends two levels. Single throws if the path
            // matches no folder or several.
            IEnumerable<XElement> folders = new[] { XElement.Load(mailbox) };
            foreach (var name in path)
                folders = folders.Elements("folder").Where(f => (string)f.Attribute("name") == name);
            return folders.Single().Elements("item").ToList();
        }

        /// <summary>
        /// Casting a missing element to string gives null, so an absent property reads as null
        /// rather than throwing.
        /// </summary>
        static string Prop(XElement item, string name) { return (string)item.Element(name); }

        [Fact]
        public void DifferingDuplicateMergesIntoExistingAfterBackup()
        {
            // The two subjects differ only in case. R1 adds a body, importance, sensitivity, a
            // second category and another attachment, so a merge has values to carry over.
            var folder = Tasks(
                Task("E1", "Call Bob", Due, new XElement("Body"), new XElement("Categories", "Work"), new XElement("attachment", new XAttribute("fileName", "a.txt"))),
                Task("R1", "CALL BOB", Due, new XElement("Body", "Bring the contract"), new XElement("Importance", 2), new XElement("Sensitivity", 1),
                    new XElement("Categories", "Work,Home"), new XElement("attachment", new XAttribute("fileName", "b.pdf"))));
            var received = Item(folder, "R1");
            var merged = 0;
            // Exactly one duplicate, E1, is expected, and the received item is merged into it.
            foreach (var duplicate in folder.FindDuplicates(received))
            {
                Assert.Equal("E1", duplicate.ProviderId);
                folder.MergeDuplicates(received, duplicate);
                merged++;
            }
            Assert.Equal(1, merged);

            // Only E1 remains. It keeps its own subject spelling, takes R1's body, importance,
            // sensitivity and category list, and holds the attachments of both items.
            var existing = FileItems("Tasks").Single();
            Assert.Equal("E1", (string)existing.Attribute("entryId"));
            Assert.Equal(new[] { "Call Bob", "Bring the contract", "2", "1", "Work,Home" },
                new[] { "Subject", "Body", "Importance", "Sensitivity", "Categories" }.Select(p => Prop(existing, p)));
            Assert.Equal(new[] { "a.txt", "b.pdf" }, existing.Elements("attachment").Select(a => (string)a.Attribute("fileName")));
            // The existing task as it was before the merge, in the localization's backup folder.
            var backup = FileItems("Duplicate Issues", "Backup").Single();
            // The backup keeps E1's values from before the merge: an empty body, a single category
            // and one attachment.
            Assert.Equal(new[] { "Call Bob", "", "Work" }, new[] { "Subject", "Body", "Categories" }.Select(p => Prop(backup, p)));
            Assert.Single(backup.Elements("attachment"));
            // The entry id of the new backup folder is recorded as BackupsFolder under the current
            // user's registry key for the manager.
            var backupsFolder = XElement.Load(mailbox).Descendants("folder").Single(f => (string)f.Attribute("name") == "Backup");
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\bravebex.synchronizer"))
                Assert.Equal((string)backupsFolder.Attribute("entryId"), key.GetValue("BackupsFolder"));
        }

        [Fact]
        public void IdenticalDuplicateKeepsExistingWithoutBackup()
        {
            // The bodies differ only in case and a trailing line break, and the merge counts them
            // as equal. The result is 1, E1 stays, R1 is removed and no Duplicate Issues folder is
            // created, so no backup was made.
            var folder = Tasks(Task("E1", "Water plants", Due, new XElement("Body", "Twice")), Task("R1", "Water plants", Due, new XElement("Body", "twice\r\n")));
            var received = Item(folder, "R1");
            var duplicates = new List<RDOMail> { Item(folder, "E1").RdoItem };
            Assert.Equal(1, folder.DuplicatesManager.ProceedDuplicates(received.RdoItem, duplicates, EUsrSelection.UsrMergeItems, ""));
            Assert.Equal("E1", (string)FileItems("Tasks").Single().Attribute("entryId"));
            Assert.DoesNotContain(XElement.Load(mailbox).Elements("folder"), f => (string)f.Attribute("name") == "Duplicate Issues");
        }

        [Fact]
        public void DuplicatesMatchSubjectIgnoringCaseAndDatesWithinASecond()
        {
            // Compared with R: A is one second later and matches, B is two seconds earlier and
            // does not, and C has a different subject. D has no due date, and E has a start date
            // that R lacks.
            var folder = Tasks(
                Task("A", "Call Bob", "2024-05-01T10:00:01Z"),
                Task("B", "call bob", "2024-05-01T09:59:58Z"),
                Task("C", "Call Bobby", Due),
                Task("D", "CALL BOB", null),
                Task("E", "Call Bob", Due, new XElement("StartDate", Due)),
                Task("F", "call bob", null),
                Task("R", "call BOB", Due));
            // R itself is never returned, so A is the only match.
            var found = folder.FindDuplicates(Item(folder, "R"));
            Assert.Equal("A", found.Single().ProviderId);
            Assert.Equal(new[] { "A" }, found.Select(d => d.ProviderId));
            // D and F both have no due date, so they match each other.
            Assert.Equal(new[] { "F" }, folder.FindDuplicates(Item(folder, "D")).Select(d => d.ProviderId));
        }

        [Fact]
        public void OtherSelectionsKeepOneSideOrBoth()
        {
            // The pairs are: E1/R1 where the received item is kept, E2/R2 where R2 has the later
            // modification time and so is newer, and E3/R3 where both are kept.
            var folder = Tasks(
                Task("E1", "One", Due, new XElement("LastModificationTime", "2024-01-01T00:00:00Z")), Task("R1", "One", Due, new XElement("Importance", 2)),
                Task("E2", "Two", Due, new XElement("LastModificationTime", "2024-01-01T00:00:00Z")),
                Task("R2", "Two", Due, new XElement("Importance", 2), new XElement("LastModificationTime", "2024-02-01T00:00:00Z")),
                Task("E3", "Three", Due), Task("R3", "Three", Due, new XElement("Importance", 2)));
            Func<string, string, EUsrSelection, short> proceed = (received, existing, selection) =>
                folder.DuplicatesManager.ProceedDuplicates(Item(folder, received).RdoItem, new List<RDOMail> { Item(folder, existing).RdoItem }, selection, "");
            Assert.Equal(4, proceed("R1", "E1", EUsrSelection.UsrLeaveReceivedItem));
            Assert.Equal(8, proceed("R2", "E2", EUsrSelection.UsrLeaveNewerItem));
            Assert.Equal(5, proceed("R3", "E3", EUsrSelection.UsrKeepBothItems));
            // E1 and E2 are gone, E3 and R3 both stay, and the file keeps its original item order.
            Assert.Equal(new[] { "R1", "R2", "E3", "R3" }, FileItems("Tasks").Select(i => (string)i.Attribute("entryId")));
        }

        [Fact]
        public void DuplicateThatCannotMergeGoesToConflicts()
        {
            // Task requests, not tasks. FindDuplicates returns none for them, and a forced merge
            // fails.
            var folder = Tasks(
                new XElement("item", new XAttribute("entryId", "E1"), new XAttribute("class", "IPM.TaskRequest"), new XElement("Subject", "Review")),
                new XElement("item", new XAttribute("entryId", "R1"), new XAttribute("class", "IPM.TaskRequest"), new XElement("Subject", "Review")));
            var received = Item(folder, "R1");
            Assert.Empty(folder.FindDuplicates(received));
            Assert.Equal("Merging failed (9)", Assert.Throws<Exception>(() => folder.MergeDuplicates(received, Item(folder, "E1"))).Message);

            // After the failure E1 stays in Tasks. The received item is moved to Conflicts,
            // carrying a property that links it to E1's entry id.
            Assert.Equal("E1", (string)FileItems("Tasks").Single().Attribute("entryId"));
            var conflict = FileItems("Duplicate Issues", "Conflicts").Single();
            Assert.Equal("Review", Prop(conflict, "Subject"));
            Assert.Contains(conflict.Elements("prop"), p => (string)p.Attribute("name") == "Lib4Dups_LinkToOriginal_1" && p.Value == "E1");
        }

        [Fact]
        public void FolderBackupWithoutUpdateFolderLeavesTheFolderInPlace()
        {
            var folder = Tasks(Task("E1", "One", Due), Task("R1", "One", Due, new XElement("Importance", 2)),
                Task("E2", "Two", Due), Task("R2", "Two", Due, new XElement("Importance", 2)));
            // A separate manager logs on with its own registry key name, the temp directory and
            // explicit localized folder names, instead of using the one inside SyncFolder.
            var manager = new DuplicatesManager();
            manager.LogOn(folder.Folder.Session, "bravebex.synchronizer", dir, null, false,
                new FTLocalization { BackupFolderName = "Backup", ConflictsFolderName = "Conflicts", DuplicateIssuesName = "Duplicate Issues" });
            Func<string, string, short> merge = (received, existing) =>
                manager.ProceedDuplicates(Item(folder, received).RdoItem, new List<RDOMail> { Item(folder, existing).RdoItem }, EUsrSelection.UsrMergeItems, "");
            // The registry is shared per user, so the finally block removes SafeMergeLimit even if
            // an assertion fails.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\bravebex.synchronizer"))
                key.SetValue("SafeMergeLimit", "1");
            try
            {
                Assert.Equal(2, merge("R1", "E1"));
                // A backup of the folder's name exists, and the second merge reaches the limit.
                folder.Folder.Session.GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Parent.Folders.Item("Duplicate Issues").Folders.Item("Backup").Folders.Add("Tasks");
                // The result matches the first merge even though a folder named Tasks already
                // exists in Backup and the limit of one has been reached.
                Assert.Equal(2, merge("R2", "E2"));
            }
            finally
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\bravebex.synchronizer", true))
                    key.DeleteValue("SafeMergeLimit");
            }
            // Both merges kept the existing item and removed the received one. Tasks is still
            // found at the root, so the folder was not moved.
            Assert.Equal(new[] { "E1", "E2" }, FileItems("Tasks").Select(i => (string)i.Attribute("entryId")));
        }

        void WriteTaskStore()
        {
            // Twenty-five titled tasks, t0 to t24, plus a task with no title inserted at index 3.
            // L2 has no tasks array at all.
            var tasks = Enumerable.Range(0, 25).Select(i => new JObject { ["id"] = "t" + i, ["title"] = "Task " + i, ["updated"] = "2024-05-01T09:00:00.000Z" }).ToList();
            tasks.Insert(3, new JObject { ["id"] = "empty", ["updated"] = "2024-05-01T09:00:00.000Z" });
            File.WriteAllText(store, new JObject
            {
                ["lists"] = new JArray(new JObject { ["id"] = "L1", ["title"] = "Default List", ["tasks"] = new JArray(tasks) },
                    new JObject { ["id"] = "L2", ["title"] = "Work" })
            }.ToString());
        }

        JObject StoredTask(string list, string id)
        {
            // Dates are read as the RFC 3339 strings the store holds.
            var json = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(store), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            // Single throws if the list or the task id is missing or appears twice.
            return (JObject)json["lists"].Single(l => (string)l["id"] == list)["tasks"].Single(t => (string)t["id"] == id);
        }

        [Fact]
        public void GoogleTasksClientWorksTheTaskStore()
        {
            WriteTaskStore();
            var folder = Tasks(Task("P1", "Pay rent", "2024-06-01T00:00:00Z", new XElement("Body", "by cheque")));
            // The client is bound to list L1 and keeps its local state in SQLite files under dir.
            var client = new GoogleTasksClient("L1", Guid.NewGuid(), new SQLiteStorageFactory(dir), "token");

            var lists = client.GetProviderInfo().Value.AvailableFolders;
            // Each folder is given as id, name and default flag, and only L1 is flagged as
            // default.
            Assert.Equal(new[] { "L1 Default List True", "L2 Work False" }, lists.Select(f => f.Id + " " + f.Name + " " + f.IsDefault));
            // CreateTaskList returns the new list's id and writes the list to the store file
            // straight away.
            var errands = client.CreateTaskList("Errands");
            Assert.Contains(JObject.Parse(File.ReadAllText(store))["lists"], l => (string)l["id"] == errands && (string)l["title"] == "Errands");

            var fetched = client.FetchTasks().ToList();
            // The task without a title is left out, and the rest keep their stored order.
            Assert.Equal(Enumerable.Range(0, 25).Select(i => "t" + i), fetched.Select(t => t.ProviderId));
            // GetTask returns the same instance that FetchTasks produced, not a fresh copy.
            Assert.Same(fetched[24], client.GetTask("t24"));

            var outlookTask = Item(folder, "P1");
            // The Outlook subject, body and due date become the title, notes and RFC 3339 due of a
            // new task in L1.
            var added = (SyncTaskItem)client.AddItem(outlookTask);
            var stored = StoredTask("L1", added.ProviderId);
            Assert.Equal(new[] { "Pay rent", "by cheque", "2024-06-01T00:00:00Z" }, new[] { "title", "notes", "due" }.Select(p => (string)stored[p]));
            Assert.Same(added, client.GetTask(added.ProviderId));

            var task = (RDOTaskItem)outlookTask.RdoItem;
            task.Subject = "Pay rent today";
            task.DateCompleted = new DateTime(2024, 6, 2, 0, 0, 0, DateTimeKind.Utc);
            // Setting a completion date makes the stored status completed and records the
            // completed timestamp.
            var updated = (SyncTaskItem)client.UpdateItem(added.ProviderId, outlookTask);
            stored = StoredTask("L1", added.ProviderId);
            Assert.Equal(new[] { "Pay rent today", "completed", "2024-06-02T00:00:00Z" }, new[] { "title", "status", "completed" }.Select(p => (string)stored[p]));
            Assert.True(updated.IsCompleted);
            // Opened again, with its due date cleared: the stored task loses both.
            task.DateCompleted = task.DueDate = new DateTime(4501, 1, 1);
            // With the completion date cleared, the status returns to needsAction and the
            // completed and due fields drop out.
            client.UpdateItem(added.ProviderId, outlookTask);
            stored = StoredTask("L1", added.ProviderId);
            Assert.Equal(new[] { "needsAction", null, null }, new[] { "status", "completed", "due" }.Select(p => (string)stored[p]));

            // Deletion sets a deleted flag on the stored record rather than removing it, and the
            // client stops returning the task.
            client.DeleteTask(added.ProviderId);
            Assert.True((bool)StoredTask("L1", added.ProviderId)["deleted"]);
            Assert.Null(client.GetTask(added.ProviderId));
        }

        [Fact]
        public void RefusedCallsAreRetriedThenThrown()
        {
            WriteTaskStore();
            // Without a token, GetProviderInfo returns null instead of throwing.
            Assert.Null(new GoogleTasksClient("L1", Guid.NewGuid(), new SQLiteStorageFactory(dir), null).GetProviderInfo());
            var client = new GoogleTasksClient("L1", Guid.NewGuid(), new SQLiteStorageFactory(dir), "token");
            var watch = Stopwatch.StartNew();
            // Deleting an id the store does not hold is refused. The client retries, then rethrows
            // as GoogleApiRequestException.
            Assert.Throws<GoogleApiRequestException>(() => client.DeleteTask("missing"));
            // Three attempts, with waits of 1, 4 and 10 seconds after them.
            Assert.InRange(watch.Elapsed.TotalSeconds, 15, 25);
        }

        [Fact]
        public void DirectionLabelsTakeOutlookAsTheLocalSide()
        {
            var orders = new[] { SyncDirectionOrder.Upload, SyncDirectionOrder.Download, SyncDirectionOrder.UploadAndDownload, SyncDirectionOrder.DownloadAndUpload };
            // Both two-way orders give the same label. Upload is the direction from Outlook.
            Assert.Equal(new[] { "Outlook to Google", "Google To Outlook", "Two-way", "Two-way" }, orders.Select(o => new BrivoRio.SyncManager.Model.SyncDirectionUI(o).ToString()));
        }

        [Fact]
        public void CacheRefusesASecondAddUnderOneId()
        {
            // A second TryAdd under an existing id returns false and leaves the first value in
            // place.
            using (var cache = new BrivoRio.SyncManager.Model.ObjectCache<string>())
            {
                Assert.True(cache.TryAdd("t1", "first"));
                Assert.False(cache.TryAdd("t1", "second"));
                string item;
                Assert.True(cache.TryGet("t1", out item));
                Assert.Equal("first", item);
            }
        }

        [Fact]
        public void RefreshTokenWithScopesIsCachedInKeyValueStorage()
        {
            // Tokens are stored in the SQLite key-value storage under dir, so a fresh factory on
            // the same directory reads them back.
            using (var storage = new SQLiteStorageFactory(dir).OpenKeyValueStorage("auth", "tokens", "tokens"))
            {
                // Both the refresh token and the scopes are saved, and scopes come back in the
                // order they were given.
                AuthManager.SetCachedRefreshToken(storage, "ann", new AuthorizationState(new[] { "tasks", "profile" }) { RefreshToken = "r-1" });
                var state = AuthManager.GetCachedRefreshToken(storage, "ann");
                Assert.Equal(new[] { "tasks", "profile" }, state.Scope);
                Assert.Equal("r-1", state.RefreshToken);
                // A name with no cached entry returns null rather than an empty state.
                Assert.Null(AuthManager.GetCachedRefreshToken(storage, "bob"));
            }
        }
    }
}
