/*
 * Declares the COM interfaces for the Redemption library's folder, folder-collection,
 * item-collection, message and PST store objects that the backup provider calls. Each interface is
 * matched to its COM counterpart by its Guid, and each member by its DispId. Those attributes
 * decide which COM member a call reaches, not the C# names or the declaration order. Strings cross
 * as BSTRs, object parameters as VARIANTs, and coclass or interface results come back as COM
 * interface pointers.
 */
namespace Interop.Redemption
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;

    /// <summary>
    /// TypeIdentifier marks an embedded interop type that the runtime treats as equivalent to any
    /// other type with the same Guid. DefaultMember ties Name to DispId 0, the COM default
    /// property.
    /// </summary>
    [ComImport, DefaultMember("Name"), Guid("15B8597F-0A55-4361-AE8B-1F690BC61EE4"), TypeIdentifier]
    public interface IRDOFolder : _MAPIProp
    {
        string EntryID { [DispId(9)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// Name is read and written through the same DispId 0, once as a getter and once as a
        /// setter.
        /// </summary>
        string Name { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        RDOFolder Parent { [DispId(11)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        string StoreID { [DispId(12)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        RDOItems Items { [DispId(0x11)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        RDOFolders Folders { [DispId(0x12)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        RDOStore Store { [DispId(14)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        int DefaultItemType { [DispId(0x16)] get; }
    }

    [ComImport, DefaultMember("Name"), TypeIdentifier, Guid("4A34CF03-DB62-4D32-829A-B0079E16E28C")]
    public interface IRDOFolder2 : Interop.Redemption.IRDOFolder, _MAPIProp
    {
        /// <summary>
        /// Redeclares Store with the base interface's DispId 14. This hides the inherited member,
        /// so callers holding an IRDOFolder2 resolve Store here.
        /// </summary>
        RDOStore Store { [DispId(14)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// The provider splits FolderPath on backslashes to walk, or rebuild, the same chain of
        /// folders in another store.
        /// </summary>
        string FolderPath { [DispId(0x60040001)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, TypeIdentifier, Guid("E7707B13-1256-4BB0-A1AB-A59F1B6EEF9C")]
    public interface IRDOFolders : IEnumerable
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        Interop.Redemption.RDOFolder Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);
        /// <summary>
        /// The index is passed as a VARIANT, so it can be a position or a string;
        /// GetFolderBackupInfo passes a folder name.
        /// </summary>
        [IndexerName("_Item")]
        Interop.Redemption.RDOFolder this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("F8408EB8-6B65-4704-810C-29795E67C0DD"), TypeIdentifier]
    public interface IRDOItems : IEnumerable
    {
        int Count { [DispId(1)] get; }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        Interop.Redemption.RDOMail Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);
        /// <summary>
        /// SaveFolderToPST reads GetLast right after each CopyTo to learn the EntryID of the copy
        /// it just made.
        /// </summary>
        [DispId(6)] [return: MarshalAs(UnmanagedType.Interface)]
        Interop.Redemption.RDOMail GetLast();
        /// <summary>
        /// Item and the indexer both take a VARIANT index; the provider passes 1-based positions,
        /// counting up to Count.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(9)]
        Interop.Redemption.RDOMail Item([In, MarshalAs(UnmanagedType.Struct)] object Index);
        [IndexerName("_Item")]
        Interop.Redemption.RDOMail this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// MAPITable exposes the Filter that RestoreFolderFromPST restricts before it counts and
        /// moves items.
        /// </summary>
        Interop.Redemption.MAPITable MAPITable { [return: MarshalAs(UnmanagedType.Interface)] [DispId(13)] get; }
        /// <summary>
        /// The provider passes string arrays of EntryIDs as the first argument of both CopyMultiple
        /// and MoveMultiple.
        /// </summary>
        [DispId(0x6002001a)]
        void CopyMultiple([In, MarshalAs(UnmanagedType.Struct)] object EntryIdsOrArrayOfMessages, [In, MarshalAs(UnmanagedType.Interface)] Interop.Redemption.RDOFolder TargetFolder);
        [DispId(0x6002001b)]
        void MoveMultiple([In, MarshalAs(UnmanagedType.Struct)] object EntryIdsOrArrayOfMessages, [In, MarshalAs(UnmanagedType.Interface)] Interop.Redemption.RDOFolder TargetFolder);
    }

    [ComImport, TypeIdentifier, DefaultMember("Subject"), Guid("D85047E0-7767-4D48-86B6-28BDB5728ABB")]
    public interface IRDOMail : _MAPIProp
    {
        /// <summary>
        /// The destination is taken as a VARIANT; the provider passes a folder.
        /// </summary>
        [DispId(5)]
        void CopyTo([In, MarshalAs(UnmanagedType.Struct)] object DestObj);
        /// <summary>
        /// SaveFolderToPST calls Save after setting Subject and Body on a newly added item, and
        /// only then counts the folder's items.
        /// </summary>
        [DispId(6)]
        void Save();
        string EntryID { [DispId(0xc9)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        string Subject { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string Body { [DispId(11)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(11)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        int Size { [DispId(0x3e)] get; }
    }

    [ComImport, Guid("B78DFF17-ABA1-4DC6-8FBD-F9C17E82033F"), TypeIdentifier]
    public interface IRDOPstStore : Interop.Redemption.IRDOStore, _MAPIProp
    {
        /// <summary>
        /// SaveFolderToPST adds its OFBInfo settings folder directly under this RootFolder.
        /// </summary>
        RDOFolder RootFolder { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0x67)] get; }
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(8)]
        Interop.Redemption.RDOFolder GetFolderFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryID, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Flags);
        string EntryID { [DispId(9)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// The provider calls Remove in finally blocks to detach a PST it attached only for the
        /// length of one call.
        /// </summary>
        [DispId(11)]
        void Remove();
        /// <summary>
        /// ClosePST compares PstPath with a file's full name to find the store to remove.
        /// </summary>
        string PstPath { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x7d1)] get; }
    }
}
