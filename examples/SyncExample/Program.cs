using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BrivoRio.SyncManager;
using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Google.Tasks;
using Redemption;

// 001's example: one two-way sync between an Outlook task folder and a Google task list, then both sides.
// Usage: SyncExample.exe <fsRoot> <local folder: EntryID or \store\folder path> <task list id>
// OUTLOOK_MAILBOX names the mailbox file, GOOGLE_TASKS_STORE the task store file.
class Program
{
    const string AccessToken = "example-token";

    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Usage: SyncExample.exe <fsRoot> <local folder EntryID or path> <task list id>");
            return 2;
        }
        // 004 expands %APPDATA% in its WorkingPath; Mono doesn't set that variable.
        if (Environment.GetEnvironmentVariable("APPDATA") == null)
            Environment.SetEnvironmentVariable("APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        var session = RedemptionLoader.new_RDOSession();
        session.Logon();
        RDOFolder folder = FindFolder(session, args[1]);
        // The replica ids must stay the same between runs, so the metadata under fsRoot carries over.
        var local = new SyncFolder { Id = IdOf(folder.StoreID + folder.EntryID).ToString(), EntryId = folder.EntryID, StoreId = folder.StoreID };
        var remote = new SyncFolder { Id = IdOf(args[2]).ToString(), EntryId = args[2] };

        bool failed = false;
        using (var engine = new SyncEngine(args[0]) { LocalFolder = local, RemoteFolder = remote, Filter = new Filter() })
        {
            engine.Progress += (s, e) => Console.WriteLine("Progress: {0}", e.Message);
            engine.Error += (s, e) => { failed = true; Console.WriteLine("Error: {0}", e.Message); };
            engine.FolderCompleted += (s, e) => Console.WriteLine("FolderCompleted: {0}", e.FolderId);
            engine.CustomMessage += (s, e) => Console.WriteLine("CustomMessage: 0x{0:x}", e.MessageCode);
            engine.Synchronize(AccessToken);
        }
        if (failed)
            return 1;

        Console.WriteLine("Outlook folder {0}:", folder.Name);
        foreach (RDOMail item in session.GetFolderFromID(local.EntryId, local.StoreId).Items)
        {
            var task = item as RDOTaskItem;
            if (task != null)
                Console.WriteLine("  {0} | {1} | due {2} | {3}", task.Subject, task.Body, Date(task.DueDate), task.Complete ? "completed" : "open");
        }
        Console.WriteLine("Task list {0}:", remote.EntryId);
        foreach (SyncTaskItem task in new GoogleTasksClient(remote.EntryId, Guid.Empty, null, AccessToken).FetchTasks())
            Console.WriteLine("  {0} | {1} | due {2} | {3}", task.Subject, task.Body, task.DueDate.HasValue ? Date(task.DueDate.Value) : "-", task.IsCompleted ? "completed" : "open");
        return 0;
    }

    static RDOFolder FindFolder(RDOSession session, string entryIdOrPath)
    {
        if (!entryIdOrPath.StartsWith("\\"))
            return session.GetFolderFromID(entryIdOrPath);
        // \<store>\<folder>\…: walked down from the IPM root, the default Tasks folder's parent.
        RDOFolder folder = session.GetDefaultFolder(rdoDefaultFolders.olFolderTasks).Parent;
        foreach (string name in entryIdOrPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            folder = folder.Folders.Item(name) ?? throw new ArgumentException("No folder " + entryIdOrPath);
        return folder;
    }

    static Guid IdOf(string text)
    {
        using (var md5 = MD5.Create())
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
    }

    static string Date(DateTime date)
    {
        return date.Year == 4501 ? "-" : date.ToUniversalTime().ToString("yyyy-MM-dd");
    }
}
