/*
 * Applies Sync Framework changes to one Outlook folder through a SyncFolder wrapper. Each item's
 * Outlook entry id is kept in the ID field of the base class's Metadata store. A create first
 * tries to merge into an untracked duplicate already in the folder, and saves a new item only if
 * that fails. Updates copy the incoming item onto the stored Outlook item; deletes remove the item
 * and drop or tombstone its metadata. COM-backed SyncRawItems opened here are disposed in finally
 * blocks, and item failures are recorded on the save context.
 */
using System;
using System.Collections.Generic;

using Microsoft.Synchronization;
using Microsoft.Synchronization.MetadataStorage;

using NLog;

using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Base;
using JaldaRel.Sync2.Backup;
using JaldaRel.Utils;

namespace BrivoRio.SyncManager.Providers.Outlook
{
  public sealed class OutlookSyncProvider : SyncProviderBase
  {
    private readonly List<string> createdItems = new List<string>();

    public OutlookSyncProvider(Guid profileId, Guid folderId, Redemption.RDOFolder folder, Storage.StorageFactory factory, Filter syncFilter)
    {
      Folder      = new SyncFolder(folder);

      this.Factory      = factory;
      this.FolderId     = folderId;
      this.ProfileId    = profileId;
      this.ReplicaId    = new SyncId(folderId);
      this.SyncFilter   = syncFilter;
    }

    public SyncFolder   Folder { get; private set; }
    public Guid         FolderId { get; private set; }
    public override string      Id
    {
      get { return string.Format("ReplicaId = '{0}'. Target folder = '{1}'", ReplicaId, this.Folder.Name); }
    }
    public Guid         ProfileId { get; private set; }

    public override string  ToString()
    {
      return this.Folder.Name;
    }

    protected override void BackupFolder(uint changedItems)
    {
      // Backups run only when the base class's LocalDownload is set, and changedItems is passed on
      // unchanged.
      if (!LocalDownload)
        return;

      // English is passed as a fixed language to the backup manager.
      BackupManager.Instance.BackupFolder(Folder.EntryId, Folder.StoreId, changedItems, (int)Language.LangCodes.EN);
    }

    protected override IEnumerator<SyncItem> GetLocalItemsEnumerator()
    {
      return new OutlookItemsEnumerator(Folder.Folder);
    }

    protected override SyncItem GetSyncItemInternal(SyncId itemId)
    {
      var meta  = Metadata.FindItemMetadataById(itemId);
      // The metadata ID field holds the Outlook entry id used to open the item.
      return this.Folder.GetItem(meta.GetStringField("ID"));
    }

    protected override bool ProcessItemCreate(ItemChange change, SaveChangeContext context, out string itemDescription, out SyncItem conflictingItem)
    {
      var item          = (SyncItem)context.ChangeData;
      itemDescription   = item.Subject;
      conflictingItem   = null;

      SyncRawItem         newItem     = null;
      IEnumerable<SyncRawItem> duplicates = null;
      try
      {
        // The created item is not saved yet; it is saved only if no duplicate takes its place.
        newItem = Folder.CreateItem(item);

        duplicates        = Folder.FindDuplicates(newItem);
        var isMerged      = false;
        foreach(var duplicate in duplicates)
        {
          // A duplicate with no metadata is not yet tracked by this replica, so it can absorb the
          // incoming item; tracked duplicates are skipped.
          var meta      = Metadata.FindItemMetadataByUniqueIndexedField("ID", duplicate.ProviderId);
          if (meta == null)
          {
            Log.Debug("Found duplicates for item '{0}'. '{1}'", change.ItemId, item.Subject);

            try
            {
              Folder.MergeDuplicates(newItem, duplicate);

              var newMeta    = Metadata.CreateItemMetadata(change.ItemId, change.CreationVersion);
              // The new metadata points at the duplicate, not at newItem, so the existing Outlook
              // item becomes the synced copy and newItem is never saved.
              StoreItemMetadata(newMeta, duplicate, change.ChangeVersion);

              isMerged  = true;

              // Only the first successful merge counts; a merge that throws is logged and the next
              // untracked duplicate is tried.
              break;
            }
            catch(Exception ex)
            {
              Log.Error(ex);
            }

          }
        }

        if(!isMerged)
        {
          newItem.Save();
          
          ItemMetadata      newMeta     = Metadata.CreateItemMetadata(change.ItemId, change.CreationVersion);
          StoreItemMetadata(newMeta, newItem, change.ChangeVersion);
        }
      }
      catch(Exception ex)
      {
        var errorData  = 
          new RecoverableErrorData(ex, item.Subject, ex.ToString());
        context.RecordRecoverableErrorForItem(errorData);
      }
      finally
      {
        // Disposal releases the COM objects whether or not the item was saved.
        if(newItem != null)
          newItem.Dispose();
        // The duplicates sequence is enumerated again here so each wrapper's COM object is
        // released.
        if(duplicates != null)
          foreach(var duplicate in duplicates)
            duplicate.Dispose();
      }

      return true;
    }

    protected override bool ProcessItemDelete(ItemChange change, SaveChangeContext context, out string entryId, bool deleteTombstone = false)
    {
      var metadata      = Metadata.FindItemMetadataById(change.ItemId);
      entryId   = metadata.GetStringField("ID");

      try
      {
        Folder.DeleteItem(entryId);
        
        // deleteTombstone removes the metadata row; otherwise a tombstone with the change version
        // is kept so the delete can still reach other replicas.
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
        var errorData  = 
          new RecoverableErrorData(ex, entryId, ex.ToString());
        context.RecordRecoverableErrorForItem(errorData);
      }
      
      return true;
    }

    protected override bool ProcessItemMerge(SyncItem destinationItem, SyncItem sourceItem, out string itemDescription)
    {
      itemDescription = destinationItem.Subject;
      var destOutlook = destinationItem as SyncRawItem;
      var sourceOutlook = sourceItem as SyncRawItem;

      try
      {
        // The argument order matches ProcessItemCreate, with the incoming item first and the
        // destination second. A source or destination that is not a SyncRawItem reaches
        // MergeDuplicates as null.
        Folder.MergeDuplicates(sourceOutlook, destOutlook);
      }
      catch (System.Exception ex)
      {
        Log.Error(ex);
        return false;
      }

      return true;
    }

    protected override bool ProcessItemUpdate(ItemChange change, SaveChangeContext context, out string itemDescription)
    {
      var meta      = Metadata.FindItemMetadataById(change.ItemId);
      var item      = (SyncItem)context.ChangeData;

      itemDescription = item.Subject;

      SyncRawItem outlookItem = null;
      try
      {
        // The stored Outlook item is opened, given the incoming data and saved before metadata is
        // stored, so any Hash read from it reflects the save.
        outlookItem   = (SyncRawItem)GetSyncItemInternal(change.ItemId);
        item.CopyTo(outlookItem);
        outlookItem.Save();

        StoreItemMetadata(meta, outlookItem, change.ChangeVersion);
      }
      catch(Exception ex)
      {
        var errorData  = 
          new RecoverableErrorData(ex, item.Subject, ex.ToString());
        context.RecordRecoverableErrorForItem(errorData);
      }
      finally
      {
        if(outlookItem != null)
          outlookItem.Dispose();
      }

      return true;
    }

    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
  }

}
