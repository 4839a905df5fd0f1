// Redemption stand-in (Outlook's MAPI stores through the Redemption library): the Interop.Redemption types that 003's
// interface declarations name and don't declare; RDOSession's coclass is the stand-in's managed session (Session.cs).
using System.Runtime.InteropServices;

namespace Interop.Redemption
{
    [ComImport, Guid("E20E35CC-D9A7-477A-9B65-D738D0881EE6"), CoClass(typeof(RDOSessionClass))]
    public interface RDOSession : IRDOSession { }

    [ComImport, Guid("EAF7B8D7-7DF4-4E71-8D6F-4298FE212B6A")]
    public interface RDOStores : iRDOStores { }

    [ComImport, Guid("91F8E9D6-1720-423A-B1E0-422E92E1DEC9")]
    public interface RDOStore : IRDOStore { }

    [ComImport, Guid("7331619B-0BDD-416D-BD42-22B0391EA1A7")]
    public interface RDOPstStore : IRDOPstStore { }

    [ComImport, Guid("2A5C7F30-7E50-42D8-A156-9016C1471537")]
    public interface RDOFolder : IRDOFolder { }

    [ComImport, Guid("466C524C-F067-4A22-9873-F2A195373179")]
    public interface RDOFolder2 : IRDOFolder2 { }

    [ComImport, Guid("285B4A61-05AE-4033-AFB8-DE0443275D24")]
    public interface RDOSearchFolder : RDOFolder { }

    [ComImport, Guid("8D4A5D5B-5B8F-4F19-8C47-0A5C56665764")]
    public interface RDOFolders : IRDOFolders { }

    [ComImport, Guid("34EE19F8-4F16-4F0B-82C3-FB5B418E4713")]
    public interface RDOItems : IRDOItems { }

    [ComImport, Guid("18534431-F593-4B10-95E1-42111C49FDE0")]
    public interface RDOMail : IRDOMail { }

    /// <summary>
    /// Declares only SMTPAddress, while Redemption's RDOAddressEntry also carries members such as
    /// Name and Address; code that needs more from an address entry has nothing to call here.
    /// </summary>
    [ComImport, Guid("4DD949F5-6864-47B4-AD44-4B11DDBE1D57")]
    public interface RDOAddressEntry
    {
        string SMTPAddress { get; }
    }

    [ComImport, Guid("2A493CC6-ED90-425D-A87C-3EFFA57AEE57")]
    public interface RDOAccount
    {
        rdoAccountType AccountType { get; }
    }

    [ComImport, Guid("8E5C018E-BB17-4127-9905-590F5968B3EB")]
    public interface MAPITable
    {
        TableFilter Filter { get; }
    }

    [ComImport, Guid("707591EA-8D38-404C-AB9F-BE916F87F448")]
    public interface TableFilter : ITableFilter { }

    [ComImport, Guid("852AF5D7-A8D5-475A-9CD0-3B900FECF337")]
    public interface _MAPIProp { }

    [ComImport, Guid("959B76F9-9C1F-4585-84E2-7A75F2E5EE94")]
    public interface _Restriction { }

    [ComImport, Guid("46088A7E-5ABC-458B-AC39-E6E8229D0FDE")]
    public interface _IRestriction { }

    [ComImport, Guid("C8C77FAC-0781-4C7C-A982-D50A1191ED7B")]
    public interface _IRestrictionCollection { }
}
