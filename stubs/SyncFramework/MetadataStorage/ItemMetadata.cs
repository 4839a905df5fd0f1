// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): one item's versions and custom fields.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Synchronization.MetadataStorage
{
    /// <summary>
    /// A copy of an item's metadata; changes are kept once it is saved.
    /// </summary>
    public class ItemMetadata
    {
        private readonly ReplicaMetadata replica;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private SyncId mergeWinnerId;

        internal ItemMetadata(ReplicaMetadata replica, SyncId globalId, SyncVersion creationVersion)
        {
            this.replica = replica;
            GlobalId = globalId;
            CreationVersion = creationVersion;
            ChangeVersion = creationVersion;
        }

        public SyncId GlobalId { get; }

        public SyncVersion CreationVersion { get; }

        public SyncVersion ChangeVersion { get; set; }

        public bool IsDeleted { get; private set; }

        public void MarkAsDeleted(SyncVersion deletionVersion)
        {
            IsDeleted = true;
            ChangeVersion = deletionVersion;
        }

        /// <summary>
        /// Only string values exist in this stub, and neither the field's declared type nor its
        /// maximum length is checked. The library's SetCustomField has an overload for each field
        /// type.
        /// </summary>
        public void SetCustomField(string fieldName, string value)
        {
            replica.CheckField(fieldName);
            values[fieldName] = value;
        }

        public string GetStringField(string fieldName)
        {
            replica.CheckField(fieldName);
            string value;
            return values.TryGetValue(fieldName, out value) ? value : null;
        }

        public SyncId GetMergeWinnerId()
        {
            return mergeWinnerId;
        }

        public void SetMergeWinnerIdOnDeletedItem(SyncId winnerId)
        {
            mergeWinnerId = winnerId;
        }

        internal ItemMetadata Copy()
        {
            var copy = new ItemMetadata(replica, GlobalId, CreationVersion)
            {
                ChangeVersion = ChangeVersion,
                IsDeleted = IsDeleted,
                mergeWinnerId = mergeWinnerId
            };
            foreach (var p in values)
            {
                copy.values[p.Key] = p.Value;
            }
            return copy;
        }

        internal ItemChange ToChange(SyncIdFormatGroup idFormats, SyncId replicaId)
        {
            return new ItemChange(idFormats, replicaId, GlobalId, IsDeleted ? ChangeKind.Deleted : ChangeKind.Update, CreationVersion, ChangeVersion)
            {
                MergeTombstoneWinnerId = mergeWinnerId
            };
        }

        internal XElement ToXml()
        {
            return new XElement("item", new XAttribute("id", GlobalId), new XAttribute("created", CreationVersion),
                new XAttribute("changed", ChangeVersion), new XAttribute("deleted", IsDeleted),
                mergeWinnerId == null ? null : new XAttribute("mergeWinner", mergeWinnerId),
                values.Select(p => new XElement("field", new XAttribute("name", p.Key), p.Value ?? (object)new XAttribute("null", true))));
        }

        internal static ItemMetadata FromXml(ReplicaMetadata replica, XElement element)
        {
            var item = new ItemMetadata(replica, SyncId.Parse((string)element.Attribute("id")), SyncVersion.Parse((string)element.Attribute("created")))
            {
                ChangeVersion = SyncVersion.Parse((string)element.Attribute("changed")),
                IsDeleted = (bool)element.Attribute("deleted"),
                mergeWinnerId = SyncId.Parse((string)element.Attribute("mergeWinner"))
            };
            foreach (XElement field in element.Elements("field"))
            {
                item.values[(string)field.Attribute("name")] = field.Attribute("null") != null ? null : field.Value;
            }
            return item;
        }
    }
}
