// Redemption stand-in (Outlook's MAPI stores through the Redemption library): messages, tasks, attachments, recurrence
// and MAPIUtils of namespace Redemption as 001 calls them; every member reads or writes the engine item's property bag.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RedemptionStandIn;

namespace Redemption
{
    public interface IRDOMail
    {
        string EntryID { get; }
        string MessageClass { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        int BodyFormat { get; set; }
        RDOFolder Parent { get; }
        DateTime LastModificationTime { get; }
        bool UnRead { get; set; }
        bool Sent { get; set; }
        string Categories { get; set; }
        int Importance { get; set; }
        int Sensitivity { get; set; }
        int FlagStatus { get; set; }
        bool ReminderSet { get; set; }
        DateTime ReminderTime { get; set; }
        RDOAttachments Attachments { get; }
        object MAPIOBJECT { get; }
        object this[object PropTag] { get; set; }
        int GetIDsFromNames(string GUID, object ID);
        void Save();
        void Delete(object DeleteFlags = null);
        void CopyTo(object DestObj);
        RDOMail Move(object DestFolder);
    }

    public class RDOMail : IRDOMail, ICore
    {
        const int MSGFLAG_READ = 1, MSGFLAG_UNSENT = 8;
        readonly RDOSession session;
        internal readonly Item item;

        internal RDOMail(RDOSession session, Item item)
        {
            this.session = session;
            this.item = item;
        }

        internal static RDOMail Wrap(RDOSession session, Item item)
        {
            return item == null ? null : item.IsTask ? new RDOTaskItem(session, item) : new RDOMail(session, item);
        }

        object ICore.Core { get { return item; } }
        /// <summary>Empty until the item is saved.</summary>
        public string EntryID { get { return item.EntryID ?? ""; } }
        public string MessageClass { get { return item.Str(Tags.MessageClass); } set { item[Tags.MessageClass] = value; } }
        public string Subject { get { return item.Str(Tags.Subject) ?? ""; } set { item[Tags.Subject] = value; } }
        public string Body { get { return item.Str(Tags.Body) ?? ""; } set { item[Tags.Body] = value; } }
        public int BodyFormat { get { return item.Int(Tags.BodyFormat); } set { item[Tags.BodyFormat] = value; } }
        public RDOFolder Parent { get { return session.Wrap(item.Folder); } }
        public DateTime LastModificationTime { get { return item.Date(Tags.LastModificationTime); } }
        public bool UnRead { get { return (item.Int(Tags.MessageFlags) & MSGFLAG_READ) == 0; } set { Flag(MSGFLAG_READ, !value); } }
        public bool Sent { get { return (item.Int(Tags.MessageFlags) & MSGFLAG_UNSENT) == 0; } set { Flag(MSGFLAG_UNSENT, !value); } }
        public string Categories { get { return item.Str(Tags.FriendlyTag("Categories")) ?? ""; } set { item[Tags.FriendlyTag("Categories")] = value; } }
        public int Importance { get { return item[Tags.Importance] == null ? 1 : item.Int(Tags.Importance); } set { item[Tags.Importance] = value; } }
        public int Sensitivity { get { return item.Int(Tags.Sensitivity); } set { item[Tags.Sensitivity] = value; } }
        public int FlagStatus { get { return item.Int(Tags.FlagStatus); } set { item[Tags.FlagStatus] = value; } }
        public bool ReminderSet { get { return item.Bool(Tags.FriendlyTag("ReminderSet")); } set { item[Tags.FriendlyTag("ReminderSet")] = value; } }
        public DateTime ReminderTime { get { return item.Date(Tags.FriendlyTag("ReminderTime")); } set { item.SetDate(Tags.FriendlyTag("ReminderTime"), value); } }
        public RDOAttachments Attachments { get { return new RDOAttachments(item); } }
        /// <summary>The engine item, for MAPIUtils.</summary>
        public object MAPIOBJECT { get { return item; } }
        public object this[object PropTag] { get { return item[Tags.Tag(PropTag)]; } set { item[Tags.Tag(PropTag)] = value; } }
        public int GetIDsFromNames(string GUID, object ID) { return Tags.IdOfName(GUID, ID); }
        public void Save() { item.Save(); }
        /// <summary>
        /// DeleteFlags is ignored in this stub, unlike Redemption, where the flags choose how the
        /// item is deleted.
        /// </summary>
        public void Delete(object DeleteFlags = null) { item.Delete(); }

        /// <summary>To a folder: appends a copy there. To an item: copies this item's properties onto it.</summary>
        public void CopyTo(object DestObj)
        {
            var target = (DestObj as ICore)?.Core;
            if (target is Item other)
                item.CopyInto(other);
            else
                item.CopyTo(RDOFolder.Core<Folder>(DestObj));
        }

        public RDOMail Move(object DestFolder) { return Wrap(session, item.MoveTo(RDOFolder.Core<Folder>(DestFolder))); }

        void Flag(int bit, bool on) { item[Tags.MessageFlags] = on ? item.Int(Tags.MessageFlags) | bit : item.Int(Tags.MessageFlags) & ~bit; }
    }

    public interface IRDOTaskItem : IRDOMail
    {
        DateTime DueDate { get; set; }
        DateTime DateCompleted { get; set; }
        bool Complete { get; set; }
        rdoTaskStatus Status { get; set; }
        int PercentComplete { get; set; }
        string Owner { get; set; }
        string Companies { get; set; }
        string Mileage { get; set; }
        string BillingInformation { get; set; }
        int TotalWork { get; set; }
        int ActualWork { get; set; }
        bool IsRecurring { get; }
        RDORecurrencePattern GetRecurrencePattern();
    }

