/*
 * Defines event data naming an applied item and the SaveChangeAction taken on it, next to an
 * applier class with no members.
 */
namespace BrivoRio.SyncManager.Providers.Base
{
    using System;
    using Microsoft.Synchronization;

    public class ChangeAppliedEventArgs : EventArgs
    {
        public ChangeAppliedEventArgs(string itemInfo, SaveChangeAction action)
        {
            this.ItemInfo = itemInfo;
            this.Action = action;
        }

        public string ItemInfo { get; private set; }

        public SaveChangeAction Action { get; private set; }
    }

    public class SyncChangeApplier
    {
    }
}
