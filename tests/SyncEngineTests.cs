/*
 * Syncs a Tasks folder in an XML mailbox file with one task list in a JSON store file. Both files
 * are rewritten per test and named through process-wide environment variables. Each Sync opens the
 * folder through a new session and builds a fresh engine over the same fs directory, so metadata
 * from earlier calls carries over. It records the engine's Progress, Error, FolderCompleted and
 * CustomMessage events as strings, then disposes the engine. The tests read both files back, keyed
 * by subject or title, to check merging, filtering, change detection, conflicts, deletes, error
 * reporting and the backups taken through BackupManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrivoRio.SyncManager;
using BrivoRio.SyncManager.Model;
using JaldaRel.OutlookFoldersBackup;
using JaldaRel.Sync2.Backup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Redemption;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001's SyncEngine.Synchronize between the Tasks folder of a mailbox file (OUTLOOK_MAILBOX) and a
    /// task list of a task store file (GOOGLE_TASKS_STORE), both written here; one engine per call, as
    /// a host creates it, over metadata kept under one fsRoot.
    /// </summary>
    [Collection("OUTLOOK_MAILBOX")]
    public class SyncEngineTests : IDisposable
    {
        const string List = "L1";
        // Backups are counted by the folder's EntryID, so every test has its own folder.
        readonly string Folder = "T" + Guid.NewGuid().ToString("N");
        readonly string dir = Path.Combine(Path.GetTempPath(), "se-" + Guid.NewGuid().ToString("N"));
        readonly string mailbox, store;
        /// <summary>
        /// The engine's folder Ids are fixed for the test instance, so repeated Sync calls in one
        /// test refer to the same pair and the events can be matched against localId.
        /// </summary>
        readonly string localId = Guid.NewGuid().ToString(), remoteId = Guid.NewGuid().ToString();
        /// <summary>
        /// Events pile up across Sync calls; a test clears the list when it needs a fresh count.
        /// </summary>
        readonly List<string> events = new List<string>();

        public SyncEngineTests()
        {
            Directory.CreateDirectory(dir);
            mailbox = Path.Combine(dir, "mailbox.xml");
            store = Path.Combine(dir, "tasks.json");
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", mailbox);
            Environment.SetEnvironmentVariable("GOOGLE_TASKS_STORE", store);
            // 004 expands %APPDATA% in its WorkingPath; Mono doesn't set that variable.
            if (Environment.GetEnvironmentVariable("APPDATA") == null)
                Environment.SetEnvironmentVariable("APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            // Every first call backs its folder up: the tests' backups directory starts empty, below 003's limits.
            foreach (var file in Directory.CreateDirectory(BackupRestoreSettings.Settings.BackupsDirectory).GetFiles())
                file.Delete();
        }

        public void Dispose()
        {
            // Clearing the variables leaves no path to the soon-deleted files for the next test
            // class.
            Environment.SetEnvironmentVariable("OUTLOOK_MAILBOX", null);
            Environment.SetEnvironmentVariable("GOOGLE_TASKS_STORE", null);
            Directory.Delete(dir, true);
        }

        static XElement Task(string subject, string body = null, string due = null, params object[] more)
        {
            // XElement skips null children, so Body and DueDate appear only when given, and more
            // appends extras such as Complete or Sensitivity. The modification time is one minute
            // back, which keeps it inside a week-long filter.
            return new XElement("item", new XAttribute("class", "IPM.Task"), new XElement("Subject", subject),
                body == null ? null : new XElement("Body", body), due == null ? null : new XElement("DueDate", due),
                new XElement("LastModificationTime", XmlDate(DateTime.UtcNow.AddMinutes(-1))), more);
        }

        /// <summary>
        /// The time is written with milliseconds and a literal Z; for example, 09:00 UTC ends in
        /// "T09:00:00.000Z".
        /// </summary>
        static string XmlDate(DateTime utc) { return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"); }

        void Mailbox(params XElement[] tasks)
        {
            // Only the Tasks folder carries the entryId the engine syncs; the other default
            // folders just complete the store.
            new XElement("store", new XAttribute("name", "Mailbox"), new XAttribute("account", "Exchange"),
                new XElement("folder", new XAttribute("name", "Inbox"), new XAttribute("default", "Inbox")),
                new XElement("folder", new XAttribute("name", "Deleted Items"), new XAttribute("default", "DeletedItems")),
                new XElement("folder", new XAttribute("name", "Drafts"), new XAttribute("default", "Drafts")),
                new XElement("folder", new XAttribute("name", "Tasks"), new XAttribute("entryId", Folder), new XAttribute("default", "Tasks"), tasks)).Save(mailbox);
        }

        static JObject GTask(string id, string title, string notes = null, string due = null, string completed = null)
        {
            // Status follows completed. Every task shares one fixed updated stamp, so a later edit
            // must raise updated to be noticed.
            var task = new JObject { ["id"] = id, ["title"] = title, ["status"] = completed == null ? "needsAction" : "completed", ["updated"] = "2024-05-01T09:00:00.000Z" };
            if (notes != null) task["notes"] = notes;
            if (due != null) task["due"] = due;
            if (completed != null) task["completed"] = completed;
            return task;
        }

        void TaskStore(params JObject[] tasks)
        {
            File.WriteAllText(store, new JObject { ["lists"] = new JArray(new JObject { ["id"] = List, ["title"] = "Default List", ["tasks"] = new JArray(tasks) }) }.ToString());
        }

        /// <summary>
        /// DateParseHandling.None keeps due, completed and updated as the exact strings in the file
        /// instead of reparsed DateTimes.
        /// </summary>
        JObject ReadStore() { return JsonConvert.DeserializeObject<JObject>(File.ReadAllText(store), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); }

        void EditStore(Action<JArray> edit)
        {
            var json = ReadStore();
            edit((JArray)json["lists"][0]["tasks"]);
            File.WriteAllText(store, json.ToString());
        }

        /// <summary>The list's live tasks in the store file, by title.</summary>
        Dictionary<string, JObject> GoogleTasks()
        {
            // Entries flagged deleted stay in the file but are left out here. ToDictionary throws
            // on a duplicate title, so a doubled task fails the test.
            return ReadStore()["lists"][0]["tasks"].Cast<JObject>().Where(t => (bool?)t["deleted"] != true).ToDictionary(t => (string)t["title"]);
        }

        /// <summary>The Tasks folder's items in the mailbox file, by subject.</summary>
        Dictionary<string, XElement> OutlookTasks()
        {
            // ToDictionary throws on a duplicate subject, so a merge that doubled an item would
            // fail here as well.
            return XElement.Load(mailbox).Elements("folder").Single(f => (string)f.Attribute("entryId") == Folder).Elements("item")
                .ToDictionary(i => (string)i.Element("Subject"));
        }

        RDOFolder OpenFolder()
        {
            var session = RedemptionLoader.new_RDOSession();
            session.Logon();
            return session.GetFolderFromID(Folder);
        }

        void Sync(Filter filter = null, string list = List)
        {
            var local = OpenFolder();
            // A new engine per call over the same fs directory mimics separate host runs that
            // share stored state.
            using (var engine = new SyncEngine(Path.Combine(dir, "fs"))
            {
                LocalFolder = new SyncFolder { Id = localId, EntryId = Folder, StoreId = local.StoreID },
                RemoteFolder = new SyncFolder { Id = remoteId, EntryId = list },
                Filter = filter ?? new Filter()
            })
            {
                engine.Progress += (s, e) => events.Add("Progress " + e.Message);
                engine.Error += (s, e) => events.Add("Error " + e.FolderId);
                engine.FolderCompleted += (s, e) => events.Add("FolderCompleted " + e.FolderId);
                engine.CustomMessage += (s, e) => events.Add("CustomMessage " + e.MessageCode);
                engine.Synchronize("token");
            }
        }

        [Fact]
        public void TasksOfBothSidesMeetAfterOneCallAndASecondCallAppliesNothing()
        {
            Mailbox(Task("Call the plumber", "Kitchen sink", "2024-06-03T00:00:00Z", new XElement("Complete", true), new XElement("DateCompleted", "2024-06-02T00:00:00Z")),
                Task("Pay rent", null, "2024-06-01T00:00:00Z"));
            TaskStore(GTask("g1", "Send the report", "Figures first", "2024-05-10T00:00:00.000Z"),
                GTask("g2", "Book the room", completed: "2024-05-03T14:30:00.000Z"),
                GTask("g3", "Pay rent", due: "2024-06-01T00:00:00.000Z"));

            Sync();

            var outlook = OutlookTasks();
            // The arriving "Pay rent" merged into the untracked local one instead of doubling.
            Assert.Equal(new[] { "Book the room", "Call the plumber", "Pay rent", "Send the report" }, outlook.Keys.OrderBy(k => k));
            // The task's due string loses its .000 fraction on the way into the mailbox.
            Assert.Equal(new[] { "Figures first", "2024-05-10T00:00:00Z" }, new[] { "Body", "DueDate" }.Select(p => (string)outlook["Send the report"].Element(p)));
            Assert.Equal(new[] { "true", "2024-05-03T14:30:00Z" }, new[] { "Complete", "DateCompleted" }.Select(p => (string)outlook["Book the room"].Element(p)));
            var google = GoogleTasks();
            Assert.Equal(outlook.Keys.OrderBy(k => k), google.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "Kitchen sink", "completed", "2024-06-02T00:00:00Z" },
                new[] { "notes", "status", "completed" }.Select(p => (string)google["Call the plumber"][p]));
            Assert.Equal("2024-06-03T00:00:00Z", (string)google["Call the plumber"]["due"]);

            Assert.Contains(events, e => e.StartsWith("Progress Downloading ") && e.EndsWith("%"));
            Assert.Contains(events, e => e.StartsWith("Progress Uploading ") && e.EndsWith("%"));
            // FolderCompleted comes last and exactly once, carrying the local folder's Id.
            Assert.Equal("FolderCompleted " + localId, events.Last());
            Assert.Single(events, e => e.StartsWith("FolderCompleted"));

            events.Clear();
            string mailboxText = File.ReadAllText(mailbox), storeText = File.ReadAllText(store);
            // With nothing changed since the first call, the second call raises no Progress event
            // and leaves both files byte-for-byte as they were.
            Sync();
            Assert.DoesNotContain(events, e => e.StartsWith("Progress"));
            Assert.Equal(mailboxText, File.ReadAllText(mailbox));
            Assert.Equal(storeText, File.ReadAllText(store));
        }

        [Fact]
        public void FilterKeepsOutPrivateExcludedAndOldTasks()
        {
            Mailbox(Task("Kept"), Task("Private", null, null, new XElement("Sensitivity", 2)),
                Task("Personal", null, null, new XElement("Categories", "Home,Personal")),
                new XElement("item", new XAttribute("class", "IPM.Task"), new XElement("Subject", "Old"),
                    new XElement("LastModificationTime", XmlDate(DateTime.UtcNow.AddDays(-10)))));
            TaskStore();
            // Personal is dropped because its categories include "Personal". Kept has no
            // categories at all and still syncs despite the empty string in the list. Old was
            // modified ten days ago, outside LastWeek.
            var filter = new Filter { DateFrom = DateFrom.LastWeek, ExcludedCategories = new[] { "", "Personal" } };

            Sync(filter);
            // The item named Private, which carries a Sensitivity element, is held back while
            // SyncPrivate is off.
            Assert.Equal(new[] { "Kept" }, GoogleTasks().Keys);

            filter.SyncPrivate = true;
            // Turning on SyncPrivate lets Private through on the next call, while Personal and Old
            // stay out.
            Sync(filter);
            Assert.Equal(new[] { "Kept", "Private" }, GoogleTasks().Keys.OrderBy(k => k));
        }

        [Fact]
        public void ChangeIsFoundByModificationTimeAndFlagsNotByContent()
        {
            Mailbox(Task("Call", "one"));
            TaskStore();
            Sync();

            // An edit that leaves the modification time and the flags as they were is not seen.
            var text = File.ReadAllText(mailbox);
            // Only the body changes here, with the modification time and flags untouched, so the
            // next Sync carries nothing across.
            File.WriteAllText(mailbox, text.Replace("<Body>one</Body>", "<Body>two, unseen</Body>"));
            Sync();
            Assert.Equal("one", (string)GoogleTasks()["Call"]["notes"]);

            // Adding a MessageFlags element changes the flags, so this Sync picks up the body
            // edited earlier.
            File.WriteAllText(mailbox, File.ReadAllText(mailbox).Replace("<Subject>Call</Subject>", "<Subject>Call</Subject><MessageFlags>1</MessageFlags>"));
            Sync();
            Assert.Equal("two, unseen", (string)GoogleTasks()["Call"]["notes"]);

            // On the task list's side the hash is the task's updated stamp.
            EditStore(tasks => { tasks[0]["notes"] = "three"; tasks[0]["updated"] = XmlDate(DateTime.UtcNow.AddMinutes(1)); });
            Sync();
            Assert.Equal("three", (string)OutlookTasks()["Call"].Element("Body"));
        }

        [Fact]
        public void WhenBothSidesChangedATheTaskListsVersionWinsOnBoth()
        {
            Mailbox(Task("Call", "one"));
            TaskStore();
            Sync();

            var item = OpenFolder().Items["Call"];
            item.Body = "from Outlook";
            item.Save();
            // Both sides change before the same call: the body saved through the item and the
            // notes edited in the list.
            EditStore(tasks => { tasks[0]["notes"] = "from the list"; tasks[0]["updated"] = XmlDate(DateTime.UtcNow.AddMinutes(1)); });
            Sync();

            Assert.Equal("from the list", (string)OutlookTasks()["Call"].Element("Body"));
            Assert.Equal("from the list", (string)GoogleTasks()["Call"]["notes"]);
        }

        [Fact]
        public void DeleteOnEitherSideDeletesOnTheOther()
        {
            Mailbox(Task("Local one"), Task("Local two"));
            TaskStore(GTask("g1", "Remote one"), GTask("g2", "Remote two"));
            Sync();

            OpenFolder().Items["Local one"].Delete();
            // The remote task is removed from the file outright, while the local one is deleted
            // through its RDO item.
            EditStore(tasks => tasks.Single(t => (string)t["id"] == "g2").Remove());
            Sync();

            Assert.Equal(new[] { "Local two", "Remote one" }, OutlookTasks().Keys.OrderBy(k => k));
            Assert.Equal(new[] { "Local two", "Remote one" }, GoogleTasks().Keys.OrderBy(k => k));
            // The Outlook-side delete reaches the list as an entry that stays in the file with
            // deleted set to true.
            Assert.Equal(true, (bool?)ReadStore()["lists"][0]["tasks"].Single(t => (string)t["title"] == "Local one")["deleted"]);
        }

        [Fact]
        public void AnUnknownTaskListIsReportedThroughError()
        {
            Mailbox(Task("Call"));
            TaskStore();

            Sync(list: "no-such-list");

            // CustomMessage events are set aside; what remains must be a single Error with the
            // local Id, with no Progress or FolderCompleted event.
            Assert.Equal(new[] { "Error " + localId }, events.Where(e => !e.StartsWith("CustomMessage")));
            // The mailbox side is left as it was when the list can't be found.
            Assert.Equal(new[] { "Call" }, OutlookTasks().Keys);
        }

        [Fact]
        public void FolderIsBackedUpThroughBackupManagerOnceEnoughChangesWereDownloaded()
        {
            // tests/App.config: <BackupManager MaxChangedItems="3" …/>. A folder without a count yet is backed up at once.
            Mailbox(Task("Call"));
            TaskStore();
            string storeId = OpenFolder().StoreID;
            Func<int> backups = () => BackupManager.Instance.GetFolderBackupFilesCount(Folder, storeId, 1033);

            Sync();
            Assert.Equal(1, backups());
            Assert.Contains("CustomMessage " + 0x67b, events);

            EditStore(tasks => { tasks.Add(GTask("g1", "One")); tasks.Add(GTask("g2", "Two")); });
            // Two downloaded tasks stay below the limit of three, so no new backup is taken.
            Sync();
            Assert.Equal(1, backups());

            EditStore(tasks => tasks.Add(GTask("g3", "Three")));
            Sync();
            // One more download makes three changes since the last backup, which triggers the
            // second one.
            Assert.Equal(2, backups());
            // The folder now holds Call plus the three downloaded tasks.
            Assert.Equal(4, OutlookTasks().Count);
        }
    }
}
