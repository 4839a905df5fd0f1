// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): the metadata store, kept as an XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Synchronization.MetadataStorage
{
    /// <summary>
    /// The replicas' metadata in the file at the given path. Changes are written at once, or at
    /// commit inside a transaction; a rollback, or disposing with a transaction open, drops them.
    /// </summary>
    public class SqlMetadataStore : IDisposable
    {
        private readonly string path;
        private readonly List<ReplicaMetadata> replicas = new List<ReplicaMetadata>();
        private bool inTransaction;

        private SqlMetadataStore(string path)
        {
            this.path = path;
        }

        public static SqlMetadataStore CreateStore(string filename)
        {
            if (File.Exists(filename))
            {
                throw new IOException("The metadata store already exists: " + filename);
            }
            var store = new SqlMetadataStore(filename);
            store.Save();
            return store;
        }

        public static SqlMetadataStore OpenStore(string filename)
        {
            var store = new SqlMetadataStore(filename);
            store.Load();
            return store;
        }

        public void BeginTransaction()
        {
            inTransaction = true;
        }

        public void CommitTransaction()
        {
            inTransaction = false;
            Save();
        }

        public void RollbackTransaction()
        {
            inTransaction = false;
            Load();
        }

        public void Dispose()
        {
            inTransaction = false;
        }

        public ReplicaMetadata InitializeReplicaMetadata(SyncIdFormatGroup idFormats, SyncId replicaId,
            IEnumerable<FieldSchema> customItemFieldSchemas, IEnumerable<IndexSchema> customIndexedFieldSchemas)
        {
            if (replicas.Any(r => r.ReplicaId == replicaId))
            {
                throw new InvalidOperationException("The replica's metadata already exists: " + replicaId);
            }
            var replica = new ReplicaMetadata(this, replicaId, customItemFieldSchemas, customIndexedFieldSchemas) { IdFormats = idFormats };
            replicas.Add(replica);
            Changed();
            return replica;
        }

        public ReplicaMetadata GetReplicaMetadata(SyncIdFormatGroup idFormats, SyncId replicaId)
        {
            ReplicaMetadata replica = replicas.FirstOrDefault(r => r.ReplicaId == replicaId);
            if (replica == null)
            {
                throw new ReplicaMetadataNotFoundException("No metadata for replica " + replicaId);
            }
            replica.IdFormats = idFormats;
            return replica;
        }

        internal void Changed()
        {
            if (!inTransaction)
            {
                Save();
            }
        }

        private void Save()
        {
            string temporary = path + ".tmp";
            // This stub writes its replicas as an XML document, through a .tmp file moved into
            // place. The library's SqlMetadataStore keeps its metadata in a SQL Server Compact
            // database file instead.
            new XDocument(new XElement("metadataStore", replicas.Select(r => r.ToXml()))).Save(temporary);
            if (File.Exists(path))
            {
                File.Replace(temporary, path, null);
            }
            else
            {
                File.Move(temporary, path);
            }
        }

        private void Load()
        {
            List<XElement> elements = XDocument.Load(path).Root.Elements("replica").ToList();
            replicas.RemoveAll(r => elements.All(e => SyncId.Parse((string)e.Attribute("id")) != r.ReplicaId));
            foreach (XElement element in elements)
            {
                SyncId id = SyncId.Parse((string)element.Attribute("id"));
                ReplicaMetadata replica = replicas.FirstOrDefault(r => r.ReplicaId == id);
                if (replica == null)
                {
                    replica = new ReplicaMetadata(this, id, Enumerable.Empty<FieldSchema>(), Enumerable.Empty<IndexSchema>());
                    replicas.Add(replica);
                }
                replica.Load(element);
            }
        }
    }

    public class ReplicaMetadataNotFoundException : Exception
    {
        public ReplicaMetadataNotFoundException(string message)
            : base(message)
        {
        }
    }

    public class FieldSchema
    {
        public FieldSchema(string name, Type type, uint maxLengthInBytes)
        {
            Name = name;
            Type = type;
            MaxLength = maxLengthInBytes;
        }

        internal string Name { get; }

        internal Type Type { get; }

        internal uint MaxLength { get; }
    }

    public class IndexSchema
    {
        public IndexSchema(string[] fields, bool isUnique)
        {
            Fields = fields;
            IsUnique = isUnique;
        }

        internal string[] Fields { get; }

        internal bool IsUnique { get; }
    }
}
