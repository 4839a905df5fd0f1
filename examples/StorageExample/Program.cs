using System;
using BrivoRio.SyncManager.Storage.SQLite;

// 002's example: stores a value (twice under one key), reopens the storage and reads it back.
// Usage: StorageExample.exe <folder> <key> <value> [<missing key>]
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Usage: StorageExample.exe <folder> <key> <value> [<missing key>]");
            return 2;
        }
        var factory = new SQLiteStorageFactory(args[0]);
        using (var storage = factory.OpenKeyValueStorage("example", "values", "kv"))
        {
            storage.AddOrUpdate(args[1], "placeholder");
            storage.AddOrUpdate(args[1], args[2]);
        }
        using (var storage = factory.OpenKeyValueStorage("example", "values", "kv"))
        {
            string value;
            Console.WriteLine("{0} = {1}", args[1], storage.TryGet(args[1], out value) ? value : "(missing)");
            if (args.Length > 3)
                Console.WriteLine("{0} = {1}", args[3], storage.TryGet(args[3], out value) ? value : "(missing)");
        }
        return 0;
    }
}
