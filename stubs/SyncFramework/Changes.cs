// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): changes, batches and the applier's target.
using System;
using System.Collections.Generic;

namespace Microsoft.Synchronization
{
    public enum ChangeKind
    {
        Update,
        Deleted,
        UnknownItem,
        Ghost
    }

    public enum SaveChangeAction
    {
        Create,
        UpdateVersionOnly,
        UpdateVersionAndData,
        UpdateVersionAndMergeData,
        DeleteAndStoreTombstone,
        DeleteAndRemoveTombstone,
        ChangeIdUpdateVersionAndMergeData,
        ChangeIdUpdateVersionAndSaveData,
        StoreMergeTombstone
    }

    public enum ConflictResolutionPolicy
    {
        ApplicationDefined,
        DestinationWins,
        SourceWins
    }

    public enum CollisionConflictResolutionPolicy
    {
        ApplicationDefined
    }

    public enum ConstraintConflictReason
    {
        Collision
    }

    public class ItemChange
    {
        /// <summary>
        /// The id formats and replica id are ignored in this stub, so no id is checked against its
        /// format; the library's ItemChange does check them.
        /// </summary>
        public ItemChange(SyncIdFormatGroup idFormats, SyncId replicaId, SyncId itemId, ChangeKind changeKind,
            SyncVersion creationVersion, SyncVersion changeVersion)
        {
            ItemId = itemId;
            ChangeKind = changeKind;
            CreationVersion = creationVersion;
            ChangeVersion = changeVersion;
        }

        public SyncId ItemId { get; }

        public ChangeKind ChangeKind { get; }

        public SyncVersion CreationVersion { get; }

        public SyncVersion ChangeVersion { get; }

        /// <summary>
        /// For the tombstone of an id that lost a merge: the id that won.
        /// </summary>
        public SyncId MergeTombstoneWinnerId { get; internal set; }
    }

    /// <summary>
    /// Changes the destination does not know, with the source's knowledge at the time.
    /// </summary>
    public class ChangeBatch
    {
        /// <summary>
        /// Here a batch is built complete through an internal constructor. The library's
        /// ChangeBatch has a public constructor and is filled by adding changes in ordered groups.
        /// </summary>
        internal ChangeBatch(SyncKnowledge sourceKnowledge, ForgottenKnowledge sourceForgotten, List<ItemChange> changes, bool isLastBatch)
        {
            SourceKnowledge = sourceKnowledge;
            SourceForgotten = sourceForgotten;
            Changes = changes;
            IsLastBatch = isLastBatch;
        }

        public uint BatchWorkEstimate
        {
            get { return (uint)Changes.Count; }
        }

        internal SyncKnowledge SourceKnowledge { get; }

        internal ForgottenKnowledge SourceForgotten { get; }

        internal List<ItemChange> Changes { get; }

        internal bool IsLastBatch { get; }

        internal bool FullEnumerationNeeded { get; set; }
    }

    /// <summary>
    /// Every item from a lower bound on, for a destination that missed forgotten tombstones.
    /// </summary>
    public class FullEnumerationChangeBatch : ChangeBatch
    {
        internal FullEnumerationChangeBatch(SyncKnowledge sourceKnowledge, ForgottenKnowledge sourceForgotten, List<ItemChange> changes, SyncId next)
            : base(sourceKnowledge, sourceForgotten, changes, next == null)
        {
            Next = next;
        }

        internal SyncId Next { get; }
    }

    public class LoadChangeContext
    {
        internal LoadChangeContext(ItemChange itemChange)
        {
            ItemChange = itemChange;
        }

        public ItemChange ItemChange { get; }
    }

    public class SaveChangeContext
    {
        internal SaveChangeContext(object changeData)
        {
            ChangeData = changeData;
        }

        public object ChangeData { get; }

        /// <summary>
        /// Set only when a constraint conflict is merged; no caller reports one.
        /// </summary>
        public ItemChange WinnerChange { get; }

        public SyncId ConflictingItemId { get; }

        internal RecoverableErrorData Error { get; private set; }

        /// <summary>
        /// The change is not applied: the destination does not learn it, so it comes again.
        /// </summary>
        public void RecordRecoverableErrorForItem(RecoverableErrorData recoverableErrorData)
        {
            Error = recoverableErrorData;
        }
    }

    public class SaveChangeWithChangeUnitsContext
    {
        private SaveChangeWithChangeUnitsContext()
        {
        }
    }

    public class RecoverableErrorData
    {
        public RecoverableErrorData(Exception exception, string itemDisplayName, string errorDescription)
        {
            Exception = exception;
            ItemDisplayName = itemDisplayName;
            ErrorDescription = errorDescription;
        }

        internal Exception Exception { get; }

        internal string ItemDisplayName { get; }

        internal string ErrorDescription { get; }
    }

    public interface IChangeDataRetriever
    {
        object LoadChangeData(LoadChangeContext loadChangeContext);
    }

    public interface INotifyingChangeApplierTarget
    {
        IChangeDataRetriever GetDataRetriever();

        void SaveItemChange(SaveChangeAction saveChangeAction, ItemChange change, SaveChangeContext context);

        void StoreKnowledgeForScope(SyncKnowledge knowledge, ForgottenKnowledge forgottenKnowledge);

        bool TryGetDestinationVersion(ItemChange sourceChange, out ItemChange destinationVersion);
    }

    public interface INotifyingChangeApplierTarget2 : INotifyingChangeApplierTarget
    {
    }

    public abstract class SyncDataConverter
    {
        public abstract object ConvertDataFromProviderFormat(LoadChangeContext loadChangeContext, object itemData);

        public abstract object ConvertDataToProviderFormat(LoadChangeContext loadChangeContext, object itemData);
    }

    /// <summary>
    /// Keeps constraint conflicts in memory, the latest per item.
    /// </summary>
    public class MemoryConflictLog
    {
        private readonly Dictionary<SyncId, ItemChange> conflicts = new Dictionary<SyncId, ItemChange>();

        public MemoryConflictLog(SyncIdFormatGroup idFormats)
        {
        }

        /// <summary>
        /// Only the change is kept, under its item id; this stub drops the conflicting item id,
        /// reason, data, knowledge and temporary flag. The library's log keeps the full conflict.
        /// </summary>
        public void SaveConstraintConflict(ItemChange conflictingChange, SyncId conflictingItemId, ConstraintConflictReason reason,
            object conflictingChangeData, SyncKnowledge conflictingChangeKnowledge, bool temporary)
        {
            conflicts[conflictingChange.ItemId] = conflictingChange;
        }
    }
}
