// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): what a replica knows.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Synchronization
{
    /// <summary>
    /// The replica key map (key 0 = the owner) and, per replica, the highest tick seen; an item
    /// may carry its own clock (after a failed or partial apply) in place of the shared one.
    /// </summary>
    public class SyncKnowledge
    {
        internal readonly List<SyncId> Keys = new List<SyncId>();
        internal readonly Dictionary<SyncId, ulong> Scope = new Dictionary<SyncId, ulong>();
        internal readonly Dictionary<SyncId, Dictionary<SyncId, ulong>> Items = new Dictionary<SyncId, Dictionary<SyncId, ulong>>();

        /// <summary>
        /// This constructor is internal here. The library's SyncKnowledge has a public constructor
        /// that takes the id formats, the owning replica's id and a tick count.
        /// </summary>
        internal SyncKnowledge()
        {
        }

        internal uint KeyOf(SyncId replica)
        {
            int key = Keys.IndexOf(replica);
            if (key < 0)
            {
                Keys.Add(replica);
                key = Keys.Count - 1;
            }
            return (uint)key;
        }

        internal SyncId ReplicaOf(SyncVersion version)
        {
            return Keys[(int)version.ReplicaKey];
        }

        /// <summary>
        /// A version held in the key map of <paramref name="from"/>, in this knowledge's key map.
        /// </summary>
        internal SyncVersion Translate(SyncVersion version, SyncKnowledge from)
        {
            return version == null ? null : new SyncVersion(KeyOf(from.ReplicaOf(version)), version.TickCount);
        }

        internal Dictionary<SyncId, ulong> For(SyncId item)
        {
            Dictionary<SyncId, ulong> clock;
            return Items.TryGetValue(item, out clock) ? clock : Scope;
        }

        internal bool Contains(SyncId replica, SyncId item, ulong tick)
        {
            ulong seen;
            return For(item).TryGetValue(replica, out seen) && tick <= seen;
        }

        internal bool Contains(SyncKnowledge other)
        {
            return new[] { Scope }.Concat(Items.Values)
                .All(clock => other.Scope.All(p => clock.ContainsKey(p.Key) && clock[p.Key] >= p.Value));
        }

        internal T CopyTo<T>(T copy) where T : SyncKnowledge
        {
            copy.Keys.AddRange(Keys);
            foreach (var p in Scope)
            {
                copy.Scope[p.Key] = p.Value;
            }
            foreach (var p in Items)
            {
                copy.Items[p.Key] = new Dictionary<SyncId, ulong>(p.Value);
            }
            return copy;
        }

        internal void SetLocalTick(ulong tick)
        {
            foreach (var clock in new[] { Scope }.Concat(Items.Values))
            {
                clock[Keys[0]] = tick;
            }
        }

        /// <summary>
        /// Learns everything <paramref name="other"/> knows.
        /// </summary>
        internal void Merge(SyncKnowledge other)
        {
            foreach (SyncId replica in other.Keys)
            {
                KeyOf(replica);
            }
            var items = Items.Keys.Union(other.Items.Keys).ToDictionary(item => item, item => Max(For(item), other.For(item)));
            var scope = Max(Scope, other.Scope);
            Scope.Clear();
            Items.Clear();
            foreach (var p in scope)
            {
                Scope[p.Key] = p.Value;
            }
            foreach (var p in items.Where(p => !Same(p.Value, scope)))
            {
                Items[p.Key] = p.Value;
            }
        }

        /// <summary>
        /// The item is known only as far as <paramref name="before"/> knew it.
        /// </summary>
        internal void Exclude(SyncId item, SyncKnowledge before)
        {
            Items[item] = new Dictionary<SyncId, ulong>(before.For(item));
        }

        /// <summary>
        /// This knowledge for the given items only.
        /// </summary>
        internal SyncKnowledge Project(IEnumerable<SyncId> items)
        {
            var projection = new SyncKnowledge();
            projection.Keys.AddRange(Keys);
            foreach (SyncId item in items)
            {
                projection.Items[item] = new Dictionary<SyncId, ulong>(For(item));
            }
            return projection;
        }

        /// <summary>
        /// This stub writes knowledge as XML. The library's SyncKnowledge serializes to a byte
        /// array instead.
        /// </summary>
        internal XElement ToXml(string name)
        {
            return new XElement(name,
                Keys.Select(r => new XElement("replica", new XAttribute("id", r), new XAttribute("tick", Scope.ContainsKey(r) ? Scope[r] : 0))),
                Items.Select(p => new XElement("item", new XAttribute("id", p.Key),
                    p.Value.Select(c => new XElement("clock", new XAttribute("replica", c.Key), new XAttribute("tick", c.Value))))));
        }

        internal T Load<T>(XElement element) where T : SyncKnowledge
        {
            foreach (XElement replica in element.Elements("replica"))
            {
                SyncId id = SyncId.Parse((string)replica.Attribute("id"));
                KeyOf(id);
                if ((ulong)replica.Attribute("tick") > 0)
                {
                    Scope[id] = (ulong)replica.Attribute("tick");
                }
            }
            foreach (XElement item in element.Elements("item"))
            {
                Items[SyncId.Parse((string)item.Attribute("id"))] = item.Elements("clock")
                    .ToDictionary(c => SyncId.Parse((string)c.Attribute("replica")), c => (ulong)c.Attribute("tick"));
            }
            return (T)this;
        }

        private static Dictionary<SyncId, ulong> Max(Dictionary<SyncId, ulong> a, Dictionary<SyncId, ulong> b)
        {
            var max = new Dictionary<SyncId, ulong>(a);
            foreach (var p in b)
            {
                if (!max.ContainsKey(p.Key) || max[p.Key] < p.Value)
                {
                    max[p.Key] = p.Value;
                }
            }
            return max;
        }

        private static bool Same(Dictionary<SyncId, ulong> a, Dictionary<SyncId, ulong> b)
        {
            return a.Count == b.Count && a.All(p => b.ContainsKey(p.Key) && b[p.Key] == p.Value);
        }
    }

    /// <summary>
    /// The versions whose tombstones a replica has removed.
    /// </summary>
    public class ForgottenKnowledge : SyncKnowledge
    {
    }
}
