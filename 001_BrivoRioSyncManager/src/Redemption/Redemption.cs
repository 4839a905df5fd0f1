/*
 * Declares numeric constants and a COM-imported interface for the Redemption namespace: comparison
 * operators, restriction kinds, a store collection interface, and recurrence and task-status
 * values. Every enum member has an explicit value, so members can be reordered without changing
 * their numbers. The interface's member order and dispatch IDs, by contrast, must match the COM
 * type it imports.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Redemption
{
    #region Enumerations

    /// <summary>
    /// Miscellaneous Property Relations
    /// </summary>
    [Guid("A6474D44-B18C-4A43-9A40-81C9BE0EB8C6")]
    public enum PropsRelop
    {
        RELOP_GE = 3,
        RELOP_GT = 2,
        RELOP_LE = 1,
        RELOP_LT = 0,
        RELOP_NE = 5,
        RELOP_RE = 6,
        RELOP_EQ = 4,
        RELOP_MEMBER_OF_DL = 0x64
    }

    /// <summary>
    /// Restriction Types
    /// </summary>
    [Guid("D73D6E97-1BA2-41A7-9476-879F7DB808C0")]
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
        RES_COMMENT = 10
    }
    #endregion

    #region Interfaces
    [ComImport]
    [Guid("8AE3D19C-C58A-4AF0-94D3-9255F3417E33")]
    [DefaultMember("_Item")]
    public interface iRDOStores : IEnumerable
    {
        /// <summary>
        /// Parameters marshalled as UnmanagedType.Struct cross into COM as VARIANTs, so Index and
        /// OpenFlags can carry any type the COM side accepts; OpenFlags may be omitted.
        /// </summary>
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RDOStore Item([In] [MarshalAs(UnmanagedType.Struct)] object Index, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object OpenFlags);
        RDOStore DefaultStore { [DispId(4)][return: MarshalAs(UnmanagedType.Interface)] get; [DispId(4)][param: In][param: MarshalAs(UnmanagedType.Interface)] set; }
        int Count { [DispId(2)]get; }
    }
    #endregion

    /// <summary>
    /// Available values for the recurrence type
    /// </summary>
    public enum rdoRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        /// <summary>
        /// No member has the value 4, so the numbering jumps from 3 to 5 here.
        /// </summary>
        olRecursYearly = 5,
        olRecursYearNth = 6
    }
    /// <summary>
    /// Available values for the taskStatus
    /// </summary>
    public enum rdoTaskStatus
    {
        olTaskNotStarted = 0,
        olTaskInProgress = 1,
        olTaskComplete = 2,
        olTaskWaiting = 3,
        olTaskDeferred = 4
    }
}
