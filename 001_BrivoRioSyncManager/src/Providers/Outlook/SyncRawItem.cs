/*
 * Wraps a Redemption RDOMail as a SyncItem for the Outlook provider. Subject, Body and
 * MessageClass are copied once at construction, while Flags, LastModification and ProviderId are
 * read live from the COM object. Hash combines modification ticks with message flags, and CopyTo
 * clones this item into another wrapper. IsFiltered decides from task fields and a Filter which
 * items stay out of the sync.
 */
using System;
using System.Runtime.InteropServices;
using Redemption;
using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Base;
using System.Linq;
using NLog;

namespace BrivoRio.SyncManager.Providers.Outlook
{
  public sealed class SyncRawItem : SyncItem
  {
    private const int PR_RTF_IN_SYNC = 0x0E1F000B;

    public SyncRawItem(RDOMail rdoMail)
    {
      if (rdoMail == null)
        throw new ArgumentNullException("rdoMail");

      RdoItem = rdoMail;

      Subject = rdoMail.Subject;
      Body = rdoMail.Body;
      MessageClass = rdoMail.MessageClass;

      var parent = rdoMail.Parent as RDOFolder;
      if(parent != null)
        Container = parent.Name;
    }

    public uint           Flags
    {
      get
      {
        var flags = RdoItem[MAPITags.PR_MESSAGE_FLAGS];
        return Convert.ToUInt32(flags);
      }
    }

    public override string    Hash
    {
      // For example "638000000000000000|1": a change to either the modification time or the
      // message flags gives a new hash.
      get { return string.Format("{0}|{1}", LastModification, Flags); }
    }

    public override bool      IsHidden
    {
      get { return false; }
    }

    public override string    ProviderId
    {
      get { return RdoItem.EntryID; }
    }

    public ulong          LastModification
    {
      get { return (ulong) RdoItem.LastModificationTime.Ticks; }
    }

    public RDOMail RdoItem{ get; set; }

    public override void CopyTo(SyncItem item)
    {
      var target     = item as SyncRawItem;
      if (target == null)
        throw new ArgumentException();

      RdoItem.CopyTo(target.RdoItem);
      RdoItem[PR_RTF_IN_SYNC]   = false;

      // The read and sent state of this item is set on the copy target.
      SetItemFlags(target.RdoItem, Flags);
    }

    public override void Save()
    {
      RdoItem.Save();
    }

    public override bool IsFiltered(Filter syncFilter)
    {
      var task    = RdoItem as IRDOTaskItem;
      // IsFiltered returns true to exclude, and any item that is not a task is excluded.
      if (task == null)
        return true;

      if (task.Sensitivity == 2 && !syncFilter.SyncPrivate)
        return true;

      // DateFrom values without a case leave the boundary null and skip the date check. Boundaries
      // count back from local now, so LastWeek excludes a task last modified ten days ago.
      DateTime?     compareBoundary     = null;
      switch(syncFilter.DateFrom)
      {
        case DateFrom.LastWeek:
          compareBoundary = DateTime.Now.AddDays(-7);
          break;

        case DateFrom.LastMonth:
          compareBoundary = DateTime.Now.AddMonths(-1);
          break;

        case DateFrom.Last3Months:
          compareBoundary = DateTime.Now.AddMonths(-3);
          break;

        case DateFrom.Last6Months:
          compareBoundary = DateTime.Now.AddMonths(-6);
          break;

        case DateFrom.Last2Weeks:
          compareBoundary = DateTime.Now.AddDays(-14);
          break;

        case DateFrom.Last3Days:
          compareBoundary = DateTime.Now.AddDays(-3);
          break;
      }

      if(compareBoundary != null && task.LastModificationTime < compareBoundary.Value)
        return true;

      if(syncFilter.IncludesCategories != null)
      {
        foreach(var cat in syncFilter.IncludesCategories)
        {
          if (string.IsNullOrEmpty(cat) || cat.Trim() == "")
            continue;
          // Every non-blank include category must occur in the Categories string, matched as a
          // substring, or the task is excluded.
          if (string.IsNullOrEmpty(task.Categories) || !task.Categories.Contains(cat))
            return true;
        }
      }

      if(syncFilter.ExcludedCategories != null)
      {
        foreach(var cat in syncFilter.ExcludedCategories)
        {
          if (string.IsNullOrEmpty(cat) || cat.Trim() == "")
            continue;
          // Any non-blank excluded category found in Categories excludes the task.
          if (!string.IsNullOrEmpty(task.Categories) && task.Categories.Contains(cat))
            return true;
        }
      }

      return false;
    }

    protected override void DisposeManagedResources()
    { 
      if(RdoItem != null)
      {
        if (Marshal.IsComObject(RdoItem)) Marshal.ReleaseComObject(RdoItem);
        // Nulling the property makes a second Dispose a no-op.
        RdoItem   = null;
      }
    }

    protected override void DisposeUnmanagedResources()
    {
    }

    private static readonly Logger    Log = LogManager.GetCurrentClassLogger();

    private static void SetItemFlags(IRDOMail item, uint flags)
    {
      try
      {
        // UnRead is set when bit 0x1 is clear and Sent when bit 0x8 is clear, so flags 9 gives
        // UnRead false and Sent false; failures are only logged.
        item.UnRead = !((flags & 1) == 1);
        item.Sent = !((flags & 8) == 8);
      }
      catch (Exception ex)
      {
        Log.Debug("Unable to set item '{0}' flags. '{1}'", item.Subject, ex.Message);
      }
    }
  }
}
