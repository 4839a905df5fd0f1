/*
 * Tells whether two Google tasks carry the same Updated timestamp by parsing both strings and
 * requiring an exact match.
 */
using System;
using Google.Apis.Tasks.v1.Data;

namespace BrivoRio.SyncManager.Providers.Google.Tasks
{
    static class GoogleApiExtensions
    {
        /// <summary>
        /// Compare updates times
        /// </summary>
        /// <param name="task1"></param>
        /// <param name="task2"></param>
        /// <returns>If times are equal</returns>
        public static bool IsSameModification(this Task task1, Task task2)
        {
            // An Updated string that cannot be parsed, including null, raises ArgumentException
            // naming that argument. Equal means equal ticks, so a one-millisecond difference
            // counts as different.
            DateTime t1, t2;
            if (!DateTime.TryParse(task1.Updated, out t1))
                throw new ArgumentException("task1");
            if (!DateTime.TryParse(task2.Updated, out t2))
                throw new ArgumentException("task2");

            return t1.CompareTo(t2) == 0;
        }
    }
}
