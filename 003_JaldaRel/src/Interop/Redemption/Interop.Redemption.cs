#pragma warning disable CS0108

namespace Interop.Redemption
{

    #region "IRDOSession"
    /// <summary>
    /// The Guid must match the native interface identifier exactly, or the cast fails. ComImport
    /// interfaces default to dual, so early-bound calls use vtable slots in declaration order, and
    /// reordering or inserting members changes which native slot is called.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("E54C5168-AA8C-405F-9C14-A4037302BD9D")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IRDOSession
    {

        /// <summary>
        /// Every parameter is an optional VARIANT (MarshalAs Struct), so C# callers may omit any of
        /// them. The compiler then passes Type.Missing, which reaches COM as a missing-argument
        /// VARIANT rather than as null.
        /// </summary>
        [System.Runtime.InteropServices.DispId(4)]
        void Logon(
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object ProfileName,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Password,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object ShowDialog,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object NewSession,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object ParentWindowHandle,
            [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object NoMail);

        /// <summary>
        /// Only a getter is declared, so assigning Stores is a compile error. The result arrives as
        /// an interface pointer and is wrapped in a runtime callable wrapper.
        /// </summary>
        Interop.Redemption.RDOStores Stores
        {
            [System.Runtime.InteropServices.DispId(6)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }


        /// <summary>
        /// The rdoDefaultFolders argument is marshaled as its integer value. An integer cast to the
        /// enum compiles even when no member has that value, and it is passed through unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DispId(7)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption.RDOFolder GetDefaultFolder([System.Runtime.InteropServices.In()] Interop.Redemption.rdoDefaultFolders FolderType);

        /// <summary>
        /// Only the message entry ID is required, and it is marshaled as a BSTR. The store entry ID
        /// and flags are optional VARIANTs that may be omitted.
        /// </summary>
        [System.Runtime.InteropServices.DispId(9)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption.RDOMail GetMessageFromID([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EntryIDMessage, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object EntryIDStore, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Flags);

        /// <summary>
        /// Same parameter shape as GetMessageFromID: a required BSTR entry ID plus optional store
        /// ID and flags, but the result is an RDOFolder.
        /// </summary>
        [System.Runtime.InteropServices.DispId(10)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption.RDOFolder GetFolderFromID([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EntryIDFolder, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object EntryIDStore, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Flags);

        Interop.Redemption.RDOAddressEntry CurrentUser
        {
            [System.Runtime.InteropServices.DispId(13)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        [System.Runtime.InteropServices.DispId(18)]
        void Logoff();

        /// <summary>
        /// Takes a single required BSTR path. Unlike the entry-ID lookups, it has no store or flags
        /// argument.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743830)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption.RDOFolder GetFolderFromPath([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FolderPath);

        /// <summary>
        /// All five arguments are optional VARIANTs. Flags is typed object, so a combined
        /// rdoPickFolderFlags value can be passed boxed, for example (int)(pffHideNewButton |
        /// pffNoSizing), which is 5.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1610743842)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption.RDOFolder PickFolder([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object SelectedFolder, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Caption, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object ParentWindow, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Flags, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object AllowedFolderType);

        /// <summary>
        /// The BSTR return is converted to a managed string by the marshaler, which then frees the
        /// native string.
        /// </summary>
        string Version
        {
            [System.Runtime.InteropServices.DispId(1610743843)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
    #endregion

    #region "IRDOStore"
    /// <summary>
    /// Extends _MAPIProp, so one cast to IRDOStore also exposes the inherited members through the
    /// same wrapper. The DispIds identify each member to IDispatch callers.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("1EDC0526-2A75-4DBC-B532-B3402B699B1B")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IRDOStore : Interop.Redemption._MAPIProp
    {

        Interop.Redemption.RDOFolder RootFolder
        {
            [System.Runtime.InteropServices.DispId(103)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }

        Interop.Redemption.RDOFolder IPMRootFolder
        {
            [System.Runtime.InteropServices.DispId(104)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }


        /// <summary>
        /// This string can be passed as the optional EntryIDStore VARIANT of GetMessageFromID,
        /// GetFolderFromID or GetStoreFromID, because object accepts a string.
        /// </summary>
        string EntryID
        {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        [System.Runtime.InteropServices.DispId(11)]
        void Remove();

        Interop.Redemption.RDOAccount StoreAccount
        {
            [System.Runtime.InteropServices.DispId(5012)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    #endregion


    #region "ITableFilter"
    /// <summary>
    /// SetKind takes a RestrictionKind and returns a _Restriction object to configure. Clear and
    /// Restrict take no arguments, so any filter state between these calls is held by the COM
    /// object and not in managed code.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("0B8EDB8D-4575-4942-9C34-55591E415909")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface ITableFilter
    {

        [System.Runtime.InteropServices.DispId(1)]
        void Clear();

        [System.Runtime.InteropServices.DispId(2)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption._Restriction SetKind([System.Runtime.InteropServices.In()] Interop.Redemption.RestrictionKind Kind);

        [System.Runtime.InteropServices.DispId(4)]
        void Restrict();
    }
    #endregion


    #region "IRestrictionAnd"
    /// <summary>
    /// Inherits both _IRestrictionCollection and _IRestriction. DefaultMember names _Item as the
    /// member that reflection and late-bound callers treat as the default.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Reflection.DefaultMember("_Item")]
    [System.Runtime.InteropServices.Guid("60E5F55E-236F-422D-A5F9-560F1778CCD4")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IRestrictionAnd : Interop.Redemption._IRestrictionCollection, Interop.Redemption._IRestriction
    {

        /// <summary>
        /// Takes a RestrictionKind and returns a _Restriction for that kind, which is then
        /// configured through its own interface, such as IRestrictionProperty.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption._Restriction Add([System.Runtime.InteropServices.In()] Interop.Redemption.RestrictionKind Kind);
    }
    #endregion


    #region "IRestrictionProperty"
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("3D177BA8-BF8C-45E2-8CA2-20ACA6269A68")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface IRestrictionProperty : Interop.Redemption._IRestriction
    {

        /// <summary>
        /// The getter and setter share DispId 10, as a COM property get/put pair does. The value
        /// crosses as the PropsRelop integer.
        /// </summary>
        Interop.Redemption.PropsRelop relop
        {
            [System.Runtime.InteropServices.DispId(10)]
            get;
            [System.Runtime.InteropServices.DispId(10)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// Declared as a signed 32-bit int, so a tag with the high bit set reads as negative. For
        /// example, 0x8000001F becomes -2147483617, and a hex constant of that size needs an
        /// unchecked cast to be assigned.
        /// </summary>
        int ulPropTag
        {
            [System.Runtime.InteropServices.DispId(2)]
            get;
            [System.Runtime.InteropServices.DispId(2)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }

        /// <summary>
        /// A VARIANT in both directions, so any boxed value the COM side accepts can be stored,
        /// such as a string or an int. It sits on the same object as ulPropTag and relop.
        /// </summary>
        object lpProp
        {
            [System.Runtime.InteropServices.DispId(3)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.InteropServices.DispId(3)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }

    }
    #endregion

    #region "iRDOStores"
    /// <summary>
    /// Extends IEnumerable, so foreach can walk the stores. DefaultMember marks _Item as the
    /// default member for late-bound callers.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Reflection.DefaultMember("_Item")]
    [System.Runtime.InteropServices.Guid("8AE3D19C-C58A-4AF0-94D3-9255F3417E33")]
    [System.Runtime.InteropServices.TypeIdentifier()]
    public interface iRDOStores : System.Collections.IEnumerable
    {

        /// <summary>
        /// Unlike most members here, DefaultStore is read-write. Both accessors use DispId 4, and
        /// the setter marshals the store as an interface pointer.
        /// </summary>
        Interop.Redemption.RDOStore DefaultStore
        {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
            [System.Runtime.InteropServices.DispId(4)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Path is a required BSTR. Format and DisplayName are optional VARIANTs, so either can be
        /// omitted or given a boxed value.
        /// </summary>
        [System.Runtime.InteropServices.DispId(5)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption.RDOPstStore AddPSTStore([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Path, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Format, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object DisplayName);

        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM. The custom marshaler turns the IEnumVARIANT
        /// returned by COM into a managed IEnumerator. The new modifier hides
        /// IEnumerable.GetEnumerator, so foreach over iRDOStores binds to this marshaled version.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// A required BSTR store entry ID plus an optional Flags VARIANT, returning the matching
        /// RDOStore.
        /// </summary>
        [System.Runtime.InteropServices.DispId(8)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Interop.Redemption.RDOStore GetStoreFromID([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EntryIDStore, [System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object Flags);
    }
    #endregion


    #region "rdoPickFolderFlags"
    /// <summary>
    /// The two TypeIdentifier arguments give the scope and full type name that make this enum
    /// equivalent to a same-named enum with that scope in another assembly. Each member is a
    /// distinct single bit (1, 2, 4, 8, 16), so members combine with |: pffHidePublicFoldersStore |
    /// pffShowStoresOnly is 8 + 16 = 24, and each bit can be tested back with &amp;.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Interop.Redemption.rdoPickFolderFlags")]
    public enum rdoPickFolderFlags
    {
        pffHideNewButton = 1,
        pffHideParentFolders = 2,
        pffNoSizing = 4,
        pffHidePublicFoldersStore = 8,
        pffShowStoresOnly = 16,
    }
    #endregion


    #region "PropsRelop"
    /// <summary>
    /// Declaration order differs from numeric order, and only the numbers cross into COM: LT 0, LE
    /// 1, GT 2, GE 3, EQ 4, NE 5, RE 6, with MEMBER_OF_DL set apart at 100. Renumbering a member
    /// changes the value sent through relop.
    /// </summary>
    [System.Runtime.InteropServices.Guid("A6474D44-B18C-4A43-9A40-81C9BE0EB8C6")]
    [System.Runtime.InteropServices.TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Interop.Redemption.PropsRelop")]
    public enum PropsRelop
    {
        RELOP_GE = 3,
        RELOP_GT = 2,
        RELOP_LE = 1,
        RELOP_LT = 0,
        RELOP_NE = 5,
        RELOP_RE = 6,
        RELOP_EQ = 4,
        RELOP_MEMBER_OF_DL = 100,
    }
    #endregion


    #region "RestrictionKind"
    /// <summary>
    /// Values run from 0 to 10 with none skipped, though they are listed out of numeric order.
    /// These are the values that ITableFilter.SetKind and IRestrictionAnd.Add accept.
    /// </summary>
    [System.Runtime.InteropServices.Guid("D73D6E97-1BA2-41A7-9476-879F7DB808C0")]
    [System.Runtime.InteropServices.TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Interop.Redemption.RestrictionKind")]
    public enum RestrictionKind
    {
        RES_AND = 0,
        RES_BITMASK = 6,
        RES_COMPAREPROPS = 5,
        RES_CONTENT = 3,
        RES_EXIST = 8,
        RES_NOT = 2,
        RES_OR = 1,
        RES_PROPERTY = 4,
        RES_SIZE = 7,
        RES_SUBRESTRICTION = 9,
        RES_COMMENT = 10,
    }
    #endregion


    #region "rdoAccountType"
    /// <summary>
    /// Consecutive values from 0 to 7. A value outside that range can still be made by a cast and
    /// has no name here.
    /// </summary>
    [System.Runtime.InteropServices.Guid("F8117341-8067-49BF-A2A9-E2DC371477E1")]
    [System.Runtime.InteropServices.TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Interop.Redemption.rdoAccountType")]
    public enum rdoAccountType
    {
        atPOP3 = 0,
        atIMAP = 1,
        atHTTP = 2,
        atExchange = 3,
        atMAPI = 4,
        atLDAP = 5,
        atOther = 6,
        atPST = 7,
    }
    #endregion


    #region "rdoStoreType"
    /// <summary>
    /// Numbering starts at 1, so default(rdoStoreType), which is 0, matches no member. An
    /// uninitialized field of this type holds that unnamed value.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Interop.Redemption.rdoStoreType")]
    public enum rdoStoreType
    {
        olStoreDefault = 1,
        olStoreUnicode = 2,
        olStoreANSI = 3,
    }
    #endregion


    #region "rdoDefaultFolders"
    /// <summary>
    /// Values are not contiguous: below 30, the values 0 to 2, 7, 8, 14, 15, 17, 24, 26 and 27 are
    /// absent. olPublicFoldersFavorites is 9029 even though it is declared before
    /// olFolderSuggestedContacts at 30, so code must not assume a range or step through the folders
    /// by incrementing.
    /// </summary>
    [System.Runtime.InteropServices.Guid("0710311C-A3F3-4CF1-9407-87439D38C544")]
    [System.Runtime.InteropServices.TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Interop.Redemption.rdoDefaultFolders")]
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
        olFolderDrafts = 16,
        olPublicFoldersAllPublicFolders = 18,
        olFolderConflicts = 19,
        olFolderSyncIssues = 20,
        olFolderLocalFailures = 21,
        olFolderServerFailures = 22,
        olFolderJunk = 23,
        olFolderRssSubscriptions = 25,
        olFolderToDo = 28,
        olFolderManagedEmail = 29,
        olPublicFoldersFavorites = 9029,
        olFolderSuggestedContacts = 30,
    }
    #endregion
}
