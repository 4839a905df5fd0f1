/*
 * Wraps a Google Tasks API task as a SyncItem, copying its id, title, notes and updated stamp at
 * construction and reading the other fields from the wrapped task on demand. CopyTo writes these
 * fields onto an Outlook task held by a SyncRawItem. Save and IsFiltered do nothing, so every
 * Google task passes the filter and writes go through the client.
 */
using System;
using System.Globalization;

using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Outlook;
using NLog;

using BrivoRio.SyncManager.Providers.Base;

namespace BrivoRio.SyncManager.Providers.Google.Tasks
{
  public sealed class SyncTaskItem : SyncItem
  {
    public SyncTaskItem(global::Google.Apis.Tasks.v1.Data.Task task)
    {
      this.Task = task;

      this.ProviderId = task.Id;
      this.Subject    = task.Title;
      this.Body       = task.Notes;
      this.Updated    = task.Updated;
    }

    public string       Updated { get; private set; }

    public override bool IsHidden
    {
      get { return Task.Hidden.GetValueOrDefault(false); }
    }

    public DateTime?    Completed
    {
      get
      {
        DateTime    completedDate;
        // Empty or unparseable strings give null; a Local kind is converted to UTC, while Utc and
        // Unspecified values are returned unchanged.
        if (!string.IsNullOrEmpty(Task.Completed) && DateTime.TryParse(Task.Completed, out completedDate))
        {
          if (completedDate.Kind == DateTimeKind.Local)
            return completedDate.ToUniversalTime();
          return completedDate;
        }
        return null;
      }
    }

    public DateTime?    DueDate
    {
      get
      {
        DateTime    dueDate;
        if (!string.IsNullOrEmpty(Task.Due) && DateTime.TryParse(Task.Due, out dueDate))
        {
          if (dueDate.Kind == DateTimeKind.Local)
            return dueDate.ToUniversalTime();
          return dueDate;
        }
        return null;
      }
    }

    public override string  Hash
    {
      // The hash is the tick count of the parsed Updated stamp, so it changes only when the
      // server's update time changes.
      get { return System.Convert.ToString(DateTime.Parse(Task.Updated).Ticks); }
    }

    public bool IsCompleted
    {
      // Case-insensitive match, so a Status of "Completed" or "COMPLETED" also counts.
      get { return 0 == string.Compare(Task.Status, "completed", true, CultureInfo.InvariantCulture); }
    }

    public override string      MessageClass
    {
      get { return "IPM.Task"; }
    }

    public global::Google.Apis.Tasks.v1.Data.Task Task { get; private set; }

    public override void CopyTo(SyncItem item)
    {
      var rawItem = item as SyncRawItem;

      if (rawItem == null)
        throw new ArgumentException("Item should be SyncRawItem");

      var rdoTask = rawItem.RdoItem as Redemption.RDOTaskItem;

      if (rdoTask == null)
        throw new ArgumentException("RDOTaskItem expected", "item");

      rdoTask.Subject = Subject;
      rdoTask.Body = Body;
      // Missing due and completion dates are written as NullDate instead of leaving the Outlook
      // task's old values.
      rdoTask.DueDate = DueDate.HasValue ? DueDate.Value : NullDate;
      rdoTask.Complete = IsCompleted;
      rdoTask.DateCompleted = Completed.HasValue ? Completed.Value : NullDate;

    }

    /// <summary>
    /// Tasks reach the server through GoogleTasksClient; there is nothing to write here.
    /// </summary>
    public override void Save()
    {
    }

    public override bool IsFiltered(Filter syncFilter)
    {
      return false;
    }

    protected override void DisposeManagedResources()
    {
     }

    protected override void DisposeUnmanagedResources()
    {
    }

    /// <summary>
    /// Value written to Outlook date fields when the Google task has no such date.
    /// </summary>
    private static readonly DateTime      NullDate = new DateTime(4501, 1, 1);

    private static readonly Logger        Log = LogManager.GetCurrentClassLogger();
  }
}
