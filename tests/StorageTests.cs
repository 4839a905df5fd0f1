/*
 * Checks the SQLite-backed key-value store that the factory opens. A second write to a key
 * replaces the first, and the value survives reopening a file laid out as group/store.db. An
 * unknown key reads as false with a null value, and removal is unsupported. A null value is
 * refused with SQLiteException. Metadata paths are placed under a metadata folder whose parent
 * directory the factory creates. Each test uses its own GUID-named root, which Dispose removes
 * only if a test created it.
 */
using System;
using System.Data.SQLite;
using System.IO;
using BrivoRio.SyncManager.Storage.SQLite;
using Xunit;

namespace Tests
{
    public class StorageTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "kv-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void ValuesAreReplacedAndSurviveReopening()
        {
            var factory = new SQLiteStorageFactory(dir);
            using (var storage = factory.OpenKeyValueStorage("group", "store", "table"))
            {
                storage.AddOrUpdate("key", "first");
                // The second write to the same key replaces the first, which is why the reopened
                // store reads "second".
                storage.AddOrUpdate("key", "second");
            }
            Assert.True(File.Exists(Path.Combine(dir, "group", "store.db")));
            using (var storage = factory.OpenKeyValueStorage("group", "store", "table"))
            {
                Assert.True(storage.TryGet("key", out var value));
                Assert.Equal("second", value);
                Assert.False(storage.TryGet("missing", out value));
                Assert.Null(value);
                // TryRemove throws NotSupportedException instead of returning false.
                Assert.Throws<NotSupportedException>(() => storage.TryRemove("key"));
            }
        }

        [Fact]
        public void AWriteThatFailsAgainOnTheRecreatedFileThrows()
        {
            // The value column is NOT NULL, so this write fails on the old file and on the fresh one alike.
            using (var storage = new SQLiteStorageFactory(dir).OpenKeyValueStorage(null, "store", "table"))
                Assert.Throws<SQLiteException>(() => storage.AddOrUpdate("key", null));
        }

        [Fact]
        public void MetadataPathLivesUnderMetadataFolder()
        {
            var factory = new SQLiteStorageFactory(dir);
            var path = factory.GetMetadaStoragePath("group", "meta");
            Assert.Equal(Path.Combine(dir, "metadata", "group", "meta"), path);
            // Asking for the path creates its parent directory; the file itself need not exist.
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
            // With a null group, the group level is left out of the path.
            Assert.Equal(Path.Combine(dir, "metadata", "meta"), factory.GetMetadaStoragePath(null, "meta"));
        }
    }
}
