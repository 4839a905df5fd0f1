using System;
using System.Linq;
using JaldaRel.Sync2.Backup;
using Redemption;

// 004's example: a folder's changes are handed to BackupManager, one call per count given, which backs the folder
// up once they reach MaxChangedItems; then the folder's backups are counted and the restore dialog is opened.
// Usage: BackupSchedulerExample.exe <folder path, e.g. \Mailbox - Ann\Projects> <changes>... [--no-restore]
// OUTLOOK_MAILBOX names the mailbox file.
class Program
{
    const int English = 1033;

    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("Usage: BackupSchedulerExample.exe <folder path> <changes>... [--no-restore]");
            return 2;
        }
        // 004 expands %APPDATA% in its WorkingPath; Mono doesn't set that variable.
        if (Environment.GetEnvironmentVariable("APPDATA") == null)
            Environment.SetEnvironmentVariable("APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        var session = RedemptionLoader.new_RDOSession();
        session.Logon();
        // \<store>\<folder>\…: walked down from the IPM root, the Inbox's parent, of the default store.
        var path = args[0].Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        RDOFolder folder = path.Length > 1 && path[0] == session.Stores.DefaultStore.Name ? session.GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Parent : null;
        foreach (string name in path.Skip(1))
            folder = folder == null ? null : folder.Folders.Item(name);
        if (folder == null)
        {
            Console.WriteLine("No folder {0}", args[0]);
            return 1;
        }
        string entryId = folder.EntryID, storeId = folder.StoreID;
        session.Logoff();

        var manager = BackupManager.Instance;
        foreach (uint changes in args.Skip(1).Where(a => a != "--no-restore").Select(uint.Parse))
        {
            int before = manager.GetFolderBackupFilesCount(entryId, storeId, English);
            manager.BackupFolder(entryId, storeId, changes, English);
            int after = manager.GetFolderBackupFilesCount(entryId, storeId, English);
            Console.WriteLine("{0} change(s): {1} (backups {2} -> {3})", changes, after > before ? "backed up" : "no backup", before, after);
        }
        Console.WriteLine("Backups of {0}: {1}", args[0], manager.GetFolderBackupFilesCount(entryId, storeId, English));
        if (!args.Contains("--no-restore"))
            Console.WriteLine("Restore: {0}", manager.RestoreFolder(entryId, storeId, English) ? "done" : "not done");
        return 0;
    }
}
