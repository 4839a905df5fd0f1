/*
 * Base provider for the Microsoft Sync Framework that keeps per-replica sync metadata in a SQL
 * metadata store and leaves access to the actual items to subclasses. BeginSession opens or
 * creates the store and, inside one transaction, scans the items from GetLocalItemsEnumerator to
 * record new, changed and vanished items. When this replica is the source, GetChangeBatch and
 * LoadChangeData serve its changes. When it is the destination, ProcessChangeBatch runs a
 * NotifyingChangeApplier inside a transaction; the applier calls back into SaveItemChange, which
 * dispatches to the abstract ProcessItem* hooks and raises ChangeApplied. MetaStore and Metadata
 * are set by BeginSession and the store is disposed by EndSession, so batch and save calls need an
 * active session.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Storage;
using Microsoft.Synchronization;
using Microsoft.Synchronization.MetadataStorage;
using NLog;

#endregion

namespace BrivoRio.SyncManager.Providers.Base
{
    public abstract class SyncProviderBase : KnowledgeSyncProvider, IChangeDataRetriever, INotifyingChangeApplierTarget2
    {
        /// <summary>
        /// Created on first read of ConflictsLog and then reused; it collects the constraint
        /// conflicts the change applier reports through SaveConstraintConflict.
        /// </summary>
        private MemoryConflictLog constraintConflictLog;
        private EventHandler<ChangeAppliedEventArgs> changeApplied;
        private EventHandler<EnumeratedLocalChangesEventArgs> enumeratedLocalChanges;
        private EventHandler<CustomFolderStatusArgs> customFolderStatus;
        /// <summary>
        /// Set once BeginSession has opened the store and cleared by EndSession, so EndSession
        /// disposes the store at most once per session.
        /// </summary>
        private bool isSessionActive;

        protected SyncProviderBase()
        {
        }

        /// <summary>
        ///     Property returns factory settings for storing synch metadata
        /// </summary>
        public virtual StorageFactory Factory { get; set; }


        /// <summary>
        ///     Property returns manager specific id
        /// </summary>
        public virtual string Id
        {
            // The same string is the key InitializeMetadataStore passes to Factory to locate this
            // replica's store file, and it is what the local scan logs.
            get { return ReplicaId.ToString(); }
        }


        /// <summary>
        /// When true, a local item with no metadata is classed as Ghost by
        /// UpdateMetadataStoreWithLocalChanges, so it gets no metadata and is not announced as a
        /// new item.
        /// </summary>
        public bool LocalDownload { get; set; }


        /// <summary>
        ///     SQl Metadata Store for a provider, contains sync data required by synchronization manager
        /// </summary>
        public SqlMetadataStore MetaStore { get; private set; }


        /// <summary>
        ///     SQL Metadata layer for MetaStore
        /// </summary>
        public ReplicaMetadata Metadata { get; private set; }


        /// <summary>
        ///     Property returns manager replica id
        /// </summary>
        public SyncId ReplicaId { get; set; }


        /// <summary>
        ///     Property returns folder/email filter to use during synch
        /// </summary>
        public Filter SyncFilter { get; set; }

        public override SyncIdFormatGroup IdFormats
        {
            // One id format group is shared by the replica metadata, the conflict log, the change
            // appliers and every ItemChange built here, so their ids stay comparable.
            get { return IdFormatDefinition.IdFormats; }
        }

        protected virtual MemoryConflictLog ConflictsLog
        {
            get
            {
                // Lazy creation: the log is built on the first read and the same instance is
                // passed to every later ApplyChanges call.
                if (constraintConflictLog == null)
                {
                    constraintConflictLog = new MemoryConflictLog(IdFormats);
                }
                return constraintConflictLog;
            }
        }


        /// <summary>
        ///     Property returns current session context
        /// </summary>
        public SyncSessionContext CurrentSessionContext { get; private set; }


        /// <summary>
        ///     Event triggered when change was applied
        /// </summary>
        public event EventHandler<ChangeAppliedEventArgs> ChangeApplied
        {
            add
            {
                // Lock-free subscribe: a combined delegate is built from a snapshot of the field
                // and published with CompareExchange. If another thread replaced the field in the
                // meantime, the returned value differs from the snapshot and the loop retries with
                // the newer value, so no subscription is lost.
                EventHandler<ChangeAppliedEventArgs> eventHandler;
                EventHandler<ChangeAppliedEventArgs> comparand = changeApplied;
                do
                {
                    eventHandler = comparand;
                    EventHandler<ChangeAppliedEventArgs> value2 =
                        (EventHandler<ChangeAppliedEventArgs>)Delegate.Combine(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref changeApplied, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
            remove
            {
                // Same compare-and-swap loop as add, but with Delegate.Remove; it retries until
                // the removal is published against an unchanged field.
                EventHandler<ChangeAppliedEventArgs> eventHandler;
                EventHandler<ChangeAppliedEventArgs> comparand = changeApplied;
                do
                {
                    eventHandler = comparand;
                    EventHandler<ChangeAppliedEventArgs> value2 =
                        (EventHandler<ChangeAppliedEventArgs>)Delegate.Remove(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref changeApplied, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
        }


        /// <summary>
        ///     Event triggered when providers finished local item search and filtered certain amount of items (local verison is
        ///     known)
        /// </summary>
        public event EventHandler<EnumeratedLocalChangesEventArgs> EnumeratedLocalChanges
        {
            add
            {
                // Same lock-free compare-and-swap subscription as ChangeApplied.
                EventHandler<EnumeratedLocalChangesEventArgs> eventHandler;
                EventHandler<EnumeratedLocalChangesEventArgs> comparand = enumeratedLocalChanges;
                do
                {
                    eventHandler = comparand;
                    EventHandler<EnumeratedLocalChangesEventArgs> value2 =
                        (EventHandler<EnumeratedLocalChangesEventArgs>)
                        Delegate.Combine(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref enumeratedLocalChanges, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
            remove
            {
                // Lock-free unsubscribe that retries until no other thread has changed the field
                // in between.
                EventHandler<EnumeratedLocalChangesEventArgs> eventHandler;
                EventHandler<EnumeratedLocalChangesEventArgs> comparand = enumeratedLocalChanges;
                do
                {
                    eventHandler = comparand;
                    EventHandler<EnumeratedLocalChangesEventArgs> value2 =
                        (EventHandler<EnumeratedLocalChangesEventArgs>)Delegate.Remove(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref enumeratedLocalChanges, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
        }

        public event EventHandler<CustomFolderStatusArgs> CustomFolderStatus
        {
            add
            {
                // Same compare-and-swap subscription pattern as the other events.
                EventHandler<CustomFolderStatusArgs> eventHandler;
                EventHandler<CustomFolderStatusArgs> comparand = customFolderStatus;
                do
                {
                    eventHandler = comparand;
                    EventHandler<CustomFolderStatusArgs> value2 =
                        (EventHandler<CustomFolderStatusArgs>)Delegate.Combine(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref customFolderStatus, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
            remove
            {
                // Lock-free unsubscribe, retried while the field keeps changing under it.
                EventHandler<CustomFolderStatusArgs> eventHandler;
                EventHandler<CustomFolderStatusArgs> comparand = customFolderStatus;
                do
                {
                    eventHandler = comparand;
                    EventHandler<CustomFolderStatusArgs> value2 =
                        (EventHandler<CustomFolderStatusArgs>)Delegate.Remove(eventHandler, value);
                    comparand = Interlocked.CompareExchange(ref customFolderStatus, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
        }

        /// <summary>
        /// Called by Backup with the batch work estimate before incoming changes are applied;
        /// anything it throws is logged and does not stop the batch.
        /// </summary>
        protected abstract void BackupFolder(uint changedItems);

        /// <summary>
        /// Each non-null item that passes SyncFilter is disposed once it has been matched against
        /// metadata, and null entries are skipped.
        /// </summary>
        protected abstract IEnumerator<SyncItem> GetLocalItemsEnumerator();

        /// <summary>
        /// Used by LoadChangeData to supply change data to the other replica, and by MergeSyncId to
        /// fetch the item that survives a merge.
        /// </summary>
        protected abstract SyncItem GetSyncItemInternal(SyncId itemId);

        /// <summary>
        /// Returning false makes SaveItemChange skip the ChangeApplied event for this change.
        /// </summary>
        protected abstract bool ProcessItemCreate(ItemChange change, SaveChangeContext context,
            out string itemDescription, out SyncItem conflictingItem);

        /// <summary>
        /// deleteTombstone is passed as true only for DeleteAndRemoveTombstone.
        /// </summary>
        protected abstract bool ProcessItemDelete(ItemChange change, SaveChangeContext context, out string entryId,
            bool deleteTombstone = false);

        /// <summary>
        /// Called after MergeSyncId has rewritten the metadata; destinationItem is the local item
        /// and sourceItem is the incoming change data.
        /// </summary>
        protected abstract bool ProcessItemMerge(SyncItem destinationItem, SyncItem sourceItem,
            out string itemDescription);

        protected abstract bool ProcessItemUpdate(ItemChange change, SaveChangeContext context,
            out string itemDescription);

        /// <summary>
        /// Turns live metadata into a tombstone at the given version, for example when MergeSyncId
        /// retires the losing id.
        /// </summary>
        public static void PrepareItemForDeletion(ItemMetadata metadata, SyncVersion version, bool isSyncIdConflict)
        {
            metadata.MarkAsDeleted(version);
            metadata.ChangeVersion = version;
            if (isSyncIdConflict)
            {
                // The ID field has a unique index (see InitReplica). Giving the tombstone a fresh
                // random value frees the provider id so the winning metadata can take it without
                // an index clash.
                metadata.SetCustomField("ID", "Deleted for merge tombstone - " + Guid.NewGuid());
            }
            // Clearing the hash means the tombstone no longer matches the content of any live
            // item.
            metadata.SetCustomField("HASH", string.Empty);
        }

        /// <summary>
        ///     Method starts new sync session with target replica
        ///     Method signature constraint (defined in the original framework)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="context"></param>
        public override void BeginSession(SyncProviderPosition position, SyncSessionContext context)
        {
            // The store must be open before any Metadata call below; a missing file or replica is
            // created here.
            InitializeMetadataStore();
            // Set before the scan, so EndSession will still close the store even if the scan
            // fails.
            isSessionActive = true;
            MetaStore.BeginTransaction();
            try
            {
                // Local edits made since the last session are turned into versions before any
                // batch is enumerated or applied, so they take part in conflict detection.
                UpdateMetadataStoreWithLocalChanges();
                MetaStore.CommitTransaction();
            }
            catch (Exception ex)
            {
                try
                {
                    // A failure during rollback is ignored so that the scan error is the one
                    // reported.
                    MetaStore.RollbackTransaction();
                }
                catch
                {
                }
                // The scan error is wrapped as the inner exception of a sync framework exception.
                throw new SyncInvalidOperationException("", ex);
            }
            // Only reached after a committed scan; ProcessChangeBatch passes this context to the
            // change applier.
            CurrentSessionContext = context;
        }

        /// <summary>
        ///     Method defined constraint to create new version during sync session
        /// </summary>
        /// <returns></returns>
        public virtual SyncVersion CreateSyncVersion()
        {
            // Replica key 0 denotes the local replica, and the tick is taken from the store's
            // counter, so each call yields a new, higher version.
            return new SyncVersion(0, Metadata.GetNextTickCount());
        }

        /// <summary>
        ///     Method ends sync session and disposes a connection to synchronization metadata tables
        /// </summary>
        /// <param name="syncSessionContext"></param>
        public override void EndSession(SyncSessionContext syncSessionContext)
        {
            if (isSessionActive)
            {
                // Disposes the store and nulls MetaStore; Metadata keeps its last value but must
                // not be used until the next BeginSession.
                CloseMetadataStore();
                isSessionActive = false;
            }
        }


        public override ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge,
            out object changeDataRetriever)
        {
            // The metadata layer compares its items' versions with the destination knowledge and
            // returns only the changes the destination lacks, up to batchSize.
            ChangeBatch changeBatch = Metadata.GetChangeBatch(batchSize, destinationKnowledge);
            // Returning this as the retriever means the destination loads item data through
            // LoadChangeData on this provider.
            changeDataRetriever = this;
            return changeBatch;
        }

        /// <summary>
        ///     Method returns a provider as change data retriever
        /// </summary>
        /// <returns></returns>
        public virtual IChangeDataRetriever GetDataRetriever()
        {
            return this;
        }

        public override FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize,
            SyncId lowerEnumerationBound,
            SyncKnowledge knowledgeForDataRetrieval, out object changeDataRetriever)
        {
            FullEnumerationChangeBatch enumerationChangeBatch = Metadata.GetFullEnumerationChangeBatch(batchSize,
                lowerEnumerationBound,
                knowledgeForDataRetrieval);
            changeDataRetriever = this;
            return enumerationChangeBatch;
        }

        /// <summary>
        ///     Method returns next tick count from metadata store
        /// </summary>
        /// <returns></returns>
        public virtual ulong GetNextTickCount()
        {
            return Metadata.GetNextTickCount();
        }

        /// <summary>
        ///     Method defines constraints for sync batch size for the session (defined by the original framework)
        /// </summary>
        /// <param name="batchSize"></param>
        /// <param name="knowledge"></param>
        public override void GetSyncBatchParameters(out uint batchSize, out SyncKnowledge knowledge)
        {
            // Requests batches of up to 10000 changes, paired with the full knowledge currently
            // stored for this replica.
            batchSize = 10000;
            knowledge = Metadata.GetKnowledge();
        }

        /// <summary>
        ///     Method defines constraint to load change data during the sync session (defined by the original Sync Framework )
        /// </summary>
        /// <param name="loadChangeContext"></param>
        /// <returns></returns>
        public object LoadChangeData(LoadChangeContext loadChangeContext)
        {
            ItemChange itemChange = loadChangeContext.ItemChange;
            // The whole item is returned as change data; SaveItemChange on the destination casts
            // it back to SyncItem for merges.
            return GetSyncItemInternal(itemChange.ItemId);
        }


        /// <summary>
        /// Resolves two sync ids that denote the same item: losingId ends up as a tombstone that
        /// names the winner, and winningId keeps (or takes over) the item. destinationItem returns
        /// the local item the winner now stands for, for ProcessItemMerge.
        /// </summary>
        public virtual void MergeSyncId(SyncId winningId, SyncId losingId, SyncVersion losingVersion,
            out SyncItem destinationItem)
        {
            ItemMetadata losingItemMeta = Metadata.FindItemMetadataById(losingId);
            ItemMetadata winningItemMeta = Metadata.FindItemMetadataById(winningId);
            // With metadata for neither id there is nothing to merge, so the call fails with an
            // ArgumentException.
            if (losingItemMeta == null && winningItemMeta == null)
            {
                throw new ArgumentException("Invalid Id", "losingId");
            }
            // The loser is unknown locally: the winner's item is used as-is and a tombstone for
            // losingId pointing at winningId is recorded at the incoming version.
            if (losingItemMeta == null)
            {
                destinationItem = GetSyncItemInternal(winningId);
                losingItemMeta = Metadata.CreateItemMetadata(losingId, losingVersion);
                losingItemMeta.MarkAsDeleted(losingVersion);
                losingItemMeta.SetMergeWinnerIdOnDeletedItem(winningId);
                SaveItemMetadata(losingItemMeta, losingVersion);
                return;
            }
            else
            {
                bool losingItemMetaChanged = false;
                destinationItem = GetSyncItemInternal(losingId);
                SyncId storedWinningId = null;
                // An already deleted loser may carry a winner from an earlier merge; that stored
                // id decides which branch follows.
                if (losingItemMeta.IsDeleted)
                {
                    storedWinningId = losingItemMeta.GetMergeWinnerId();
                }
                if (!losingItemMeta.IsDeleted)
                {
                    // A live loser becomes a tombstone and its provider id in ID is freed for the
                    // winner.
                    PrepareItemForDeletion(losingItemMeta, losingVersion, true);
                    losingItemMetaChanged = true;
                }
                if (storedWinningId == null)
                {
                    losingItemMeta.SetMergeWinnerIdOnDeletedItem(winningId);
                    losingItemMetaChanged = true;
                }
                if (losingItemMetaChanged)
                {
                    // Metadata is saved only when it changed, at the incoming version.
                    SaveItemMetadata(losingItemMeta, losingVersion);
                }
                SyncVersion winningVersion = CreateSyncVersion();
                if (winningItemMeta == null)
                {
                    // The winner has no metadata yet, so it inherits the loser's provider id,
                    // which PrepareItemForDeletion has just released.
                    winningItemMeta = Metadata.CreateItemMetadata(winningId, winningVersion);
                    winningItemMeta.SetCustomField("ID", destinationItem.ProviderId);
                }
                if (storedWinningId == null)
                {
                    // With no earlier merge, the winner is saved at a freshly created local
                    // version and the merge is complete.
                    SaveItemMetadata(winningItemMeta, winningVersion);
                    return;
                }
                // The loser already points at storedWinningId. When the new winningId is greater,
                // the new winner is also tombstoned and redirected to storedWinningId, so both ids
                // lead to the stored winner and the chain always points to the smaller id.
                if (winningId > storedWinningId)
                {
                    PrepareItemForDeletion(winningItemMeta, losingVersion, true);
                    winningItemMeta.SetMergeWinnerIdOnDeletedItem(storedWinningId);
                    SaveItemMetadata(winningItemMeta, losingVersion);
                    return;
                }
                // A new winner smaller than the stored one would break that ordering, so the merge
                // is rejected.
                throw new InvalidOperationException(
                    "Incorrect ordering of merge tombstone sync id values");
            }
        }


        /// <summary>
        ///     Method to notify apply action
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnChangeApplied(ChangeAppliedEventArgs args)
        {
            // Raised on the calling thread; with no subscribers nothing happens.
            if (changeApplied != null)
            {
                changeApplied(this, args);
            }
        }

        public virtual void OnCustomStatus(int messageCode)
        {
            if (customFolderStatus != null)
            {
                // Wraps the code in CustomFolderStatusArgs; it is raised only when there is a
                // subscriber.
                customFolderStatus(this, new CustomFolderStatusArgs(messageCode));
            }
        }

        /// <summary>
        ///     Method to notify local changes
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnEnumeratedLocalChanges(EnumeratedLocalChangesEventArgs args)
        {
            if (enumeratedLocalChanges != null)
            {
                enumeratedLocalChanges(this, args);
            }
        }

        /// <summary>
        ///     Method processes source changes of the other replica, applies to the provider target changes and updates
        ///     corresponding Metadata storage accordingly
        /// </summary>
        /// <param name="resolutionPolicy"></param>
        /// <param name="sourceChanges"></param>
        /// <param name="changeDataRetriever"></param>
        /// <param name="syncCallbacks"></param>
        /// <param name="sessionStatistics"></param>
        public override void ProcessChangeBatch(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges,
            object changeDataRetriever, SyncCallbacks syncCallbacks,
            SyncSessionStatistics sessionStatistics)
        {
            // The batch is applied in one metadata transaction, rolled back if the applier throws.
            MetaStore.BeginTransaction();
            try
            {
                IEnumerable<ItemChange> localVersions = Metadata.GetLocalVersions(sourceChanges);
                // The batch work estimate is reported as the Added count with zero changed and
                // deleted, so subscribers see Total equal to the estimate.
                OnEnumeratedLocalChanges(new EnumeratedLocalChangesEventArgs((int)sourceChanges.BatchWorkEstimate, 0, 0));
                // The backup runs before ApplyChanges, inside the transaction, and its failures
                // are only logged.
                Backup(sourceChanges.BatchWorkEstimate);
                var notifyingChangeApplier = new NotifyingChangeApplier(IdFormats);
                // The applier compares the batch with the local versions and knowledge, then calls
                // back into this provider (SaveItemChange, SaveConstraintConflict,
                // StoreKnowledgeForScope) to write each result. Collisions use the
                // application-defined policy, which leads to the ChangeId... actions handled in
                // SaveItemChange.
                notifyingChangeApplier.ApplyChanges(resolutionPolicy, CollisionConflictResolutionPolicy.ApplicationDefined,
                    sourceChanges, changeDataRetriever as IChangeDataRetriever, localVersions, Metadata.GetKnowledge(),
                    Metadata.GetForgottenKnowledge(), this, ConflictsLog, CurrentSessionContext, syncCallbacks);
                MetaStore.CommitTransaction();
            }
            catch
            {
                // Any metadata written by the applier's callbacks is undone and the original
                // exception is rethrown.
                MetaStore.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        ///     The method applies within the provider all the inbound changes found in the source batch fetched from the
        ///     provided source
        ///     destination (outbound, local) identifiers with the provider some identifiers data returned within an instance of
        ///     the Microsoft.Synchronization.FullEnumerationChangeBatch class.
        /// </summary>
        /// <param name="resolutionPolicy"></param>
        /// <param name="sourceChanges"></param>
        /// <param name="changeDataRetriever"></param>
        /// <param name="syncCallbacks"></param>
        /// <param name="sessionStatistics"></param>
        public override void ProcessFullEnumerationChangeBatch(ConflictResolutionPolicy resolutionPolicy,
            FullEnumerationChangeBatch sourceChanges,
            object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics)
        {
            MetaStore.BeginTransaction();
            try
            {
                // Full enumeration is used when the destination's knowledge is too old for
                // incremental batches; local versions are taken for the ids in this range.
                IEnumerable<ItemChange> fullEnumerationLocalVersions =
                    Metadata.GetFullEnumerationLocalVersions(sourceChanges);
                var changeApplier = new NotifyingChangeApplier(IdFormats);
                // Unlike ProcessChangeBatch, no backup or EnumeratedLocalChanges event runs here,
                // and no conflict log is passed to the applier.
                changeApplier.ApplyFullEnumerationChanges(resolutionPolicy, sourceChanges,
                    changeDataRetriever as IChangeDataRetriever, fullEnumerationLocalVersions, Metadata.GetKnowledge(),
                    Metadata.GetForgottenKnowledge(), this, CurrentSessionContext, syncCallbacks);
                MetaStore.CommitTransaction();
            }
            catch
            {
                MetaStore.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        ///     Not supported
        /// </summary>
        /// <param name="change"></param>
        /// <param name="context"></param>
        public void SaveChangeWithChangeUnits(ItemChange change, SaveChangeWithChangeUnitsContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Not supported
        /// </summary>
        /// <param name="conflictingChange"></param>
        /// <param name="conflictingChangeData"></param>
        /// <param name="conflictingChangeKnowledge"></param>
        public virtual void SaveConflict(ItemChange conflictingChange, object conflictingChangeData,
            SyncKnowledge conflictingChangeKnowledge)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Method returns which in conflict changes of the source provider is not eligible for the apply to the provider
        /// </summary>
        /// <param name="conflictingChange"></param>
        /// <param name="conflictingItemId"></param>
        /// <param name="reason"></param>
        /// <param name="conflictingChangeData"></param>
        /// <param name="conflictingChangeKnowledge"></param>
        /// <param name="temporary"></param>
        public virtual void SaveConstraintConflict(ItemChange conflictingChange, SyncId conflictingItemId,
            ConstraintConflictReason reason, object conflictingChangeData, SyncKnowledge conflictingChangeKnowledge,
            bool temporary)
        {
            // Constraint conflicts are kept in the memory log, which the applier later consults
            // when the same change comes up again.
            ConflictsLog.SaveConstraintConflict(conflictingChange, conflictingItemId, reason, conflictingChangeData,
                conflictingChangeKnowledge, temporary);
        }

        /// <summary>
        ///     Method applies appropriate action with passed change
        /// </summary>
        /// <param name="saveChangeAction"></param>
        /// <param name="change"></param>
        /// <param name="context"></param>
        public void SaveItemChange(SaveChangeAction saveChangeAction, ItemChange change, SaveChangeContext context)
        {
            string itemInfo;
            SyncItem item;
            switch (saveChangeAction)
            {
                // For each action with a hook, a false return leaves the switch through break, so
                // the change raises no ChangeApplied event and no exception.
                case SaveChangeAction.Create:
                    if (ProcessItemCreate(change, context, out itemInfo, out item))
                    {
                        OnChangeApplied(new ChangeAppliedEventArgs(itemInfo, SaveChangeAction.Create));
                        return;
                    }
                    break;
                case SaveChangeAction.UpdateVersionOnly:
                    {
                        // Only the stored version changes; item data is untouched, so no subclass
                        // hook is called.
                        ItemMetadata itemMeta = Metadata.FindItemMetadataById(change.ItemId);
                        SaveItemMetadata(itemMeta, change.ChangeVersion);
                        OnChangeApplied(new ChangeAppliedEventArgs("UpdateVersionOnly",
                            SaveChangeAction.UpdateVersionOnly));
                        return;
                    }
                case SaveChangeAction.UpdateVersionAndData:
                    if (ProcessItemUpdate(change, context, out itemInfo))
                    {
                        OnChangeApplied(new ChangeAppliedEventArgs(itemInfo, saveChangeAction));
                        return;
                    }
                    break;
                case SaveChangeAction.DeleteAndStoreTombstone:
                    if (ProcessItemDelete(change, context, out itemInfo))
                    {
                        OnChangeApplied(new ChangeAppliedEventArgs(itemInfo, saveChangeAction));
                        return;
                    }
                    break;
                case SaveChangeAction.DeleteAndRemoveTombstone:
                    if (ProcessItemDelete(change, context, out itemInfo, true))
                    {
                        OnChangeApplied(new ChangeAppliedEventArgs(itemInfo, saveChangeAction));
                        return;
                    }
                    break;
                case SaveChangeAction.ChangeIdUpdateVersionAndMergeData:
                case SaveChangeAction.ChangeIdUpdateVersionAndSaveData:
                    {
                        SyncId winningId = context.WinnerChange.ItemId;
                        // If the winning change's id equals this change's id, the other side of
                        // the collision (ConflictingItemId) loses; otherwise this change's own id
                        // loses. For example, winner A with change A makes the conflicting item
                        // lose, while winner A with change B makes B lose.
                        SyncId losingId = winningId == change.ItemId ? context.ConflictingItemId : change.ItemId;
                        var sourceItem = (SyncItem)context.ChangeData;
                        // MergeSyncId rewrites both ids' metadata and hands back the local item,
                        // which ProcessItemMerge then merges with the incoming data.
                        MergeSyncId(winningId, losingId, change.ChangeVersion, out item);
                        if (ProcessItemMerge(item, sourceItem, out itemInfo))
                        {
                            OnChangeApplied(new ChangeAppliedEventArgs(itemInfo, saveChangeAction));
                            return;
                        }
                        break;
                    }
                case SaveChangeAction.StoreMergeTombstone:
                    // Records only metadata that redirects the deleted id to its merge winner; no
                    // item is touched and no event is raised.
                    StoreMergeTombstone(change.ItemId, change.MergeTombstoneWinnerId, change.ChangeVersion);
                    return;
                case SaveChangeAction.UpdateVersionAndMergeData:
                    // Merging data of an existing item under the same id is not supported by this
                    // provider.
                    throw new NotSupportedException();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public virtual void SaveItemMetadata(ItemMetadata item, SyncVersion version)
        {
            // The version is set on the metadata object before saving, so the caller's version is
            // what gets persisted.
            item.ChangeVersion = version;
            Metadata.SaveItemMetadata(item);
        }

        public virtual void SaveItemMetadata(ItemMetadata item)
        {
            // Saves without touching the version, for callers that already set it (for example
            // MarkAsDeleted in the local scan).
            Metadata.SaveItemMetadata(item);
        }


        /// <summary>
        ///     Method saves and stores metadata for a current session
        /// </summary>
        /// <param name="knowledge"></param>
        /// <param name="forgottenKnowledge"></param>
        public virtual void StoreKnowledgeForScope(SyncKnowledge knowledge, ForgottenKnowledge forgottenKnowledge)
        {
            // Called by the applier at the end of a batch; the knowledge and forgotten knowledge
            // are persisted together with the replica metadata in the current transaction.
            Metadata.SetKnowledge(knowledge);
            Metadata.SetForgottenKnowledge(forgottenKnowledge);
            Metadata.SaveReplicaMetadata();
        }

        public virtual bool TryGetDestinationVersion(ItemChange sourceChange, out ItemChange destinationVersion)
        {
            ItemMetadata itemMeta = Metadata.FindItemMetadataById(sourceChange.ItemId);
            ChangeKind kind = ChangeKind.Update;
            // No metadata means the destination has never seen the item, and the applier handles
            // the change as new.
            if (itemMeta == null)
            {
                destinationVersion = null;
                return false;
            }
            // Tombstones are reported as Deleted so the applier can tell update-versus-delete
            // conflicts apart.
            if (itemMeta.IsDeleted)
            {
                kind = ChangeKind.Deleted;
            }
            // The stored creation and change versions are reported as this replica's version of
            // the item.
            destinationVersion = new ItemChange(IdFormats, ReplicaId, sourceChange.ItemId, kind,
                itemMeta.CreationVersion,
                itemMeta.ChangeVersion);
            return true;
        }

        private void Backup(uint changedItems)
        {
            try
            {
                // The status is raised before the backup starts; an exception from a status
                // handler is caught in the same block as backup failures.
                OnCustomStatus(0x67b);
                BackupFolder(changedItems);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }


        /// <summary>
        ///     Method initializes ADO.NET connection for the current session
        /// </summary>
        protected virtual void InitializeMetadataStore()
        {
            // The store file path is derived from the replica id, so each replica has its own
            // file.
            string metadaStoragePath = Factory.GetMetadaStoragePath(null, ReplicaId.ToString());
            if (!File.Exists(metadaStoragePath))
            {
                MetaStore = SqlMetadataStore.CreateStore(metadaStoragePath);
                // A new file has no replica yet, so the replica schema is set up right away.
                InitReplica();
            }
            else
            {
                MetaStore = SqlMetadataStore.OpenStore(metadaStoragePath);
            }
            // Covers an existing file that lacks this replica: GetReplica initializes it when the
            // lookup fails.
            Metadata = GetReplica();
        }

        protected virtual void StoreItemMetadata(ItemMetadata itemMeta, SyncItem item, SyncVersion version)
        {
            // Custom fields are filled first, so ID and HASH are saved in the same call as the
            // version.
            UpdateItemMetadata(item, itemMeta);
            SaveItemMetadata(itemMeta, version);
        }

        /// <summary>
        ///     System tombstone to prevent metadata loss
        /// </summary>
        /// <param name="losingId"></param>
        /// <param name="winningId"></param>
        /// <param name="changeVersion"></param>
        protected virtual void StoreMergeTombstone(SyncId losingId, SyncId winningId, SyncVersion changeVersion)
        {
            // Creates fresh metadata for the losing id, marks it deleted at the given version and
            // records the winner before saving.
            ItemMetadata itemMeta = Metadata.CreateItemMetadata(losingId, changeVersion);
            itemMeta.MarkAsDeleted(changeVersion);
            itemMeta.ChangeVersion = changeVersion;
            itemMeta.SetMergeWinnerIdOnDeletedItem(winningId);
            // A null item makes UpdateItemMetadata give the tombstone a unique placeholder ID.
            StoreItemMetadata(itemMeta, null, changeVersion);
        }


        /// <summary>
        ///     Method updates custom item metadata
        /// </summary>
        /// <param name="item"></param>
        /// <param name="itemMeta"></param>
        protected virtual void UpdateItemMetadata(SyncItem item, ItemMetadata itemMeta)
        {
            // Tombstones have no provider id, so a random placeholder keeps the unique ID index
            // free of collisions; HASH is left as it was.
            if (item == null)
            {
                itemMeta.SetCustomField("ID", "DELETED: " + Guid.NewGuid());
                return;
            }
            // ID is what the local scan matches items by, and HASH is what IsUpdated can compare
            // against on the next scan.
            itemMeta.SetCustomField("ID", item.ProviderId);
            itemMeta.SetCustomField("HASH", item.Hash);
        }

        /// <summary>
        ///     Method updates change metadata storage for the current session
        /// </summary>
        protected virtual void UpdateMetadataStoreWithLocalChanges()
        {
            Log.Debug("UpdateMetadataStoreWithLocalChanges called on '{0}'", Id);
            // Every change found in this scan is stamped with the same single version.
            SyncVersion newSyncVersion = CreateSyncVersion();
            // All items start as unreported; any item not reported live by the end of the scan is
            // treated as deleted.
            Metadata.DeleteDetector.MarkAllItemsUnreported();
            int addedItemCount = 0;
            int updatedItemCount = 0;
            int deletedCount = 0;
            int unchangedItemCount = 0;
            using (IEnumerator<SyncItem> enumerator = GetLocalItemsEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SyncItem currentItem = enumerator.Current;
                    // Filtered items are skipped entirely and never reported live, so items that
                    // already have metadata but fall under the filter are later marked deleted.
                    if (currentItem != null && !currentItem.IsFiltered(SyncFilter))
                    {
                        using (currentItem)
                        {
                            ItemMetadata itemMeta =
                                Metadata.FindItemMetadataByUniqueIndexedField("ID", currentItem.ProviderId);
                            // Known provider id gives Update. Unknown id gives Ghost when
                            // LocalDownload is set or the item is hidden, otherwise UnknownItem.
                            // Ghost has no case below, so such items get no metadata.
                            ChangeKind changeType =
                                itemMeta != null
                                    ? ChangeKind.Update
                                    : (LocalDownload || currentItem.IsHidden)
                                        ? ChangeKind.Ghost
                                        : ChangeKind.UnknownItem;
                            switch (changeType)
                            {
                                case ChangeKind.UnknownItem:
                                    // A new random sync id is generated for the item; its provider
                                    // id goes into the ID field.
                                    itemMeta =
                                        Metadata.CreateItemMetadata(new SyncId(Guid.NewGuid()), newSyncVersion);
                                    Log.Debug(
                                        "New item found. Assigned new version '{0}' to item [Subject = '{1}'. Id = '{2}']",
                                        newSyncVersion.ToString(), currentItem.Subject,
                                        itemMeta.GlobalId);
                                    // The new item gets metadata with its ID and HASH at the scan
                                    // version, and the added counter goes up.
                                    StoreItemMetadata(itemMeta, currentItem, newSyncVersion);
                                    addedItemCount++;
                                    break;
                                case ChangeKind.Update:
                                    // Changed items are re-saved at the scan version so the next
                                    // batch carries them to other replicas.
                                    if (currentItem.IsUpdated(itemMeta))
                                    {
                                        Log.Debug(
                                            "Found changed item [Subject = '{0}'. Id = '{1}']. New version = '{2}'",
                                            currentItem.Subject, itemMeta.GlobalId,
                                            newSyncVersion.ToString());
                                        StoreItemMetadata(itemMeta, currentItem, newSyncVersion);
                                        updatedItemCount++;
                                    }
                                    else
                                    {
                                        unchangedItemCount++;
                                        // Only unchanged items are reported live explicitly.
                                        Metadata.DeleteDetector.ReportLiveItemById(itemMeta.GlobalId);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            // Items still unreported after the scan have no local counterpart and become
            // tombstones at the scan version.
            foreach (ItemMetadata unreportedItem in Metadata.DeleteDetector.FindUnreportedItems())
            {
                Log.Debug("Found deleted item [Id = '{0}']", unreportedItem.GetStringField("ID"));
                unreportedItem.MarkAsDeleted(newSyncVersion);
                // MarkAsDeleted has already set the version, so the save that leaves it untouched
                // is used.
                SaveItemMetadata(unreportedItem);
                deletedCount++;
            }
            Log.Debug("Found {0} unchanged items.", unchangedItemCount);
        }


        /// <summary>
        ///     Method closes metadata connection
        /// </summary>
        protected void CloseMetadataStore()
        {
            // After disposal MetaStore is null, so a second close would fail; EndSession prevents
            // this with isSessionActive.
            MetaStore.Dispose();
            MetaStore = null;
        }

        private ReplicaMetadata GetReplica()
        {
            try
            {
                // A ReplicaMetadataNotFoundException is answered by creating the replica below.
                return MetaStore.GetReplicaMetadata(IdFormats, ReplicaId);
            }
            catch (ReplicaMetadataNotFoundException)
            {
                return InitReplica();
            }
        }

        private ReplicaMetadata InitReplica()
        {
            // ID is a string of up to 256 characters holding the provider's item id; HASH holds
            // the content hash used for change detection.
            var fieldSchemas = new List<FieldSchema>
                               {
                                   new FieldSchema("ID", typeof(string), 256),
                                   new FieldSchema("HASH", typeof(string), 256)
                               };
            // The unique index on ID lets the local scan look metadata up by provider id, and it
            // is why tombstones get unique placeholder IDs.
            var indexSchemas = new List<IndexSchema>
                               {
                                   new IndexSchema(new[] {"ID"}, true)
                               };
            return MetaStore.InitializeReplicaMetadata(IdFormats, ReplicaId, fieldSchemas, indexSchemas);
        }

        private Guid GuidFromInt(int p)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < (sizeof(int) << 3); i++)
            {
                sb.Append(p);
            }

            sb.Insert(8, "-")
                .Insert(13, "-")
                .Insert(18, "-")
                .Insert(23, "-");
            return new Guid(string.Format("{{{0}}}", sb));
        }


        #region Static Members

        /// <summary>
        /// One NLog logger is shared by all provider instances.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion
    }

    /// <summary>
    ///     Simple args class
    /// </summary>
    public class EnumeratedLocalChangesEventArgs : EventArgs
    {
        /// <summary>
        /// ProcessChangeBatch fills only Added, with the batch work estimate.
        /// </summary>
        public EnumeratedLocalChangesEventArgs(int added, int changed, int deleted)
        {
            Added = added;
            Changed = changed;
            Deleted = deleted;
        }


        public int Added { get; private set; }

        public int Changed { get; private set; }

        public int Deleted { get; private set; }

        public int Total
        {
            // The sum of the three counts, computed on every read.
            get { return Added + Changed + Deleted; }
        }
    }

    public class CustomFolderStatusArgs : EventArgs
    {
        public CustomFolderStatusArgs(int messageCode)
        {
            // The code is passed through unchanged for handlers to interpret.
            MessageCode = messageCode;
        }

        public int MessageCode { get; set; }
    }
}
