// Redemption stand-in (Outlook's MAPI stores): property tags, named-property ids and value types of the store engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;

namespace RedemptionStandIn
{
    internal static class Tags
    {
        public const int PT_LONG = 0x3, PT_DOUBLE = 0x5, PT_BOOLEAN = 0xB, PT_I8 = 0x14, PT_STRING8 = 0x1E, PT_UNICODE = 0x1F, PT_SYSTIME = 0x40, PT_BINARY = 0x102;
        public const int Subject = 0x0037001E, Body = 0x1000001E, MessageClass = 0x001A001E, LastModificationTime = 0x30080040,
            CreationTime = 0x30070040, MessageFlags = 0x0E070003, Importance = 0x00170003, Sensitivity = 0x00360003,
            FlagStatus = 0x10900003, BodyFormat = 0x10160003;
        public const string PSETID_Task = "{00062003-0000-0000-C000-000000000046}", PSETID_Common = "{00062008-0000-0000-C000-000000000046}",
            PS_PUBLIC_STRINGS = "{00020329-0000-0000-C000-000000000046}";
        /// <summary>Outlook's "no date": a date property set to it is removed, an absent one reads as it.</summary>
        public static readonly DateTime None = new DateTime(4501, 1, 1);

        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<KeyValuePair<string, object>> names = new List<KeyValuePair<string, object>>();
        static readonly Dictionary<string, int> friendly = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<int, string> friendlyNames = new Dictionary<int, string>();

        static Tags()
        {
            // Categories and Companies are kept as single strings here, while in MAPI both are
            // multi-valued string properties.
            object[] table = {
                "Subject", Subject, "Body", Body, "LastModificationTime", LastModificationTime, "CreationTime", CreationTime,
                "MessageFlags", MessageFlags, "Importance", Importance, "Sensitivity", Sensitivity, "FlagStatus", FlagStatus, "BodyFormat", BodyFormat,
                "StartDate", Named(PSETID_Task, 0x8104, PT_SYSTIME), "DueDate", Named(PSETID_Task, 0x8105, PT_SYSTIME),
                "Status", Named(PSETID_Task, 0x8101, PT_LONG), "PercentComplete", Named(PSETID_Task, 0x8102, PT_DOUBLE),
                "Complete", Named(PSETID_Task, 0x811C, PT_BOOLEAN), "DateCompleted", Named(PSETID_Task, 0x810F, PT_SYSTIME),
                "ActualWork", Named(PSETID_Task, 0x8110, PT_LONG), "TotalWork", Named(PSETID_Task, 0x8111, PT_LONG),
                "Owner", Named(PSETID_Task, 0x811F, PT_STRING8), "ReminderTime", Named(PSETID_Common, 0x8502, PT_SYSTIME),
                "ReminderSet", Named(PSETID_Common, 0x8503, PT_BOOLEAN), "Mileage", Named(PSETID_Common, 0x8534, PT_STRING8),
                "BillingInformation", Named(PSETID_Common, 0x8535, PT_STRING8), "Companies", Named(PSETID_Common, 0x8539, PT_STRING8),
                "Categories", Named(PS_PUBLIC_STRINGS, "Keywords", PT_STRING8) };
            for (int i = 0; i < table.Length; i += 2)
            {
                friendly[(string)table[i]] = (int)table[i + 1];
                friendlyNames[(int)table[i + 1]] = (string)table[i];
            }
        }

        /// <summary>The id of a named property in the high 16 bits (type bits 0), stable for the process.</summary>
        public static int IdOfName(string guid, object nameOrId)
        {
            string key = new Guid(guid).ToString("B").ToUpperInvariant() + "|" + (nameOrId is string ? nameOrId : "0x" + Convert.ToInt32(nameOrId).ToString("X4"));
            lock (ids)
            {
                if (!ids.TryGetValue(key, out int id))
                {
                    // Ids count up from 0x8000 in first-use order for the whole process, while
                    // MAPI keeps a separate name-to-id map in each store, so in MAPI one name may
                    // get different ids in different stores.
                    ids[key] = id = 0x8000 + names.Count;
                    names.Add(new KeyValuePair<string, object>(new Guid(guid).ToString("B").ToUpperInvariant(), nameOrId is string ? nameOrId : Convert.ToInt32(nameOrId)));
                }
                return id << 16;
            }
        }

        public static int Named(string guid, object nameOrId, int type) { return IdOfName(guid, nameOrId) | type; }

        /// <summary>Guid and name (string) or id (int) of a named property tag; null for an ordinary tag.</summary>
        public static KeyValuePair<string, object>? NameOf(int tag)
        {
            int id = (tag >> 16) & 0xFFFF;
            lock (ids)
                return id >= 0x8000 && id - 0x8000 < names.Count ? names[id - 0x8000] : (KeyValuePair<string, object>?)null;
        }

        public static int FriendlyTag(string name) { return friendly.TryGetValue(name, out int t) ? t : 0; }
        public static string FriendlyName(int tag) { return friendlyNames.TryGetValue(tag, out string n) ? n : null; }

        public static int Tag(object tag) { return tag is uint u ? unchecked((int)u) : tag is long l ? unchecked((int)l) : Convert.ToInt32(tag); }
        public static int Norm(int tag) { return (tag & 0xFFFF) == PT_UNICODE ? (tag & ~0xFFFF) | PT_STRING8 : tag; }

        /// <summary>A value in the type of the tag; null means "absent" (also for a 4501-01-01 date).</summary>
        public static object Coerce(int tag, object v)
        {
            if (v == null || v is DBNull || v is System.Reflection.Missing)
                return null;
            var inv = CultureInfo.InvariantCulture;
            switch (tag & 0xFFFF)
            {
                case PT_LONG: return Convert.ToInt32(v, inv);
                case PT_DOUBLE: return Convert.ToDouble(v, inv);
                case PT_BOOLEAN: return Convert.ToBoolean(v, inv);
                case PT_I8: return Convert.ToInt64(v, inv);
                case PT_STRING8: case PT_UNICODE: return Convert.ToString(v, inv);
                case PT_BINARY: return v is string s ? Convert.FromBase64String(s) : (byte[])v;
                case PT_SYSTIME:
                    DateTime d = v is string t ? XmlConvert.ToDateTime(t, XmlDateTimeSerializationMode.RoundtripKind) : Convert.ToDateTime(v, inv);
                    return d.Year == None.Year ? (object)null : Utc(d);
                default: return v;
            }
        }

        /// <summary>A raw MAPI time is UTC: a local time is converted, an unspecified one taken as UTC.</summary>
        public static DateTime Utc(DateTime d) { return d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc); }

        public static string Format(object v)
        {
            if (v is DateTime d)
                return d.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture);
            if (v is bool b)
                return b ? "true" : "false";
            return v is byte[] bytes ? Convert.ToBase64String(bytes) : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// EntryIDs here are the 32 hex digits of a new GUID, while a real MAPI entry id is a
        /// longer binary id that begins with four flag bytes and the provider's 16-byte identifier.
        /// </summary>
        public static string NewId() { return Guid.NewGuid().ToString("N").ToUpperInvariant(); }

        public static COMException NotFound(string what) { return new COMException(what + " not found (MAPI_E_NOT_FOUND)", unchecked((int)0x8004010F)); }
    }

    /// <summary>Implemented by the stand-in's public objects, to reach the engine object behind them.</summary>
    internal interface ICore
    {
        object Core { get; }
    }
}
