// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): one replica's item versions and knowledge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Synchronization.MetadataStorage
{
    public class ReplicaMetadata
    {
        private static readonly IComparer<SyncId> IdOrder = Comparer<SyncId>.Create(SyncId.Compare);
        private readonly SqlMetadataStore store;
        private readonly List<FieldSchema> fields;
        private readonly List<IndexSchema> indexes;
        private readonly Dictionary<SyncId, ItemMetadata> items = new Dictionary<SyncId, ItemMetadata>();
        private ulong tickCount;
        private SyncKnowledge knowledge;
        private ForgottenKnowledge forgotten;
        private SyncKnowledge enumeratedFor;
        private SyncId enumeratedUpTo;

        /// <summary>
        /// This constructor is internal here, and IdFormats is set apart from it. In the library
        /// ReplicaMetadata is abstract and comes from the store's InitializeReplicaMetadata, which
        /// also takes the id formats.
        /// </summary>
        internal ReplicaMetadata(SqlMetadataStore store, SyncId replicaId, IEnumerable<FieldSchema> fields, IEnumerable<IndexSchema> indexes)
        {
            this.store = store;
            ReplicaId = replicaId;
            this.fields = fields.ToList();
            this.indexes = indexes.ToList();
            knowledge = new SyncKnowledge();
            knowledge.KeyOf(replicaId);
            forgotten = knowledge.CopyTo(new ForgottenKnowledge());
            DeleteDetector = new DeleteDetector(items);
        }

        public DeleteDetector DeleteDetector { get; }

        internal SyncId ReplicaId { get; }

        internal SyncIdFormatGroup IdFormats { get; set; }

        public ulong GetNextTickCount()
        {
            tickCount++;
            store.Changed();
            return tickCount;
        }

        /// <summary>
        /// The stored knowledge; the replica knows its own changes up to the current tick.
        /// </summary>
        public SyncKnowledge GetKnowledge()
        {
            SyncKnowledge current = knowledge.CopyTo(new SyncKnowledge());
            current.SetLocalTick(tickCount);
            return current;
        }

        public ForgottenKnowledge GetForgottenKnowledge()
        {
            return forgotten.CopyTo(new ForgottenKnowledge());
        }

        public void SetKnowledge(SyncKnowledge syncKnowledge)
        {
            knowledge = syncKnowledge.CopyTo(new SyncKnowledge());
        }

        public void SetForgottenKnowledge(ForgottenKnowledge forgottenKnowledge)
        {
            forgotten = forgottenKnowledge.CopyTo(new ForgottenKnowledge());
        }

        public void SaveReplicaMetadata()
        {
            store.Changed();
        }

        public ItemMetadata CreateItemMetadata(SyncId globalId, SyncVersion creationVersion)
        {
            return new ItemMetadata(this, globalId, creationVersion);
        }

        public ItemMetadata FindItemMetadataById(SyncId globalId)
        {
            ItemMetadata item;
            return items.TryGetValue(globalId, out item) ? item.Copy() : null;
        }

        public ItemMetadata FindItemMetadataByUniqueIndexedField(string fieldName, object value)
        {
            if (!indexes.Any(i => i.IsUnique && i.Fields.Length == 1 && i.Fields[0] == fieldName))
            {
                throw new ArgumentException("No unique index on " + fieldName, "fieldName");
            }
            string text = value == null ? null : value.ToString();
            ItemMetadata item = items.Values.FirstOrDefault(m => m.GetStringField(fieldName) == text);
            return item == null ? null : item.Copy();
        }

        /// <summary>
        /// Stores the item; saving it also reports it live to the delete detector.
        /// </summary>
        public void SaveItemMetadata(ItemMetadata item)
        {
            foreach (IndexSchema index in indexes.Where(i => i.IsUnique))
            {
                if (items.Values.Any(m => m.GlobalId != item.GlobalId
                    && index.Fields.All(f => item.GetStringField(f) != null && item.GetStringField(f) == m.GetStringField(f))))
                {
                    throw new InvalidOperationException("Unique index on " + string.Join(", ", index.Fields) + " violated by item " + item.GlobalId);
                }
            }
            items[item.GlobalId] = item.Copy();
            DeleteDetector.ReportLiveItemById(item.GlobalId);
            store.Changed();
        }

        public void RemoveItemMetadata(IEnumerable<SyncId> globalIds)
        {
            foreach (SyncId id in globalIds)
            {
                items.Remove(id);
            }
            store.Changed();
        }

        /// <summary>
        /// Up to batchSize items, in id order, whose versions the destination does not know; a
        /// further call with the same knowledge goes on after the last item sent.
        /// </summary>
        public ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge)
        {
            SyncKnowledge own = GetKnowledge();
            if (!destinationKnowledge.Contains(forgotten))
            {
                return new ChangeBatch(own, GetForgottenKnowledge(), new List<ItemChange>(), true) { FullEnumerationNeeded = true };
            }
            bool resume = ReferenceEquals(destinationKnowledge, enumeratedFor);
            List<ItemMetadata> pending = items.Values
                .Where(m => !resume || SyncId.Compare(m.GlobalId, enumeratedUpTo) > 0)
                .Where(m => !destinationKnowledge.Contains(own.ReplicaOf(m.ChangeVersion), m.GlobalId, m.ChangeVersion.TickCount))
                .OrderBy(m => m.GlobalId, IdOrder)
                .ToList();
            bool last = pending.Count <= batchSize;
            List<ItemChange> changes = pending.Take((int)Math.Min(batchSize, int.MaxValue)).Select(m => m.ToChange(IdFormats, ReplicaId)).ToList();
            enumeratedFor = last ? null : destinationKnowledge;
            enumeratedUpTo = last ? null : changes[changes.Count - 1].ItemId;
            return new ChangeBatch(own, GetForgottenKnowledge(), changes, last);
        }

        public FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize, SyncId lowerEnumerationBound,
            SyncKnowledge knowledgeForDataRetrieval)
        {
            List<ItemMetadata> all = items.Values
                .Where(m => lowerEnumerationBound == null || SyncId.Compare(m.GlobalId, lowerEnumerationBound) >= 0)
                .OrderBy(m => m.GlobalId, IdOrder)
                .ToList();
            List<ItemChange> changes = all.Take((int)Math.Min(batchSize, int.MaxValue)).Select(m => m.ToChange(IdFormats, ReplicaId)).ToList();
            return new FullEnumerationChangeBatch(GetKnowledge(), GetForgottenKnowledge(), changes,
                all.Count > changes.Count ? all[changes.Count].GlobalId : null);
        }

        /// <summary>
        /// This replica's version of each item in the batch, UnknownItem where it has none.
        /// </summary>
        public IEnumerable<ItemChange> GetLocalVersions(ChangeBatch sourceChanges)
        {
            return sourceChanges.Changes.Select(c => items.ContainsKey(c.ItemId)
                ? items[c.ItemId].ToChange(IdFormats, ReplicaId)
                : new ItemChange(IdFormats, ReplicaId, c.ItemId, ChangeKind.UnknownItem, null, null)).ToList();
        }

        public IEnumerable<ItemChange> GetFullEnumerationLocalVersions(FullEnumerationChangeBatch sourceChanges)
        {
            return GetLocalVersions(sourceChanges);
        }

        internal void CheckField(string fieldName)
        {
            if (fields.All(f => f.Name != fieldName))
            {
                throw new ArgumentException("No custom field " + fieldName, "fieldName");
            }
        }

        /// <summary>
        /// This stub keeps replica metadata as XML. The library's SqlMetadataStore keeps it in a
        /// SQL Server Compact database.
        /// </summary>
        internal XElement ToXml()
        {
            return new XElement("replica", new XAttribute("id", ReplicaId), new XAttribute("tickCount", tickCount),
                fields.Select(f => new XElement("field", new XAttribute("name", f.Name), new XAttribute("type", f.Type.FullName),
                    new XAttribute("maxLength", f.MaxLength))),
                indexes.Select(i => new XElement("index", new XAttribute("fields", string.Join(",", i.Fields)), new XAttribute("unique", i.IsUnique))),
                knowledge.ToXml("knowledge"),
                forgotten.ToXml("forgottenKnowledge"),
                items.Values.Select(m => m.ToXml()));
        }

        internal void Load(XElement element)
        {
            tickCount = (ulong)element.Attribute("tickCount");
            fields.Clear();
            fields.AddRange(element.Elements("field").Select(f => new FieldSchema((string)f.Attribute("name"),
                Type.GetType((string)f.Attribute("type")), (uint)f.Attribute("maxLength"))));
            indexes.Clear();
            indexes.AddRange(element.Elements("index").Select(i => new IndexSchema(((string)i.Attribute("fields")).Split(','),
                (bool)i.Attribute("unique"))));
            knowledge = new SyncKnowledge().Load<SyncKnowledge>(element.Element("knowledge"));
            forgotten = new ForgottenKnowledge().Load<ForgottenKnowledge>(element.Element("forgottenKnowledge"));
            items.Clear();
            foreach (XElement item in element.Elements("item"))
            {
                ItemMetadata metadata = ItemMetadata.FromXml(this, item);
                items[metadata.GlobalId] = metadata;
            }
            enumeratedFor = null;
        }
    }

    /// <summary>
    /// Finds the live items that a scan did not report: they were deleted.
    /// </summary>
    public class DeleteDetector
    {
        private readonly Dictionary<SyncId, ItemMetadata> items;
        private readonly HashSet<SyncId> reported = new HashSet<SyncId>();

        internal DeleteDetector(Dictionary<SyncId, ItemMetadata> items)
        {
            this.items = items;
        }

        public void MarkAllItemsUnreported()
        {
            reported.Clear();
        }

        public void ReportLiveItemById(SyncId itemId)
        {
            reported.Add(itemId);
        }

        public IEnumerable<ItemMetadata> FindUnreportedItems()
        {
            return items.Values.Where(m => !m.IsDeleted && !reported.Contains(m.GlobalId)).Select(m => m.Copy()).ToList();
        }
    }
}
