// Redemption stand-in (Outlook's MAPI stores): table restrictions and the Items view they narrow.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RedemptionStandIn
{
    /// <summary>A restriction node: RES_AND 0, RES_OR 1, RES_NOT 2, RES_CONTENT 3, RES_PROPERTY 4, RES_EXIST 8.</summary>
    internal sealed class Restriction
    {
        public readonly int Kind;
        public readonly List<Restriction> Children = new List<Restriction>();
        public int Relop, Tag, Fuzzy;
        public object Value;

        public Restriction(int kind) { Kind = kind; }

        public Restriction Add(int kind)
        {
            var r = new Restriction(kind);
            Children.Add(r);
            return r;
        }

        /// <summary>For RES_NOT: sets the one restriction it negates.</summary>
        public Restriction SetKind(int kind)
        {
            Children.Clear();
            return Add(kind);
        }

        public bool Match(Item item)
        {
            switch (Kind)
            {
                case 0: return Children.TrueForAll(c => c.Match(item));
                case 1: return Children.Exists(c => c.Match(item));
                case 2: return !Children.Single().Match(item);
                // Only string values are searched here, while MAPI content restrictions also apply
                // to binary properties.
                case 3: return MatchContent(item[Tag] as string, Tags.Coerce(Tag, Value) as string);
                case 4: return MatchProperty(item[Tag], Tags.Coerce(Tag, Value));
                case 8: return item.Has(Tag);
                // Compare-props, bitmask, size and sub-restrictions (kinds 5, 6, 7 and 9) throw
                // here, while MAPI evaluates them.
                default: throw new NotSupportedException("Restriction kind " + Kind + " is not supported");
            }
        }

        bool MatchContent(string s, string p)
        {
            if (s == null || p == null)
                return false;
            // FL_LOOSE (0x40000) is ignored here, while MAPI uses it for a looser comparison.
            var o = ((Fuzzy & 0x10000) != 0 ? CompareOptions.IgnoreCase : 0) | ((Fuzzy & 0x20000) != 0 ? CompareOptions.IgnoreNonSpace : 0);
            var ci = CultureInfo.InvariantCulture.CompareInfo;
            switch (Fuzzy & 0xFFFF)
            {
                case 1: return ci.IndexOf(s, p, o) >= 0;
                case 2: return ci.IsPrefix(s, p, o);
                default: return ci.Compare(s, p, o) == 0;
            }
        }

        bool MatchProperty(object a, object b)
        {
            if (a == null || b == null)
                return false;
            int c = a is string s ? string.Compare(s, (string)b, StringComparison.OrdinalIgnoreCase)
                : a is DateTime d ? d.CompareTo((DateTime)b) : Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            switch (Relop)
            {
                case 0: return c < 0;
                case 1: return c <= 0;
                case 2: return c > 0;
                case 3: return c >= 0;
                case 4: return c == 0;
                case 5: return c != 0;
                // RELOP_RE, value 6, throws here, while MAPI defines it as a regular-expression
                // match.
                default: throw new NotSupportedException("Relop " + Relop + " is not supported");
            }
        }
    }

    /// <summary>What one Items object shows: its folder's items, narrowed by the restriction applied with Restrict.</summary>
    internal sealed class ItemsView
    {
        public readonly Folder Folder;
        Restriction pending, applied;

        public ItemsView(Folder folder) { Folder = folder; }

        public List<Item> List
        {
            get
            {
                Folder.Store.Refresh();
                return applied == null ? Folder.Items.ToList() : Folder.Items.Where(applied.Match).ToList();
            }
        }

        /// <summary>1-based position, or the first item whose subject is the given text (null when none).</summary>
        public Item At(object index)
        {
            var list = List;
            if (index is string s)
                return list.FirstOrDefault(i => string.Equals(i.Str(Tags.Subject), s, StringComparison.OrdinalIgnoreCase));
            int n = Convert.ToInt32(index);
            if (n < 1 || n > list.Count)
                throw new ArgumentOutOfRangeException("index", n, "Items are numbered 1.." + list.Count);
            return list[n - 1];
        }

        public Restriction SetKind(int kind) { return pending = new Restriction(kind); }
        public void Clear() { pending = applied = null; }
        public void Restrict() { applied = pending; }

        /// <summary>Copies or moves the items named by EntryIDs (or item objects) to a folder.</summary>
        public void Transfer(object entryIds, Folder target, bool move)
        {
            foreach (object o in (System.Collections.IEnumerable)entryIds)
            {
                var item = o is string id ? Folder.Find(id) : (Item)((ICore)o).Core;
                if (item == null)
                    throw Tags.NotFound("Item " + o);
                if (move)
                    item.MoveTo(target);
                else
                    item.CopyTo(target);
            }
        }
    }
}
