// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): a destination's callbacks and their arguments.
using System;

namespace Microsoft.Synchronization
{
    public enum SyncProviderPosition
    {
        Local,
        Remote
    }

    /// <summary>
    /// Only ChangeApplication exists in this stub; Sync Framework's SyncProgressStage also has
    /// ChangeDetection and ChangeEnumeration.
    /// </summary>
    public enum SyncProgressStage
    {
        ChangeApplication
    }

    public enum FullEnumerationAction
    {
        Full,
        Abort
    }

    /// <summary>
    /// Lacks Merge and SaveConflict, which Sync Framework's ConflictResolutionAction also offers.
    /// </summary>
    public enum ConflictResolutionAction
    {
        SkipChange,
        DestinationWins,
        SourceWins
    }

    public enum ConstraintConflictResolutionAction
    {
        RenameSource
    }

    public class SyncCallbacks
    {
        public event EventHandler<FullEnumerationNeededEventArgs> FullEnumerationNeeded;

        public event EventHandler<ItemChangeSkippedEventArgs> ItemChangeSkipped;

        public event EventHandler<ItemChangingEventArgs> ItemChanging;

        public event EventHandler<ItemConflictingEventArgs> ItemConflicting;

#pragma warning disable 67 // raised for constraint conflicts, which no caller reports
        public event EventHandler<ItemConstraintEventArgs> ItemConstraint;
#pragma warning restore 67

        public event EventHandler<SyncStagedProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Where the provider that owns these callbacks sits in the running session.
        /// </summary>
        internal SyncProviderPosition Position { get; set; }

        internal void OnFullEnumerationNeeded(FullEnumerationNeededEventArgs args)
        {
            FullEnumerationNeeded?.Invoke(this, args);
        }

        internal void OnItemChangeSkipped(ItemChange change)
        {
            ItemChangeSkipped?.Invoke(this, new ItemChangeSkippedEventArgs(Position, SyncProgressStage.ChangeApplication, change));
        }

        internal void OnItemChanging(ItemChange change)
        {
            ItemChanging?.Invoke(this, new ItemChangingEventArgs(change));
        }

        internal void OnItemConflicting(ItemConflictingEventArgs args)
        {
            ItemConflicting?.Invoke(this, args);
        }

        /// <summary>
        /// Always reports the ChangeApplication stage, the only stage defined in this stub.
        /// </summary>
        internal void OnProgressChanged(uint completedWork, uint totalWork)
        {
            ProgressChanged?.Invoke(this, new SyncStagedProgressEventArgs(Position, SyncProgressStage.ChangeApplication, completedWork, totalWork));
        }
    }

    public class FullEnumerationNeededEventArgs : EventArgs
    {
        public FullEnumerationAction Action { get; set; }
    }

    public class ItemChangeSkippedEventArgs : EventArgs
    {
        internal ItemChangeSkippedEventArgs(SyncProviderPosition reportingProvider, SyncProgressStage stage, ItemChange itemChange)
        {
            ReportingProvider = reportingProvider;
            Stage = stage;
            ItemChange = itemChange;
        }

        public SyncProviderPosition ReportingProvider { get; }

        public SyncProgressStage Stage { get; }

        public ItemChange ItemChange { get; }
    }

    public class ItemChangingEventArgs : EventArgs
    {
        internal ItemChangingEventArgs(ItemChange item)
        {
            Item = item;
        }

        public ItemChange Item { get; }
    }

    public class ItemConflictingEventArgs : EventArgs
    {
        internal ItemConflictingEventArgs(object sourceChangeData, object destinationChangeData)
        {
            SourceChangeData = sourceChangeData;
            DestinationChangeData = destinationChangeData;
        }

        public object SourceChangeData { get; }

        public object DestinationChangeData { get; }

        internal ConflictResolutionAction Resolution { get; private set; }

        public void SetResolutionAction(ConflictResolutionAction resolutionAction)
        {
            Resolution = resolutionAction;
        }
    }

    public class ItemConstraintEventArgs : EventArgs
    {
        internal ConstraintConflictResolutionAction Resolution { get; private set; }

        public void SetResolutionAction(ConstraintConflictResolutionAction resolutionAction)
        {
            Resolution = resolutionAction;
        }
    }

    public class SyncStagedProgressEventArgs : EventArgs
    {
        internal SyncStagedProgressEventArgs(SyncProviderPosition reportingProvider, SyncProgressStage stage, uint completedWork, uint totalWork)
        {
            ReportingProvider = reportingProvider;
            Stage = stage;
            CompletedWork = completedWork;
            TotalWork = totalWork;
        }

        public SyncProviderPosition ReportingProvider { get; }

        public SyncProgressStage Stage { get; }

        public uint CompletedWork { get; }

        public uint TotalWork { get; }
    }
}
