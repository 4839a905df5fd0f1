// Redemption stand-in (Outlook's MAPI stores through the Redemption library): managed classes behind 003's
// Interop.Redemption interfaces, over the shared store engine (Engine/Store.cs); PickFolder is a plain list dialog.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RedemptionStandIn;

namespace Interop.Redemption
{
    internal sealed class RDOSessionClass : RDOSession
    {
        Profile profile;

        internal Profile Profile { get { return profile ?? throw new InvalidOperationException("The session is not logged on"); } }

        /// <summary>
        /// Every argument is ignored in this stub and each call starts a fresh profile, unlike
        /// Redemption, which logs on to the MAPI profile named by ProfileName and can show the
        /// profile picker when ShowDialog is true.
        /// </summary>
        public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMail)
        {
            profile = new Profile();
        }

        public void Logoff() { profile = null; }
        public RDOStores Stores { get { return new RDOStoresClass(this); } }
        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType) { return Wrap(Profile.DefaultFolder((int)FolderType)); }
        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore, object Flags) { return RDOMailClass.Wrap(Profile.ItemFromId(EntryIDMessage, EntryIDStore)); }
        public RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore, object Flags) { return Wrap(Profile.FolderFromId(EntryIDFolder, EntryIDStore)); }
        public RDOFolder GetFolderFromPath(string FolderPath) { return Wrap(Profile.FolderFromPath(FolderPath)); }
        /// <summary>
        /// Gives fixed text in this stub, unlike Redemption, which returns its own version number.
        /// </summary>
        public string Version { get { return "Redemption stand-in"; } }

        public RDOAddressEntry CurrentUser
        {
            get
            {
                Profile.Mailbox.Refresh();
                return new RDOAddressEntryClass(Profile.Mailbox.Smtp);
            }
        }

        /// <summary>Lists every folder path of the profile's stores; null when cancelled.</summary>
        public RDOFolder PickFolder(object SelectedFolder, object Caption, object ParentWindow, object Flags, object AllowedFolderType)
        {
            // SelectedFolder is ignored in this stub, so no folder starts out selected, unlike
            // Redemption, which opens its picker on that folder.
            var folders = Profile.Stores.SelectMany(s => s.IpmRoot.All()).ToList();
            using (var form = new Form { Text = Caption as string ?? "Select Folder", Width = 420, Height = 360, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListBox { Dock = DockStyle.Fill };
                list.Items.AddRange(folders.Select(f => (object)f.Path).ToArray());
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                buttons.Controls.AddRange(new Control[] { ok, cancel });
                form.Controls.AddRange(new Control[] { list, buttons });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (Flags is IConvertible && (Convert.ToInt32(Flags) & (int)rdoPickFolderFlags.pffNoSizing) != 0)
                    form.FormBorderStyle = FormBorderStyle.FixedDialog;
                list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
                return form.ShowDialog() == DialogResult.OK && list.SelectedIndex >= 0 ? Wrap(folders[list.SelectedIndex]) : null;
            }
        }

        internal RDOFolder Wrap(Folder f) { return f == null ? null : f.Search ? new RDOSearchFolderClass(this, f) : new RDOFolderClass(this, f); }

        internal static T Core<T>(object o) where T : class
        {
            return (o as ICore)?.Core as T ?? throw new ArgumentException("Expected a stand-in " + typeof(T).Name);
        }
    }

    internal sealed class RDOStoresClass : RDOStores
    {
        readonly RDOSessionClass session;

        internal RDOStoresClass(RDOSessionClass session) { this.session = session; }

        public RDOStore DefaultStore
        {
            get { return new RDOStoreClass(session, session.Profile.Mailbox); }
            set { throw new NotSupportedException("The default store is the mailbox file named by OUTLOOK_MAILBOX"); }
        }

        /// <summary>Opens the store file at Path (created when missing) and attaches it to the profile.</summary>
        public RDOPstStore AddPSTStore(string Path, object Format, object DisplayName)
        {
            // Format is ignored in this stub, unlike Redemption, where it chooses the file format
            // of a newly created store.
            return new RDOStoreClass(session, session.Profile.AddPst(Path, DisplayName as string));
        }

        public RDOStore GetStoreFromID(string EntryIDStore, object Flags) { return new RDOStoreClass(session, session.Profile.StoreFromId(EntryIDStore)); }
        public IEnumerator GetEnumerator() { return session.Profile.Stores.Select(s => new RDOStoreClass(session, s)).GetEnumerator(); }
    }

    /// <summary>Every store here is a file, so each is also an RDOPstStore.</summary>
    internal sealed class RDOStoreClass : RDOStore, RDOPstStore
    {
        readonly RDOSessionClass session;
        readonly Store store;

        internal RDOStoreClass(RDOSessionClass session, Store store)
        {
            this.session = session;
            this.store = store;
        }

        public string EntryID { get { return store.EntryID; } }
        public string PstPath { get { return store.Path; } }
        public RDOFolder RootFolder { get { return Refreshed(() => session.Wrap(store.Root)); } }
        public RDOFolder IPMRootFolder { get { return Refreshed(() => session.Wrap(store.IpmRoot)); } }
        public RDOAccount StoreAccount { get { return Refreshed(() => new RDOAccountClass((rdoAccountType)store.Account)); } }
        public RDOFolder GetFolderFromID(string EntryID, object Flags) { return session.Wrap(store.FolderById(EntryID)); }
        /// <summary>Detaches the store from the profile; the file stays.</summary>
        public void Remove() { session.Profile.Remove(store); }

        T Refreshed<T>(Func<T> get)
        {
            store.Refresh();
            return get();
        }
    }

    internal class RDOFolderClass : RDOFolder, RDOFolder2, ICore
    {
        readonly RDOSessionClass session;
        readonly Folder folder;

        internal RDOFolderClass(RDOSessionClass session, Folder folder)
        {
            this.session = session;
            this.folder = folder;
        }

        object ICore.Core { get { return folder; } }
        public string EntryID { get { return folder.EntryID; } }
        public string Name { get { return folder.Name; } set { folder.Rename(value); } }
        public RDOFolder Parent { get { return session.Wrap(folder.Parent); } }
        public string StoreID { get { return folder.Store.EntryID; } }
        public RDOItems Items { get { return new RDOItemsClass(new ItemsView(folder)); } }
        public RDOFolders Folders { get { return new RDOFoldersClass(session, folder); } }
        public RDOStore Store { get { return new RDOStoreClass(session, folder.Store); } }
        public int DefaultItemType { get { return folder.DefaultItemType; } }
        public string FolderPath { get { return folder.Path; } }
    }

    internal sealed class RDOSearchFolderClass : RDOFolderClass, RDOSearchFolder
    {
        internal RDOSearchFolderClass(RDOSessionClass session, Folder folder) : base(session, folder) { }
    }

    internal sealed class RDOFoldersClass : RDOFolders
    {
        readonly RDOSessionClass session;
        readonly Folder folder;

        internal RDOFoldersClass(RDOSessionClass session, Folder folder)
        {
            this.session = session;
            this.folder = folder;
        }

        /// <summary>Type is an rdoDefaultFolders value that sets the new folder's item type.</summary>
        public RDOFolder Add(string Name, object Type) { return session.Wrap(folder.Add(Name, Type is IConvertible ? Convert.ToInt32(Type) : 0)); }

        /// <summary>By name (null when absent) or 1-based position.</summary>
        public RDOFolder this[object Index]
        {
            get { return session.Wrap(Index is string name ? folder.Child(name) : folder.Children[Convert.ToInt32(Index) - 1]); }
        }

        public IEnumerator GetEnumerator() { return folder.Children.Select(session.Wrap).GetEnumerator(); }
    }

    internal sealed class RDOItemsClass : RDOItems
    {
        readonly ItemsView view;

        internal RDOItemsClass(ItemsView view) { this.view = view; }

        public int Count { get { return view.List.Count; } }
        public RDOMail Add(object Type) { return RDOMailClass.Wrap(view.Folder.NewItem(Type)); }
        public RDOMail GetLast() { return RDOMailClass.Wrap(view.List.LastOrDefault()); }
        /// <summary>1-based position, or the first item with that subject (null when none).</summary>
        public RDOMail Item(object Index) { return RDOMailClass.Wrap(view.At(Index)); }
        RDOMail IRDOItems.this[object Index] { get { return Item(Index); } }
        public MAPITable MAPITable { get { return new MAPITableClass(view); } }
        public void CopyMultiple(object EntryIdsOrArrayOfMessages, RDOFolder TargetFolder) { view.Transfer(EntryIdsOrArrayOfMessages, RDOSessionClass.Core<Folder>(TargetFolder), false); }
        public void MoveMultiple(object EntryIdsOrArrayOfMessages, RDOFolder TargetFolder) { view.Transfer(EntryIdsOrArrayOfMessages, RDOSessionClass.Core<Folder>(TargetFolder), true); }
        public IEnumerator GetEnumerator() { return view.List.Select(RDOMailClass.Wrap).GetEnumerator(); }
    }

    internal sealed class RDOMailClass : RDOMail, ICore
    {
        readonly Item item;

        RDOMailClass(Item item) { this.item = item; }

        internal static RDOMail Wrap(Item item) { return item == null ? null : new RDOMailClass(item); }

        object ICore.Core { get { return item; } }
        /// <summary>Empty until the item is saved.</summary>
        public string EntryID { get { return item.EntryID ?? ""; } }
        public string Subject { get { return item.Str(Tags.Subject) ?? ""; } set { item[Tags.Subject] = value; } }
        public string Body { get { return item.Str(Tags.Body) ?? ""; } set { item[Tags.Body] = value; } }
        public int Size { get { return item.Size; } }
        public void Save() { item.Save(); }

        /// <summary>To a folder: appends a copy there. To an item: copies this item's properties onto it.</summary>
        public void CopyTo(object DestObj)
        {
            if ((DestObj as ICore)?.Core is Item other)
                item.CopyInto(other);
            else
                item.CopyTo(RDOSessionClass.Core<Folder>(DestObj));
        }
    }

    internal sealed class MAPITableClass : MAPITable
    {
        readonly ItemsView view;

        internal MAPITableClass(ItemsView view) { this.view = view; }

        public TableFilter Filter { get { return new TableFilterClass(view); } }
    }

    /// <summary>Builds a restriction with SetKind; Restrict narrows the Items object the table came from.</summary>
    internal sealed class TableFilterClass : TableFilter
    {
        readonly ItemsView view;

        internal TableFilterClass(ItemsView view) { this.view = view; }

        public void Clear() { view.Clear(); }
        public _Restriction SetKind(RestrictionKind Kind) { return RestrictionClass.Wrap(view.SetKind((int)Kind)); }
        public void Restrict() { view.Restrict(); }
    }

    internal class RestrictionClass : _Restriction
    {
        protected readonly RedemptionStandIn.Restriction Node;

        protected RestrictionClass(RedemptionStandIn.Restriction node) { Node = node; }

        internal static _Restriction Wrap(RedemptionStandIn.Restriction node)
        {
            switch ((RestrictionKind)node.Kind)
            {
                case RestrictionKind.RES_AND: return new RestrictionAndClass(node);
                case RestrictionKind.RES_PROPERTY: return new RestrictionPropertyClass(node);
                default: return new RestrictionClass(node);
            }
        }
    }

    internal sealed class RestrictionAndClass : RestrictionClass, IRestrictionAnd
    {
        internal RestrictionAndClass(RedemptionStandIn.Restriction node) : base(node) { }

        public _Restriction Add(RestrictionKind Kind) { return Wrap(Node.Add((int)Kind)); }
    }

    internal sealed class RestrictionPropertyClass : RestrictionClass, IRestrictionProperty
    {
        internal RestrictionPropertyClass(RedemptionStandIn.Restriction node) : base(node) { }

        public PropsRelop relop { get { return (PropsRelop)Node.Relop; } set { Node.Relop = (int)value; } }
        public int ulPropTag { get { return Node.Tag; } set { Node.Tag = value; } }
        public object lpProp { get { return Node.Value; } set { Node.Value = value; } }
    }

    internal sealed class RDOAddressEntryClass : RDOAddressEntry
    {
        internal RDOAddressEntryClass(string smtp) { SMTPAddress = smtp; }

        public string SMTPAddress { get; }
    }

    internal sealed class RDOAccountClass : RDOAccount
    {
        internal RDOAccountClass(rdoAccountType type) { AccountType = type; }

        public rdoAccountType AccountType { get; }
    }
}
