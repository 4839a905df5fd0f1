/*
 * Wraps one SQLite database file as a string key/value store with a single table, kv, keyed by a
 * unique id. GetStorage constructs an instance whose constructor opens the connection and creates
 * the table and index if they are absent. Every read and write takes the same lock around the one
 * shared connection. When a write fails with a SQLite error, AddOrUpdate deletes the file, reopens
 * it empty and retries once before rethrowing.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using NLog;

namespace BrivoRio.SyncManager.Storage.SQLite
{
    /// <summary>
    /// A sqlite implementation of the key value storage.
    /// </summary>
    public sealed class SQLiteKeyValueStorage : IKeyValueStorage
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();
        
        readonly string dataPath;

        private SQLiteKeyValueStorage(string dataPath)
        {
            // Any extension on the given path is replaced, so "data/abc" and "data/abc.txt" both
            // become "data/abc.db".
            this.dataPath = Path.ChangeExtension(dataPath, ".db");
            InitializeStorage();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The connection is only null here if InitializeStorage failed after clearing it
            // during a recreate.
            if (dbConnection != null)
            {
                dbConnection.Close();
                dbConnection.Dispose();
            }
        }

        private SQLiteConnection dbConnection;

        /// <summary>
        /// Guards dbConnection, which AddOrUpdate may close and replace in the middle of a call, so
        /// readers must not use it at the same time.
        /// </summary>
        private readonly Object thisLock = new Object();

        /// <summary>
        /// Tries to get a value from the storage.
        /// </summary>
        /// <param name="id">Value's key.</param>
        /// <param name="value">Value.</param>
        /// <returns></returns>
        public bool TryGet(string id, out string value)
        {

            value = null;

            lock (thisLock)
            {
                using (var command = dbConnection.CreateCommand())
                {
                    command.CommandText = @"SELECT [value] FROM [kv] WHERE id = @ID;";
                    command.Parameters.AddWithValue("@ID", id);

                    // ExecuteScalar yields null when no row matches the id, which is reported as a
                    // miss with value left null.
                    var result = command.ExecuteScalar();
                    
                    if (result == null || result == DBNull.Value)
                        return false;
                    
                    value = (string)result;
                }
            }
            return true;
        }

        /// <summary>
        /// Tries to remove value by key.
        /// </summary>
        /// <param name="id">Value key.</param>
        /// <returns> True if succeed</returns>
        public bool TryRemove(string id)
        {
            lock (thisLock)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sets value by key. Replaces values if available.
        /// </summary>
        /// <param name="id">Value key.</param>
        /// <param name="value">Value.</param>
        public void AddOrUpdate(string id, string value)
        {
            lock (thisLock)
            {
                SQLiteCommand command;
                var recreate = false;
                // The loop runs at most twice: a first failure sets recreate and retries on a
                // fresh file, a second failure is logged and rethrown.
                do
                {
                    // Sqlite is very stable and don't cause commonly database corruptions, so this is just
                    // a workaround for very rare cases.
                    if (recreate)
                    {
                        InitializeStorage(true);
                    }
                    using (command = new SQLiteCommand())
                    {
                        // The command is bound to dbConnection on each pass, so after a recreate
                        // it uses the newly opened connection.
                        command.Connection = dbConnection;
                        // Because id is UNIQUE, SQLite's INSERT OR REPLACE deletes an existing row
                        // with the same id and inserts a new one, which also gives it a new
                        // row_id.
                        command.CommandText = @"INSERT OR REPLACE INTO [kv] ([id], [value])
                                            VALUES (@KeyId, @Value);";
                        command.Parameters.AddWithValue("@KeyId", id);
                        command.Parameters.AddWithValue("@Value", value);
                        
                        try
                        {
                            command.ExecuteNonQuery();
                            recreate = false;
                        }
                        catch (SQLiteException)
                        {
                            if (recreate)
                            {
                                Log.Error("Database {0} is corrupted. Please close sync2 and remove it", dataPath);
                                throw;
                            }
                            else
                            {
                                Log.Warn("Database {0} is corrupted, trying to recreate.", dataPath);
                            }
                            // Reached only on a first failure, so this turns false into true and
                            // the loop runs once more after recreating the file.
                            recreate = !recreate;
                        }
                    }
                } while (recreate);
            }
        }

        private void InitializeStorage(bool recreate = false)
        {
            var builder = new SQLiteConnectionStringBuilder
                              {
                                  DataSource = dataPath
                              };

            // Recreating discards all stored pairs, since the file is deleted and the table is
            // rebuilt empty.
            if (recreate)
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                    dbConnection = null;
                    GC.Collect();
                }
                // Tries the delete up to four times (i = 1..4), sleeping 100, 400, 900 and then
                // 1600 ms after each failure. If every attempt fails, the code still goes on to
                // open whatever file remains.
                for (int i = 1; i < 5; ++i)
                {
                    if (!File.Exists(builder.DataSource))
                        break;
                    try
                    {
                        File.Delete(builder.DataSource);
                    }
                    catch
                    {
                        Thread.Sleep(100 * i * i);
                        continue;
                    }
                    break;
                }
            }

            
            // Opening creates the .db file if it does not exist, which also covers the case where
            // the file was just deleted.
            dbConnection = new SQLiteConnection(builder.ConnectionString);
            dbConnection.Open();

            

            CreateTable();
        }
     
        /// <summary>
        /// The IF NOT EXISTS clauses let this run on an existing file without changing its data.
        /// </summary>
        private void CreateTable()
        {
            using (var trans = dbConnection.BeginTransaction())
            using (var command = dbConnection.CreateCommand())
            {
                command.Transaction = trans;
                try
                {
                    command.CommandText = @"
CREATE TABLE IF NOT EXISTS [kv] (
[row_id] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,
[id] NVARCHAR(250) UNIQUE NOT NULL,
[value] TEXT  NOT NULL
);";
                    command.ExecuteNonQuery();

                    command.CommandText = @"
CREATE UNIQUE INDEX IF NOT EXISTS [idx_kv] ON [kv](
[id]  DESC
);";
                    command.ExecuteNonQuery();
                    
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back and rethrows, so a schema failure propagates out of the
                    // constructor or out of the recreate step in AddOrUpdate.
                    Log.Error(ex);
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Every call opens a new connection to the file. The caller owns the returned instance and
        /// must Dispose it to close the connection.
        /// </summary>
        public static SQLiteKeyValueStorage GetStorage(string table, string dataPath)
        {
            return new SQLiteKeyValueStorage(dataPath);
        }
    }
}
