/*
 * Applies Sync Framework changes to one Google Tasks list through a GoogleTasksClient. Each task
 * is tracked in the base class's Metadata store, whose ID field holds the Google task id. Create,
 * update and delete find or create that metadata, call the client, then store the metadata with
 * the change version. Failures go to the save context as recoverable item errors, and the method
 * still returns true. Local items are enumerated with GoogleTaskEnumerator over the same client,
 * and no folder backup is made.
 */
using System;
using System.Collections.Generic;

using Microsoft.Synchronization;
using Microsoft.Synchronization.MetadataStorage;

using NLog;

using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Outlook;
using BrivoRio.SyncManager.Providers.Base;
using BrivoRio.SyncManager.Storage;

namespace BrivoRio.SyncManager.Providers.Google.Tasks
{
  public sealed class GoogleTasksProvider : SyncProviderBase
  {
    public GoogleTasksProvider(Guid profileId, Guid folderId, string taskList, StorageFactory factory, string accessToken, Filter syncFilter)
    {
      this.Factory  = factory;
      this.FolderId = folderId;
      this.ProfileId  = profileId;
      this.ReplicaId  = new SyncId(folderId);
      this.TaskList = taskList;
      // The one client built here serves every read, write and enumeration in this class.
      this.Client = new GoogleTasksClient(taskList, profileId, factory, accessToken);
      this.SyncFilter = syncFilter;
   }

    public GoogleTasksClient Client { get; private set; }
    public Guid              FolderId { get; private set; }
    public Guid              ProfileId { get; private set; }

    public override string      Id
    {
      // Text for log messages, combining the replica id and the task list name.
      get { return string.Format("ReplicaId = '{0}'. Target folder = '{1}'", ReplicaId, this.TaskList); }
    }

    public string       TaskList { get; private set; }

    protected override IEnumerator<SyncItem> GetLocalItemsEnumerator()
    {
      return new GoogleTaskEnumerator(Client);

    }

    protected override SyncItem GetSyncItemInternal(SyncId itemId)
    {
      // The sync id is resolved to the Google task id stored in the metadata ID field.
      var meta = Metadata.FindItemMetadataById(itemId);
      return Client.GetTask(meta.GetStringField("ID"));
    }

    /// <summary>
    /// Google task lists take no backup, and the changed-item count is ignored.
    /// </summary>
    protected override void BackupFolder(uint changedItems)
    {
    }

    protected override bool ProcessItemCreate(ItemChange change, SaveChangeContext context, out string itemDescription,
                                              out SyncItem conflictingItem)
    {
      Log.Debug("Creating item '{0}' in '{1}'", change.ItemId, Id);

      SyncItem      syncItem    = (SyncItem)context.ChangeData;
      itemDescription   = syncItem.Subject;
      conflictingItem   = null;

      SyncItem      newItem     = null;
      try
      {
        // The task returned by the client is what the new metadata is built from, so it records
        // the created task rather than the incoming item.
        newItem = Client.AddItem(syncItem);

        ItemMetadata  newMeta     = Metadata.CreateItemMetadata(change.ItemId, change.CreationVersion);
        StoreItemMetadata(newMeta, newItem, change.ChangeVersion);

        Log.Debug("Storing meta for item '{0}'. Hash '{1}'. ChangeVersion '{2}'", 
                  change.ItemId, 
                  newMeta.GetStringField("HASH"), 
                  newMeta.ChangeVersion.ToString());
      }
      catch (Exception ex)
      {
        RecoverableErrorData errorData = 
          new RecoverableErrorData(ex, syncItem.Subject, ex.ToString());
        // The error is recorded against the item instead of rethrown, so the method returns true
        // and the sync session carries on with other items.
        context.RecordRecoverableErrorForItem(errorData);
      }
      finally
      {
        if(newItem != null)
          newItem.Dispose();
      }

      return true;
    }

    protected override bool ProcessItemDelete(ItemChange change, SaveChangeContext context, out string entryId, bool deleteTombstone = false)
    {
      Log.Debug("Deleting item '{0}' in '{1}'", change.ItemId, Id);

      ItemMetadata  metadata    = Metadata.FindItemMetadataById(change.ItemId);
      // The Google task id from the metadata also names the item in any recorded error.
      entryId   = metadata.GetStringField("ID");

      try
      {
        Client.DeleteTask(entryId);

        // With deleteTombstone the metadata row is removed outright; otherwise it is kept as a
        // tombstone marked with the change version, so the delete can still be reported to other
        // replicas.
        if(deleteTombstone)
        {
          var toDeleteList = new List<SyncId>{ metadata.GlobalId };
          Metadata.RemoveItemMetadata(toDeleteList);
        }
        else
        {
          metadata.MarkAsDeleted(change.ChangeVersion);
          StoreItemMetadata(metadata, null, change.ChangeVersion);
        }
      }
      catch(Exception ex)
      {
        RecoverableErrorData  errorData   = 
          new RecoverableErrorData(ex, entryId, ex.ToString());
        context.RecordRecoverableErrorForItem(errorData);
      }
      
      return true;
    }

    protected override bool ProcessItemUpdate(ItemChange change, SaveChangeContext context, out string itemDescription)
    {
      ItemMetadata  meta        = Metadata.FindItemMetadataById(change.ItemId);
      // The change data is cast to SyncRawItem, so updates arrive here as Outlook items.
      SyncRawItem   item        = (SyncRawItem) context.ChangeData;

      Log.Debug("Updating item '{0}' in '{1}'", change.ItemId, Id);

      itemDescription = item.Subject;

      try
      {
        var itemEntryId = meta.GetStringField("ID");
        var newItem = Client.UpdateItem(itemEntryId, item);

        // Metadata is refreshed from the task the client returned, after the server write.
        StoreItemMetadata(meta, newItem, change.ChangeVersion);
      }
      catch(Exception ex)
      {
        RecoverableErrorData  errorData   = 
          new RecoverableErrorData(ex, item.Subject, ex.ToString());
        context.RecordRecoverableErrorForItem(errorData);
      }

      return true;
    }

    /// <summary>
    /// The remote task that won the merge takes the incoming Outlook item's fields.
    /// </summary>
    protected override bool ProcessItemMerge(SyncItem destinationItem, SyncItem sourceItem, out string itemDescription)
    {
      itemDescription = sourceItem.Subject;

      try
      {
        // The cast sits inside the try, so a source that is not a SyncRawItem is logged and the
        // merge reports false.
        Client.UpdateItem(destinationItem.ProviderId, (SyncRawItem) sourceItem);
      }
      catch (Exception ex)
      {
        Log.Error(ex);
        return false;
      }

      return true;
    }

    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
  }
}
