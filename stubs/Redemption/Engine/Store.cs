// Redemption stand-in (Outlook's MAPI stores): a small store engine keeping each store (the profile's mailbox, every
// PST) in a readable XML file. The mailbox file is named by the environment variable OUTLOOK_MAILBOX; a PST is the same
// format at the path given to AddPSTStore. Every change is written back at once, and a file changed on disk is re-read.
//
// <store name="Mailbox - Ann" smtp="ann@example.com" account="Exchange">   account: POP3 IMAP HTTP Exchange MAPI LDAP Other PST
//   <pst path="/data/backup.pst"/>                          PST files attached to the profile (mailbox only)
//   <root> <folder name="OFBInfo"/> </root>                 folders beside the IPM root, under RootFolder
//   <folder name="Inbox" default="Inbox">                   the IPM root's folders; default: Inbox DeletedItems Drafts Tasks …
//     <item class="IPM.Note"><Subject>Hi</Subject><Body>…</Body></item>
//   </folder>
//   <folder name="Tasks" default="Tasks"> <item class="IPM.Task"><Subject>Call</Subject><DueDate>2024-05-01T00:00:00Z</DueDate></item> </folder>
//   <folder name="Unread" search="true"/>                   a search folder; class="IPF.Task" etc. sets a folder's item type
// </store>
// Item properties: elements named as in Tags' table (Subject, Body, DueDate, Categories, …), <prop tag="0x0E1F000B">false</prop>,
// or named <prop guid="{…}" name="…"|id="0x8104" type="0x0040">…</prop>; <attachment fileName="a.txt" position="0"/>;
// <recurrence type="1" interval="1" …/>. Times are UTC; PercentComplete is MAPI's fraction 0..1. Missing entryId, rootId
// and ipmRootId attributes are assigned and written back on first load; account defaults to PST.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace RedemptionStandIn
{
    /// <summary>The profile: its mailbox store and the PST stores attached to it (kept in the mailbox file).</summary>
    internal sealed class Profile
    {
        public readonly Store Mailbox;

        public Profile()
        {
            string path = Environment.GetEnvironmentVariable("OUTLOOK_MAILBOX");
            if (string.IsNullOrEmpty(path))
                throw new COMException("No profile: OUTLOOK_MAILBOX names no mailbox file", unchecked((int)0x80040111));
            Mailbox = Store.Open(path, null, false);
        }

        public List<Store> Stores
        {
            get
            {
                Mailbox.Refresh();
                var list = new List<Store> { Mailbox };
                list.AddRange(Mailbox.Attached.Where(File.Exists).Select(p => Store.Open(p, null, false)));
                return list;
            }
        }

        public Store AddPst(string path, string displayName)
        {
            var s = Store.Open(path, displayName, true);
            Mailbox.Refresh();
            if (!Mailbox.Attached.Contains(s.Path, StringComparer.OrdinalIgnoreCase))
            {
                Mailbox.Attached.Add(s.Path);
                Mailbox.Write();
            }
            return s;
        }

        public void Remove(Store s)
        {
            if (s == Mailbox)
                throw new InvalidOperationException("The profile's default store can't be removed");
            Mailbox.Refresh();
            if (Mailbox.Attached.RemoveAll(p => string.Equals(p, s.Path, StringComparison.OrdinalIgnoreCase)) > 0)
                Mailbox.Write();
        }

        public Store StoreFromId(string id)
        {
            return Stores.FirstOrDefault(s => Same(s.EntryID, id)) ?? throw Tags.NotFound("Store " + id);
        }

        IEnumerable<Folder> Folders(object storeId)
        {
            var stores = storeId is string s && s.Length > 0 ? new List<Store> { StoreFromId(s) } : Stores;
            return stores.SelectMany(st => st.Root.All());
        }

        public Folder FolderFromId(string id, object storeId)
        {
            return Folders(storeId).FirstOrDefault(f => Same(f.EntryID, id)) ?? throw Tags.NotFound("Folder " + id);
        }

        public Item ItemFromId(string id, object storeId)
        {
            return Folders(storeId).SelectMany(f => f.Items).FirstOrDefault(i => Same(i.EntryID, id)) ?? throw Tags.NotFound("Message " + id);
        }

        public Folder DefaultFolder(int type)
        {
            Mailbox.Refresh();
            return Mailbox.Root.All().FirstOrDefault(f => f.Default == type) ?? throw Tags.NotFound("Default folder " + type);
        }

        /// <summary>\store name\folder\subfolder, walked from the store's IPM root.</summary>
        public Folder FolderFromPath(string path)
        {
            string[] parts = (path ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            Folder f = parts.Length == 0 ? null : Stores.FirstOrDefault(s => string.Equals(s.Name, parts[0], StringComparison.OrdinalIgnoreCase))?.IpmRoot;
            for (int i = 1; f != null && i < parts.Length; i++)
                f = f.Child(parts[i]);
            return f ?? throw Tags.NotFound("Folder " + path);
        }

        public static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    }

    internal sealed class Store
    {
        static readonly Dictionary<string, Store> open = new Dictionary<string, Store>();
        static readonly string[] accounts = { "POP3", "IMAP", "HTTP", "Exchange", "MAPI", "LDAP", "Other", "PST" };
        public readonly string Path;
        public string EntryID, Name, Smtp;
        public int Account = 7;
        public Folder Root, IpmRoot;
        public readonly List<string> Attached = new List<string>();
        DateTime stamp;
        long length = -1;
        string text;

        Store(string path) { Path = path; }

        /// <summary>The one engine object per file; creates the file when missing and allowed.</summary>
        public static Store Open(string path, string displayName, bool create)
        {
            path = System.IO.Path.GetFullPath(path);
            lock (open)
            {
                bool exists = File.Exists(path);
                if (!exists && !create)
                    throw new FileNotFoundException("Store file not found", path);
                if (!open.TryGetValue(path, out Store s))
                    open[path] = s = new Store(path);
                if (exists)
                    s.Refresh();
                else
                    s.CreateNew(displayName);
                return s;
            }
        }

        void CreateNew(string displayName)
        {
            EntryID = Tags.NewId();
            Name = displayName ?? System.IO.Path.GetFileNameWithoutExtension(Path);
            Smtp = null;
            Account = 7;
            Attached.Clear();
            Root = new Folder(this, null, "Root");
            IpmRoot = new Folder(this, Root, "Top of Personal Folders");
            Root.Folders.Add(IpmRoot);
            IpmRoot.Folders.Add(new Folder(this, IpmRoot, "Deleted Items") { Default = 3 });
            Write();
        }

        public Folder FolderById(string id)
        {
            Refresh();
            return Root.All().FirstOrDefault(f => Profile.Same(f.EntryID, id)) ?? throw Tags.NotFound("Folder " + id);
        }

        /// <summary>Re-reads the file when it changed on disk since this engine last read or wrote it.</summary>
        public void Refresh()
        {
            lock (this)
            {
                var fi = new FileInfo(Path);
                if (!fi.Exists || (fi.LastWriteTimeUtc == stamp && fi.Length == length))
                    return;
                string t = File.ReadAllText(Path);
                stamp = fi.LastWriteTimeUtc;
                length = fi.Length;
                if (t == text)
                    return;
                text = t;
                if (Load(XElement.Parse(t, LoadOptions.PreserveWhitespace)))
                    Write();
            }
        }

        public void Write()
        {
            lock (this)
            {
                var e = new XElement("store", new XAttribute("name", Name), new XAttribute("entryId", EntryID),
                    Smtp == null ? null : new XAttribute("smtp", Smtp), new XAttribute("account", accounts[Account]),
                    new XAttribute("rootId", Root.EntryID), new XAttribute("ipmRootId", IpmRoot.EntryID), new XAttribute("ipmRootName", IpmRoot.Name),
                    Attached.Select(p => new XElement("pst", new XAttribute("path", p))),
                    Root.Folders.Count > 1 ? new XElement("root", Root.Folders.Where(f => f != IpmRoot).Select(ToXml)) : null,
                    IpmRoot.Folders.Select(ToXml));
                var sb = new StringBuilder();
                using (var w = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize }))
                    e.Save(w);
                text = sb.ToString();
                File.WriteAllText(Path, text);
                var fi = new FileInfo(Path);
                stamp = fi.LastWriteTimeUtc;
                length = fi.Length;
            }
        }

        static XElement ToXml(Folder f)
        {
            return new XElement("folder", new XAttribute("name", f.Name), new XAttribute("entryId", f.EntryID), new XAttribute("class", f.Class),
                f.Default != 0 ? new XAttribute("default", Folder.DefaultNames[f.Default]) : null, f.Search ? new XAttribute("search", true) : null,
                f.Folders.Select(ToXml), f.Items.Select(i => i.ToXml()));
        }

        /// <summary>Loads the file, keeping the engine objects of known EntryIDs (an item with unsaved edits keeps them).</summary>
        bool Load(XElement e)
        {
            var old = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (Root != null)
                foreach (var f in Root.All())
                {
                    old[f.EntryID] = f;
                    foreach (var i in f.Items)
                        old[i.EntryID] = i;
                }
            bool assigned = false;
            Func<XElement, string, string> id = (x, a) =>
            {
                string v = (string)x.Attribute(a);
                if (!string.IsNullOrEmpty(v))
                    return v;
                assigned = true;
                return Tags.NewId();
            };
            EntryID = id(e, "entryId");
            Name = (string)e.Attribute("name") ?? System.IO.Path.GetFileNameWithoutExtension(Path);
            Smtp = (string)e.Attribute("smtp");
            string account = (string)e.Attribute("account") ?? "PST";
            Account = Array.FindIndex(accounts, a => string.Equals(a, account, StringComparison.OrdinalIgnoreCase));
            if (Account < 0)
                throw new FormatException("Unknown account type " + account + " in " + Path);
            Attached.Clear();
            Attached.AddRange(e.Elements("pst").Select(x => (string)x.Attribute("path")));
            Root = Reuse(old, id(e, "rootId"), null, "Root");
            IpmRoot = Reuse(old, id(e, "ipmRootId"), Root, (string)e.Attribute("ipmRootName") ?? "Top of Personal Folders");
            Root.Folders.Add(IpmRoot);
            LoadChildren(Root, e.Element("root") ?? new XElement("root"), old, id);
            LoadChildren(IpmRoot, e, old, id);
            return assigned;
        }

        Folder Reuse(Dictionary<string, object> old, string entryId, Folder parent, string name)
        {
            var f = old.TryGetValue(entryId, out object o) && o is Folder of ? of : new Folder(this, parent, name);
            f.EntryID = entryId;
            f.Parent = parent;
            f.Name = name;
            f.Folders.Clear();
            f.Items.Clear();
            return f;
        }

        void LoadChildren(Folder parent, XElement x, Dictionary<string, object> old, Func<XElement, string, string> id)
        {
            foreach (var fx in x.Elements("folder"))
            {
                var f = Reuse(old, id(fx, "entryId"), parent, (string)fx.Attribute("name"));
                string def = (string)fx.Attribute("default");
                f.Default = def == null ? 0 : Array.FindIndex(Folder.DefaultNames, n => string.Equals(n, def, StringComparison.OrdinalIgnoreCase));
                if (f.Default < 0)
                    throw new FormatException("Unknown default folder " + def + " in " + Path);
                f.Class = (string)fx.Attribute("class") ?? Folder.ClassOf(f.Default);
                f.Search = (bool?)fx.Attribute("search") ?? false;
                parent.Folders.Add(f);
                LoadChildren(f, fx, old, id);
            }
            foreach (var ix in x.Elements("item"))
            {
                string entryId = id(ix, "entryId");
                var item = old.TryGetValue(entryId, out object o) && o is Item oi ? oi : new Item();
                item.EntryID = entryId;
                item.Folder = parent;
                if (!item.Dirty)
                    item.Read(ix);
                parent.Items.Add(item);
            }
        }
    }

    internal sealed class Folder
    {
        /// <summary>Default folder names in the file, indexed by rdoDefaultFolders value.</summary>
        public static readonly string[] DefaultNames = { null, null, null, "DeletedItems", "Outbox", "SentMail", "Inbox", null, null, "Calendar",
            "Contacts", "Journal", "Notes", "Tasks", null, null, "Drafts", null, null, "Conflicts", "SyncIssues", "LocalFailures", "ServerFailures", "Junk" };
        /// <summary>Container classes, indexed by the item type (rdoItemType) they hold.</summary>
        static readonly string[] classes = { "IPF.Note", "IPF.Appointment", "IPF.Contact", "IPF.Task", "IPF.Journal", "IPF.StickyNote" };
        public readonly Store Store;
        public Folder Parent;
        public string EntryID, Name, Class = "IPF.Note";
        public int Default;
        /// <summary>
        /// A search folder is only flagged here, so its items are just those the file lists; a real
        /// MAPI search folder gets its contents from its search criteria.
        /// </summary>
        public bool Search;
        public readonly List<Folder> Folders = new List<Folder>();
        public readonly List<Item> Items = new List<Item>();

        public Folder(Store store, Folder parent, string name)
        {
            Store = store;
            Parent = parent;
            Name = name;
            EntryID = Tags.NewId();
        }

        /// <summary>The container class of a folder made for an rdoDefaultFolders type.</summary>
        public static string ClassOf(int type)
        {
            switch (type)
            {
                case 9: return "IPF.Appointment";
                case 10: return "IPF.Contact";
                case 11: return "IPF.Journal";
                case 12: return "IPF.StickyNote";
                case 13: return "IPF.Task";
                default: return "IPF.Note";
            }
        }

        public string Path { get { return Parent == null || this == Store.IpmRoot ? "\\" + Store.Name : Parent.Path + "\\" + Name; } }
        public int DefaultItemType { get { return Math.Max(0, Array.IndexOf(classes, Class)); } }
        public string ItemClass { get { return Class == "IPF.Journal" ? "IPM.Activity" : "IPM." + classes[DefaultItemType].Substring(4); } }

        public IEnumerable<Folder> All()
        {
            yield return this;
            foreach (var f in Folders)
                foreach (var g in f.All())
                    yield return g;
        }

        public List<Folder> Children
        {
            get
            {
                Store.Refresh();
                return Folders.ToList();
            }
        }

        public Folder Child(string name)
        {
            return Children.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Folder Add(string name, int type)
        {
            if (Child(name) != null)
                throw new COMException("A folder named '" + name + "' already exists (MAPI_E_COLLISION)", unchecked((int)0x80040604));
            var f = new Folder(Store, this, name) { Class = ClassOf(type) };
            Folders.Add(f);
            Store.Write();
            return f;
        }

        public void Rename(string name)
        {
            Store.Refresh();
            Name = name;
            Store.Write();
        }

        public Folder CopyTo(Folder target)
        {
            target.Store.Refresh();
            var copy = Clone(target);
            target.Folders.Add(copy);
            target.Store.Write();
            return copy;
        }

        Folder Clone(Folder parent)
        {
            var c = new Folder(parent.Store, parent, Name) { Class = Class, Search = Search };
            c.Folders.AddRange(Folders.Select(f => f.Clone(c)));
            c.Items.AddRange(Items.Select(i => i.Clone(c)));
            return c;
        }

        public void MoveTo(Folder target)
        {
            if (target.Store != Store)
                CopyTo(target);
            Store.Refresh();
            Parent.Folders.Remove(this);
            if (target.Store == Store)
            {
                Parent = target;
                target.Folders.Add(this);
            }
            Store.Write();
        }

        public Item Find(string entryId)
        {
            Store.Refresh();
            return Items.FirstOrDefault(i => Profile.Same(i.EntryID, entryId));
        }

        /// <summary>Items.Find: only the "SELECT … FROM Folder WHERE EntryId = '…'" form.</summary>
        public Item FindSql(string sql)
        {
            // Redemption's Items.Find accepts any SQL-style condition on item properties, while
            // this stub takes only an EntryId equality and throws on anything else.
            var m = Regex.Match(sql, @"\bWHERE\s+EntryId\s*=\s*'((?:[^']|'')*)'\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new NotSupportedException("Find supports only SELECT … FROM Folder WHERE EntryId = '…': " + sql);
            return Find(m.Groups[1].Value.Replace("''", "'"));
        }

        /// <summary>A new item of the class (the folder's own by default), part of the folder only once saved.</summary>
        public Item NewItem(object messageClass)
        {
            var item = new Item { Folder = this };
            item[Tags.MessageClass] = messageClass as string ?? ItemClass;
            return item;
        }
    }

    internal sealed class Item
    {
        public Folder Folder;
        public string EntryID;
        public bool Dirty;
        public readonly Dictionary<int, object> Props = new Dictionary<int, object>();
        public readonly List<Attachment> Attachments = new List<Attachment>();
        public Recurrence Recurrence;

        public object this[int tag]
        {
            get { return Props.TryGetValue(Tags.Norm(tag), out object v) ? v : null; }
            set
            {
                object v = Tags.Coerce(tag, value);
                if (v == null)
                    Props.Remove(Tags.Norm(tag));
                else
                    Props[Tags.Norm(tag)] = v;
                Dirty = true;
            }
        }

        public bool Has(int tag) { return Props.Keys.Any(k => (k >> 16 & 0xFFFF) == (tag >> 16 & 0xFFFF)); }
        public string Str(int tag) { return this[tag] as string; }
        public int Int(int tag) { return this[tag] == null ? 0 : Convert.ToInt32(this[tag]); }
        public bool Bool(int tag) { return this[tag] is bool b && b; }
        /// <summary>Typed dates are local time; an absent date reads as 4501-01-01.</summary>
        public DateTime Date(int tag) { return this[tag] is DateTime d ? d.ToLocalTime() : Tags.None; }
        public void SetDate(int tag, DateTime d) { this[tag] = d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Local) : d; }
        public bool IsTask { get { return (Str(Tags.MessageClass) ?? "").StartsWith("IPM.Task", StringComparison.OrdinalIgnoreCase); } }
        /// <summary>
        /// This size is an estimate: two bytes per string character, a byte array's length, and
        /// eight for any other value. A real store reports PR_MESSAGE_SIZE, which also counts
        /// attachments and overhead.
        /// </summary>
        public int Size { get { return Props.Values.Sum(v => v is string s ? 2 * s.Length : v is byte[] b ? b.Length : 8); } }

        public void Save()
        {
            var store = Folder.Store;
            store.Refresh();
            this[Tags.LastModificationTime] = DateTime.UtcNow;
            if (EntryID == null)
            {
                EntryID = Tags.NewId();
                if (!Has(Tags.CreationTime))
                    this[Tags.CreationTime] = this[Tags.LastModificationTime];
                Folder.Items.Add(this);
            }
            Dirty = false;
            store.Write();
        }

        /// <summary>Removes a saved item from its folder; an unsaved one is simply dropped.</summary>
        public void Delete()
        {
            if (EntryID == null)
                return;
            Folder.Store.Refresh();
            Folder.Items.Remove(this);
            Folder.Store.Write();
        }

        public Item Clone(Folder folder)
        {
            var c = new Item { Folder = folder, EntryID = Tags.NewId() };
            CopyInto(c);
            c.Dirty = false;
            return c;
        }

        /// <summary>Copies properties, attachments and recurrence onto another (unsaved or open) item.</summary>
        public void CopyInto(Item target)
        {
            foreach (var p in Props)
                target.Props[p.Key] = p.Value;
            target.Attachments.Clear();
            target.Attachments.AddRange(Attachments.Select(a => a.Clone(target)));
            target.Recurrence = Recurrence?.Clone();
            target.Dirty = true;
        }

        /// <summary>Appends a copy with a new EntryID to the folder.</summary>
        public Item CopyTo(Folder target)
        {
            target.Store.Refresh();
            var c = Clone(target);
            target.Items.Add(c);
            target.Store.Write();
            return c;
        }

        public Item MoveTo(Folder target)
        {
            var source = Folder.Store;
            source.Refresh();
            Folder.Items.Remove(this);
            target.Store.Refresh();
            Folder = target;
            EntryID = Tags.NewId();
            target.Items.Add(this);
            source.Write();
            if (target.Store != source)
                target.Store.Write();
            return this;
        }

        public void Read(XElement x)
        {
            Props.Clear();
            Attachments.Clear();
            Recurrence = null;
            Props[Tags.MessageClass] = (string)x.Attribute("class") ?? "IPM.Note";
            foreach (var c in x.Elements())
            {
                string n = c.Name.LocalName;
                if (n == "attachment")
                    Attachments.Add(new Attachment { Owner = this, FileName = (string)c.Attribute("fileName"), Position = (int?)c.Attribute("position") ?? 0 });
                else if (n == "recurrence")
                    Recurrence = Recurrence.Read(c);
                else
                {
                    int tag = n != "prop" ? Tags.FriendlyTag(n)
                        : c.Attribute("tag") != null ? Hex((string)c.Attribute("tag"))
                        : Tags.Named((string)c.Attribute("guid"), (string)c.Attribute("name") ?? (object)Hex((string)c.Attribute("id")), Hex((string)c.Attribute("type")));
                    if (tag == 0)
                        throw new FormatException("Unknown item property <" + n + "> in " + Folder.Store.Path);
                    object v = Tags.Coerce(tag, c.Value);
                    if (v != null)
                        Props[Tags.Norm(tag)] = v;
                }
            }
        }

        static int Hex(string s)
        {
            return int.Parse(s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public XElement ToXml()
        {
            return new XElement("item", new XAttribute("entryId", EntryID), new XAttribute("class", Str(Tags.MessageClass) ?? "IPM.Note"),
                Props.Where(p => p.Key != Tags.MessageClass).Select(p => PropXml(p.Key, p.Value)),
                Attachments.Select(a => new XElement("attachment", new XAttribute("fileName", a.FileName ?? ""), new XAttribute("position", a.Position))),
                Recurrence?.ToXml());
        }

        static XElement PropXml(int tag, object v)
        {
            string name = Tags.FriendlyName(tag);
            if (name != null)
                return new XElement(name, Tags.Format(v));
            var named = Tags.NameOf(tag);
            if (named == null)
                return new XElement("prop", new XAttribute("tag", "0x" + tag.ToString("X8")), Tags.Format(v));
            return new XElement("prop", new XAttribute("guid", named.Value.Key),
                named.Value.Value is string s ? new XAttribute("name", s) : new XAttribute("id", "0x" + ((int)named.Value.Value).ToString("X4")),
                new XAttribute("type", "0x" + (tag & 0xFFFF).ToString("X4")), Tags.Format(v));
        }
    }

    /// <summary>
    /// This attachment holds only a file name and a position, while a real MAPI attachment also
    /// carries its content, size and display name.
    /// </summary>
    internal sealed class Attachment
    {
        public Item Owner;
        public string FileName;
        public int Position;

        public Attachment Clone(Item owner) { return new Attachment { Owner = owner, FileName = FileName, Position = Position }; }
    }

    /// <summary>A task's recurrence pattern (type: rdoRecurrenceType), kept as the attributes of &lt;recurrence&gt;.</summary>
    internal sealed class Recurrence
    {
        public int Type, Interval = 1, DayOfWeekMask, DayOfMonth, MonthOfYear, Instance, Occurrences, Duration;
        public bool NoEndDate = true, Regenerate;
        public DateTime PatternStartDate, PatternEndDate = Tags.None, StartTime, EndTime;
        public List<DateTime> Exceptions = new List<DateTime>();

        static IEnumerable<FieldInfo> Fields { get { return typeof(Recurrence).GetFields().Where(f => f.FieldType != typeof(List<DateTime>)); } }
        static string Attr(FieldInfo f) { return char.ToLowerInvariant(f.Name[0]) + f.Name.Substring(1); }
        static string Text(object v) { return v is DateTime d ? d.ToString("s") : Tags.Format(v); }

        public string Description
        {
            get
            {
                string[] units = { "day", "week", "month", "month", "", "year", "year" };
                return "Every " + Interval + " " + units[Type] + "(s) from " + PatternStartDate.ToString("d") + (NoEndDate ? "" : " until " + PatternEndDate.ToString("d"));
            }
        }

        public static Recurrence Read(XElement x)
        {
            var r = new Recurrence();
            foreach (var f in Fields)
                if (x.Attribute(Attr(f)) != null)
                    f.SetValue(r, Convert.ChangeType(x.Attribute(Attr(f)).Value, f.FieldType, CultureInfo.InvariantCulture));
            r.Exceptions.AddRange(x.Elements("exception").Select(e => DateTime.Parse((string)e.Attribute("date"), CultureInfo.InvariantCulture)));
            return r;
        }

        public XElement ToXml()
        {
            return new XElement("recurrence", Fields.Select(f => new XAttribute(Attr(f), Text(f.GetValue(this)))),
                Exceptions.Select(d => new XElement("exception", new XAttribute("date", Text(d)))));
        }

        public Recurrence Clone()
        {
            var r = (Recurrence)MemberwiseClone();
            r.Exceptions = new List<DateTime>(Exceptions);
            return r;
        }
    }
}