    public class RDOTaskItem : RDOMail, IRDOTaskItem
    {
        internal RDOTaskItem(RDOSession session, Item item) : base(session, item) { }

        static int T(string name) { return Tags.FriendlyTag(name); }

        public DateTime DueDate { get { return item.Date(T("DueDate")); } set { item.SetDate(T("DueDate"), value); } }
        public DateTime DateCompleted { get { return item.Date(T("DateCompleted")); } set { item.SetDate(T("DateCompleted"), value); } }

        /// <summary>Setting it also sets Status and PercentComplete, as Outlook does.</summary>
        public bool Complete
        {
            get { return item.Bool(T("Complete")); }
            set
            {
                item[T("Complete")] = value;
                if (value || Status == rdoTaskStatus.olTaskComplete)
                {
                    Status = value ? rdoTaskStatus.olTaskComplete : rdoTaskStatus.olTaskNotStarted;
                    PercentComplete = value ? 100 : 0;
                }
            }
        }

        public rdoTaskStatus Status { get { return (rdoTaskStatus)item.Int(T("Status")); } set { item[T("Status")] = (int)value; } }
        /// <summary>0..100; kept as MAPI's fraction 0..1.</summary>
        public int PercentComplete { get { return (int)Math.Round(Convert.ToDouble(item[T("PercentComplete")] ?? 0.0) * 100); } set { item[T("PercentComplete")] = value / 100.0; } }
        public string Owner { get { return item.Str(T("Owner")); } set { item[T("Owner")] = value; } }
        public string Companies { get { return item.Str(T("Companies")); } set { item[T("Companies")] = value; } }
        public string Mileage { get { return item.Str(T("Mileage")); } set { item[T("Mileage")] = value; } }
        public string BillingInformation { get { return item.Str(T("BillingInformation")); } set { item[T("BillingInformation")] = value; } }
        public int TotalWork { get { return item.Int(T("TotalWork")); } set { item[T("TotalWork")] = value; } }
        public int ActualWork { get { return item.Int(T("ActualWork")); } set { item[T("ActualWork")] = value; } }
        public bool IsRecurring { get { return item.Recurrence != null; } }

        public RDORecurrencePattern GetRecurrencePattern()
        {
            return new RDORecurrencePattern(item.Recurrence ?? throw new InvalidOperationException("The task is not recurring"));
        }
    }

    public class RDOAttachments : IEnumerable
    {
        readonly Item item;

        internal RDOAttachments(Item item) { this.item = item; }

        public int Count { get { return item.Attachments.Count; } }
        public RDOAttachment Item(object Index) { return new RDOAttachment(item.Attachments[Convert.ToInt32(Index) - 1]); }

        /// <summary>Source: an attachment of another item, copied onto this one.</summary>
        public RDOAttachment Add(object Source)
        {
            // Only an RDOAttachment is accepted as the source here; any other source, such as a
            // file path, which Redemption's Attachments.Add also takes, throws
            // NotSupportedException.
            var a = (Source as RDOAttachment)?.attachment.Clone(item) ?? throw new NotSupportedException("Attachments.Add takes an RDOAttachment");
            item.Attachments.Add(a);
            item.Dirty = true;
            return new RDOAttachment(a);
        }

        public IEnumerator GetEnumerator() { return item.Attachments.Select(a => new RDOAttachment(a)).GetEnumerator(); }
    }

    public class RDOAttachment
    {
        internal readonly Attachment attachment;

        internal RDOAttachment(Attachment attachment) { this.attachment = attachment; }

        public string FileName { get { return attachment.FileName; } }

        public int Position
        {
            get { return attachment.Position; }
            set
            {
                attachment.Position = value;
                attachment.Owner.Dirty = true;
            }
        }
    }

    public class RDORecurrencePattern
    {
        readonly Recurrence r;

        internal RDORecurrencePattern(Recurrence r) { this.r = r; }

        public rdoRecurrenceType RecurrenceType { get { return (rdoRecurrenceType)r.Type; } }
        public int DayOfMonth { get { return r.DayOfMonth; } }
        public int DayOfWeekMask { get { return r.DayOfWeekMask; } }
        public string Description { get { return r.Description; } }
        public int Duration { get { return r.Duration; } }
        public DateTime StartTime { get { return r.StartTime; } }
        public DateTime EndTime { get { return r.EndTime; } }
        public IList<DateTime> Exceptions { get { return r.Exceptions.AsReadOnly(); } }
        public int Instance { get { return r.Instance; } }
        public int Interval { get { return r.Interval; } }
        public int MonthOfYear { get { return r.MonthOfYear; } }
        public bool NoEndDate { get { return r.NoEndDate; } }
        public int Occurrences { get { return r.Occurrences; } }
        public DateTime PatternStartDate { get { return r.PatternStartDate; } }
        public DateTime PatternEndDate { get { return r.PatternEndDate; } }
        public bool REgenerate { get { return r.Regenerate; } }
    }

    public class MAPIUtils
    {
        /// <summary>Sets one property on a MAPIOBJECT, and saves the item when bSave.</summary>
        public void HrSetOneProp(object MAPIProp, int PropTag, object Value, bool bSave)
        {
            var item = (Item)MAPIProp;
            item[PropTag] = Value;
            if (bSave)
                item.Save();
        }

        /// <summary>
        /// The body is empty in this stub, whereas Redemption's Cleanup releases the MAPI
        /// references it holds.
        /// </summary>
        public void Cleanup() { }
    }
}
