// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): applies a source batch to a destination.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Synchronization
{
    /// <summary>
    /// Chooses, per source change, the action from the destination's version of the item, raises
    /// the destination's callbacks, saves through the target and finally hands the target the
    /// knowledge it learned.
    /// </summary>
    public class NotifyingChangeApplier
    {
        private readonly SyncIdFormatGroup idFormats;

        public NotifyingChangeApplier(SyncIdFormatGroup idFormats)
        {
            this.idFormats = idFormats;
        }

        public void ApplyChanges(ConflictResolutionPolicy resolutionPolicy, CollisionConflictResolutionPolicy collisionConflictResolutionPolicy,
            ChangeBatch sourceChanges, IChangeDataRetriever dataRetriever, IEnumerable<ItemChange> localVersions,
            SyncKnowledge destinationKnowledge, ForgottenKnowledge destinationForgottenKnowledge,
            INotifyingChangeApplierTarget changeApplierTarget, MemoryConflictLog conflictLog,
            SyncSessionContext syncSessionContext, SyncCallbacks syncCallbacks)
        {
            // The collision policy and the conflict log are dropped here, so this stub never
            // detects collisions or logs conflicts. The library's applier, unlike it, uses the
            // collision policy for collision conflicts and keeps deferred conflicts in the log.
            Apply(resolutionPolicy, sourceChanges, dataRetriever, localVersions, destinationKnowledge,
                destinationForgottenKnowledge, changeApplierTarget, syncSessionContext, syncCallbacks);
        }

        public void ApplyFullEnumerationChanges(ConflictResolutionPolicy resolutionPolicy, FullEnumerationChangeBatch sourceChanges,
            IChangeDataRetriever dataRetriever, IEnumerable<ItemChange> localVersions, SyncKnowledge destinationKnowledge,
            ForgottenKnowledge destinationForgottenKnowledge, INotifyingChangeApplierTarget changeApplierTarget,
            SyncSessionContext syncSessionContext, SyncCallbacks syncCallbacks)
        {
            ForgottenKnowledge forgotten = destinationForgottenKnowledge.CopyTo(new ForgottenKnowledge());
            if (sourceChanges.IsLastBatch)
            {
                forgotten.Merge(sourceChanges.SourceForgotten);
            }
            Apply(resolutionPolicy, sourceChanges, dataRetriever, localVersions, destinationKnowledge, forgotten,
                changeApplierTarget, syncSessionContext, syncCallbacks);
        }

        private void Apply(ConflictResolutionPolicy policy, ChangeBatch batch, IChangeDataRetriever retriever,
            IEnumerable<ItemChange> localVersions, SyncKnowledge destinationKnowledge, ForgottenKnowledge forgotten,
            INotifyingChangeApplierTarget target, SyncSessionContext session, SyncCallbacks callbacks)
        {
            SyncKnowledge source = batch.SourceKnowledge;
            // The last batch teaches all the source knows; an earlier one only its own items.
            SyncKnowledge learned = destinationKnowledge.CopyTo(new SyncKnowledge());
            learned.Merge(batch.IsLastBatch ? source : source.Project(batch.Changes.Select(c => c.ItemId)));
            List<ItemChange> locals = localVersions.ToList();
            for (int i = 0; i < batch.Changes.Count; i++)
            {
                ItemChange sourceChange = batch.Changes[i];
                var change = new ItemChange(idFormats, null, sourceChange.ItemId, sourceChange.ChangeKind,
                    learned.Translate(sourceChange.CreationVersion, source), learned.Translate(sourceChange.ChangeVersion, source))
                {
                    MergeTombstoneWinnerId = sourceChange.MergeTombstoneWinnerId
                };
                session.Total++;
                if (!destinationKnowledge.Contains(source.ReplicaOf(sourceChange.ChangeVersion), change.ItemId, change.ChangeVersion.TickCount))
                {
                    bool? applied = ApplyChange(policy, sourceChange, change, locals[i], retriever, source, learned, target, callbacks);
                    if (applied == true)
                    {
                        session.Applied++;
                    }
                    else if (applied == false)
                    {
                        session.Failed++;
                        learned.Exclude(change.ItemId, destinationKnowledge);
                        callbacks.OnItemChangeSkipped(change);
                    }
                }
                callbacks.OnProgressChanged((uint)i + 1, (uint)batch.Changes.Count);
            }
            target.StoreKnowledgeForScope(learned, forgotten);
        }

        /// <summary>
        /// True when saved, false when skipped or failed (the destination must not learn it), null
        /// when nothing was to be saved.
        /// </summary>
        private static bool? ApplyChange(ConflictResolutionPolicy policy, ItemChange sourceChange, ItemChange change, ItemChange local,
            IChangeDataRetriever retriever, SyncKnowledge source, SyncKnowledge learned, INotifyingChangeApplierTarget target,
            SyncCallbacks callbacks)
        {
            ItemChange current;
            // An item first seen earlier in this batch (a merge) is not among the local versions.
            if (local.ChangeKind == ChangeKind.UnknownItem && target.TryGetDestinationVersion(change, out current))
            {
                local = current;
            }
            bool known = local.ChangeKind != ChangeKind.UnknownItem;
            bool localDeleted = local.ChangeKind == ChangeKind.Deleted;
            callbacks.OnItemChanging(change);
            object data = null;
            // Both sides changed the item since they last met: the source never saw this version.
            if (known && !source.Contains(learned.ReplicaOf(local.ChangeVersion), change.ItemId, local.ChangeVersion.TickCount))
            {
                ConflictResolutionAction action = policy == ConflictResolutionPolicy.SourceWins ? ConflictResolutionAction.SourceWins
                    : policy == ConflictResolutionPolicy.DestinationWins ? ConflictResolutionAction.DestinationWins
                    : ConflictResolutionAction.SkipChange;
                if (policy == ConflictResolutionPolicy.ApplicationDefined)
                {
                    data = Load(retriever, sourceChange);
                    var args = new ItemConflictingEventArgs(data, localDeleted ? null : Load(target.GetDataRetriever(), local));
                    callbacks.OnItemConflicting(args);
                    action = args.Resolution;
                }
                // In this stub, a resolution other than DestinationWins or SkipChange, such as
                // Merge or SaveConflict, falls through and is saved as a source win. The library
                // instead merges the data or logs the conflict.
                if (action == ConflictResolutionAction.DestinationWins)
                {
                    // The destination's version stands and travels back later.
                    return null;
                }
                if (action == ConflictResolutionAction.SkipChange)
                {
                    return false;
                }
            }
            SaveChangeAction saveAction;
            if (change.ChangeKind == ChangeKind.Deleted)
            {
                if (!known && change.MergeTombstoneWinnerId == null)
                {
                    // Nothing to delete; learning the version is enough.
                    return null;
                }
                saveAction = !known ? SaveChangeAction.StoreMergeTombstone
                    : localDeleted ? SaveChangeAction.UpdateVersionOnly
                    : SaveChangeAction.DeleteAndStoreTombstone;
            }
            else
            {
                saveAction = known && !localDeleted ? SaveChangeAction.UpdateVersionAndData : SaveChangeAction.Create;
                data = data ?? Load(retriever, sourceChange);
            }
            var context = new SaveChangeContext(data);
            target.SaveItemChange(saveAction, change, context);
            return context.Error == null;
        }

        private static object Load(IChangeDataRetriever retriever, ItemChange change)
        {
            return change.ChangeKind == ChangeKind.Deleted ? null : retriever.LoadChangeData(new LoadChangeContext(change));
        }
    }
}
