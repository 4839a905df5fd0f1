// Redemption stand-in (Outlook's MAPI stores through the Redemption library): session, stores, folders, items and
// table restrictions of namespace Redemption as 001 calls them, over the shared store engine (Engine/Store.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RedemptionStandIn;
using Node = RedemptionStandIn.Restriction;

namespace Redemption
{
    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
        olFolderJournal = 11,
        olFolderNotes = 12,
        olFolderTasks = 13,
        olFolderDrafts = 16
    }

    public enum rdoItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7
    }

    [Flags]
    public enum ContentFuzzyLevel
    {
        FL_FULLSTRING = 0,
        FL_SUBSTRING = 1,
        FL_PREFIX = 2,
        FL_IGNORECASE = 0x10000,
        FL_IGNORENONSPACE = 0x20000,
        FL_LOOSE = 0x40000
    }

    public static class RedemptionLoader
    {
        /// <summary>
        /// Only constructs the managed session in this stub; Redemption's loader also loads the
        /// Redemption library itself without needing COM registration.
        /// </summary>
        public static RDOSession new_RDOSession() { return new RDOSession(); }
    }

    public class RDOSession
    {
        Profile profile;

        internal Profile Profile { get { return profile ?? throw new InvalidOperationException("The session is not logged on"); } }

        public void Logon(object ProfileName = null, object Password = null, object ShowDialog = null, object NewSession = null, object ParentWindowHandle = null, object NoMail = null)
        {
            // Every argument is ignored here, and each call builds a new Profile and drops any
            // earlier one, unlike Redemption, which logs on to the named MAPI profile.
            profile = new Profile();
        }

        public void Logoff() { profile = null; }

        public RDOStores Stores { get { return new RDOStores(this); } }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType) { return Wrap(Profile.DefaultFolder((int)FolderType)); }

        public RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null)
        {
            // Flags is ignored in this stub, while Redemption passes it on as the MAPI flags for
            // opening the folder.
            return Wrap(Profile.FolderFromId(EntryIDFolder, EntryIDStore));
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null)
        {
            // Flags is ignored in this stub, while Redemption passes it on as the MAPI flags for
            // opening the message.
            return RDOMail.Wrap(this, Profile.ItemFromId(EntryIDMessage, EntryIDStore));
        }

        internal RDOFolder Wrap(Folder f) { return f == null ? null : new RDOFolder(this, f); }
    }

    public class RDOStores : iRDOStores
    {
        readonly RDOSession session;

        internal RDOStores(RDOSession session) { this.session = session; }

        List<RDOStore> All { get { return session.Profile.Stores.Select(s => new RDOStore(s)).ToList(); } }

        /// <summary>1-based position or display name.</summary>
        public RDOStore Item(object Index, object OpenFlags = null)
        {
            return Index is string name ? All.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) : All[Convert.ToInt32(Index) - 1];
        }

        public RDOStore DefaultStore
        {
            get { return new RDOStore(session.Profile.Mailbox); }
            set { throw new NotSupportedException("The default store is the mailbox file named by OUTLOOK_MAILBOX"); }
        }

        public int Count { get { return session.Profile.Stores.Count; } }

        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }
    }

    public class RDOStore : ICore
    {
        readonly Store store;

        internal RDOStore(Store store) { this.store = store; }

        object ICore.Core { get { return store; } }
        public string EntryID { get { return store.EntryID; } }
        public string Name { get { return store.Name; } }
    }

    public interface IRDOFolder
    {
        string Name { get; set; }
        string EntryID { get; }
        string StoreID { get; }
        RDOFolder Parent { get; }
        RDOSession Session { get; }
        RDOItems Items { get; }
        RDOFolders Folders { get; }
        int DefaultItemType { get; }
        RDOFolder CopyTo(object DestinationFolder);
        void MoveTo(object DestinationFolder);
    }

    public class RDOFolder : IRDOFolder, ICore
    {
        readonly RDOSession session;
        readonly Folder folder;

        internal RDOFolder(RDOSession session, Folder folder)
        {
            this.session = session;
            this.folder = folder;
        }

        object ICore.Core { get { return folder; } }
        public string Name { get { return folder.Name; } set { folder.Rename(value); } }
        public string EntryID { get { return folder.EntryID; } }
        public string StoreID { get { return folder.Store.EntryID; } }
        public RDOFolder Parent { get { return session.Wrap(folder.Parent); } }
        public RDOSession Session { get { return session; } }
        public RDOItems Items { get { return new RDOItems(session, new ItemsView(folder)); } }
        public RDOFolders Folders { get { return new RDOFolders(session, folder); } }
        public int DefaultItemType { get { return folder.DefaultItemType; } }
        public RDOFolder CopyTo(object DestinationFolder) { return session.Wrap(folder.CopyTo(Core<Folder>(DestinationFolder))); }
        public void MoveTo(object DestinationFolder) { folder.MoveTo(Core<Folder>(DestinationFolder)); }

        internal static T Core<T>(object o) where T : class
        {
            return (o as ICore)?.Core as T ?? throw new ArgumentException("Expected a stand-in " + typeof(T).Name);
        }
    }

    public class RDOFolders : IEnumerable
    {
        readonly RDOSession session;
        readonly Folder folder;

        internal RDOFolders(RDOSession session, Folder folder)
        {
            this.session = session;
            this.folder = folder;
        }

        public int Count { get { return folder.Children.Count; } }

        /// <summary>By name (null when absent) or 1-based position.</summary>
        public RDOFolder Item(object Index)
        {
            return session.Wrap(Index is string name ? folder.Child(name) : folder.Children[Convert.ToInt32(Index) - 1]);
        }

        /// <summary>Type is an rdoDefaultFolders value that sets the new folder's item type.</summary>
        public RDOFolder Add(string Name, object Type = null)
        {
            return session.Wrap(folder.Add(Name, Type is IConvertible ? Convert.ToInt32(Type) : 0));
        }

        public IEnumerator GetEnumerator() { return folder.Children.Select(session.Wrap).GetEnumerator(); }
    }

    public interface IRDOItems : IEnumerable
    {
        int Count { get; }
        RDOMail Add(object Type = null);
        RDOMail Find(string Filter);
        RDOMail this[object Index] { get; }
        MAPITable MAPITable { get; }
    }

    public class RDOItems : IRDOItems
    {
        readonly RDOSession session;
        readonly ItemsView view;

        internal RDOItems(RDOSession session, ItemsView view)
        {
            this.session = session;
            this.view = view;
        }

        public int Count { get { return view.List.Count; } }
        public RDOMail Add(object Type = null) { return RDOMail.Wrap(session, view.Folder.NewItem(Type)); }
        public RDOMail Find(string Filter) { return RDOMail.Wrap(session, view.Folder.FindSql(Filter)); }
        public RDOMail this[object Index] { get { return RDOMail.Wrap(session, view.At(Index)); } }
        public MAPITable MAPITable { get { return new MAPITable(view); } }
        public IEnumerator GetEnumerator() { return view.List.Select(i => RDOMail.Wrap(session, i)).GetEnumerator(); }
    }

    public class MAPITable
    {
        readonly ItemsView view;

        internal MAPITable(ItemsView view) { this.view = view; }

        public TableFilter Filter { get { return new TableFilter(view); } }
    }

    /// <summary>Builds a restriction with SetKind; Restrict narrows the Items object the table came from.</summary>
    public class TableFilter
    {
        readonly ItemsView view;

        internal TableFilter(ItemsView view) { this.view = view; }

        public Restriction SetKind(RestrictionKind Kind) { return Restriction.Wrap(view.SetKind((int)Kind)); }
        public void Restrict() { view.Restrict(); }
    }

    public class Restriction
    {
        internal readonly Node Node;

        internal Restriction(Node node) { Node = node; }

        internal static Restriction Wrap(Node node)
        {
            switch (node.Kind)
            {
                case (int)RestrictionKind.RES_AND: return new RestrictionAnd(node);
                case (int)RestrictionKind.RES_NOT: return new RestrictionNot(node);
                case (int)RestrictionKind.RES_CONTENT: return new RestrictionContent(node);
                case (int)RestrictionKind.RES_PROPERTY: return new RestrictionProperty(node);
                case (int)RestrictionKind.RES_EXIST: return new RestrictionExist(node);
                default: return new Restriction(node);
            }
        }
    }

    public class RestrictionAnd : Restriction
    {
        internal RestrictionAnd(Node node) : base(node) { }

        public Restriction Add(RestrictionKind Kind) { return Wrap(Node.Add((int)Kind)); }
    }

    public class RestrictionNot : Restriction
    {
        internal RestrictionNot(Node node) : base(node) { }

        public Restriction SetKind(RestrictionKind Kind) { return Wrap(Node.SetKind((int)Kind)); }
    }

    public class RestrictionContent : Restriction
    {
        internal RestrictionContent(Node node) : base(node) { }

        public ContentFuzzyLevel ulFuzzyLevel { get { return (ContentFuzzyLevel)Node.Fuzzy; } set { Node.Fuzzy = (int)value; } }
        public int ulPropTag { get { return Node.Tag; } set { Node.Tag = value; } }
        public object lpProp { get { return Node.Value; } set { Node.Value = value; } }
    }

    public class RestrictionProperty : Restriction
    {
        internal RestrictionProperty(Node node) : base(node) { }

        public PropsRelop relop { get { return (PropsRelop)Node.Relop; } set { Node.Relop = (int)value; } }
        public int ulPropTag { get { return Node.Tag; } set { Node.Tag = value; } }
        public object lpProp { get { return Node.Value; } set { Node.Value = value; } }
    }

    public class RestrictionExist : Restriction
    {
        internal RestrictionExist(Node node) : base(node) { }

        public int ulPropTag { get { return Node.Tag; } set { Node.Tag = value; } }
    }
}
