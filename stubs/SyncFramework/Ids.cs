// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): ids, versions and id formats.
using System;

namespace Microsoft.Synchronization
{
    /// <summary>
    /// A replica or item id; ids order by their bytes.
    /// </summary>
    public class SyncId
    {
        private readonly byte[] bytes;

        /// <summary>
        /// Only Guid ids exist in this stub, so every id holds 16 bytes and Compare reads them all.
        /// The library's SyncId also wraps byte arrays, numbers and strings.
        /// </summary>
        public SyncId(Guid id)
        {
            Guid = id;
            bytes = id.ToByteArray();
        }

        internal Guid Guid { get; }

        public override bool Equals(object obj)
        {
            var other = obj as SyncId;
            return other != null && other.Guid == Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return Guid.ToString();
        }

        internal static SyncId Parse(string text)
        {
            return string.IsNullOrEmpty(text) ? null : new SyncId(Guid.Parse(text));
        }

        internal static int Compare(SyncId a, SyncId b)
        {
            for (int i = 0; i < a.bytes.Length; i++)
            {
                if (a.bytes[i] != b.bytes[i])
                {
                    return a.bytes[i].CompareTo(b.bytes[i]);
                }
            }
            return 0;
        }

        public static bool operator ==(SyncId a, SyncId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(SyncId a, SyncId b)
        {
            return !(a == b);
        }

        public static bool operator >(SyncId a, SyncId b)
        {
            return Compare(a, b) > 0;
        }

        public static bool operator <(SyncId a, SyncId b)
        {
            return Compare(a, b) < 0;
        }
    }

    /// <summary>
    /// A version: the key of the replica that made it (0 = the replica itself, in the holder's key
    /// map) and that replica's tick.
    /// </summary>
    public class SyncVersion
    {
        public SyncVersion(uint replicaKey, ulong tickCount)
        {
            ReplicaKey = replicaKey;
            TickCount = tickCount;
        }

        internal uint ReplicaKey { get; }

        internal ulong TickCount { get; }

        public override string ToString()
        {
            return ReplicaKey + ":" + TickCount;
        }

        internal static SyncVersion Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            string[] parts = text.Split(':');
            return new SyncVersion(uint.Parse(parts[0]), ulong.Parse(parts[1]));
        }
    }

    public class SyncIdFormat
    {
        public bool IsVariableLength { get; set; }

        public ushort Length { get; set; }
    }

    public class SyncIdFormatGroup
    {
        public SyncIdFormat ItemIdFormat { get; } = new SyncIdFormat();

        public SyncIdFormat ReplicaIdFormat { get; } = new SyncIdFormat();
    }
}
