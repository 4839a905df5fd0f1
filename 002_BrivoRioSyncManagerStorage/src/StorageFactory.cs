using System.IO;
using NLog;

namespace BrivoRio.SyncManager.Storage
{
    /// <summary>
    /// The table factory.
    /// </summary>
    public abstract class StorageFactory
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Default constructor. Provides a base dir for keeping tables.
        /// </summary>
        /// <param name="baseDir">Base directory.</param>
        protected StorageFactory(string baseDir)
        {
            this.BaseDir = baseDir;
        }

        /// <summary>
        /// Gets a metadata storage path.
        /// </summary>
        /// <param name="group"> The group. </param>
        /// <param name="id"> The metadata type identificator. </param>
        /// <returns> A path to storage. </returns>
        public virtual string GetMetadaStoragePath(string group, string id)
        {
            // Metadata paths live under a "metadata" subfolder, unlike OpenKeyValueStorage, which
            // uses the base folder directly.
            var dataFolder = Path.Combine(BaseDir, "metadata");
            // A null or empty group puts the item directly in the base folder instead of a
            // subfolder.
            if (!string.IsNullOrEmpty(group))
            {
                dataFolder = Path.Combine(dataFolder, group);
            }

            // The folder is created here so the caller can create a file at the returned path
            // straight away.
            if (!Directory.Exists(dataFolder))
            {
                Log.Info("Creating directory {0}", dataFolder);
                Directory.CreateDirectory(dataFolder);
            }

            return Path.Combine(dataFolder, id);
        }

        /// <summary>
        /// Opens a new key value storage.
        /// </summary>
        /// <param name="group"> The group. </param>
        /// <param name="id"> The metadata id.</param>
        /// <param name="table"> The table name. </param>
        public virtual IKeyValueStorage OpenKeyValueStorage(string group, string id, string table)
        {
            Log.Debug("Opening KeyValueStorage is called group = '{0}', id = '{1}', table = '{2}'", group, id, table);
            
            // Groups map to subfolders of the base folder; each id becomes its own database file
            // inside that folder.
            var dataFolder = BaseDir;
            if (!string.IsNullOrEmpty(group))
            {
                dataFolder = Path.Combine(BaseDir, group);
            }

            if (!Directory.Exists(dataFolder))
            {
                Log.Debug("Creating directory {0}", dataFolder);
                Directory.CreateDirectory(dataFolder);
            }

            // The path passed on is a file path without the database extension; the SQLite storage
            // adds ".db" itself.
            return _OpenKeyValueStorage(table, Path.Combine(dataFolder, id));
        }

        protected string BaseDir { get; set; }

        protected abstract IKeyValueStorage _OpenKeyValueStorage(string table, string dataPath);
    }
}
