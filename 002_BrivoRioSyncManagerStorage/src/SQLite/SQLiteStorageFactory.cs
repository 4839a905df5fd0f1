using System;
using NLog;

namespace BrivoRio.SyncManager.Storage.SQLite
{
    /// <summary>
    /// Creates SQLite tuples.
    /// </summary>
    public class SQLiteStorageFactory : StorageFactory
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="dataFolder">Folder provided for tuple's database.</param>
        public SQLiteStorageFactory(string dataFolder)
            : base(dataFolder)
        {
        }

        /// <summary>
        /// Opens table by name.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="dataPath"></param>
        /// <returns></returns>
        protected override IKeyValueStorage _OpenKeyValueStorage(string table, string dataPath)
        {
            // Failures while opening or creating the database are logged here and then rethrown
            // unchanged to the caller.
            try
            {
                return SQLiteKeyValueStorage.GetStorage(table, dataPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
        }
    }
}
