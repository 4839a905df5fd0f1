// Stands in for the Google Tasks API v1 data classes (Google.Apis.Tasks.v1.Data); dates are RFC 3339 strings.
using System.Collections.Generic;

namespace Google.Apis.Tasks.v1.Data
{
    /// <summary>
    /// The real Task also has Parent, Position, Kind, ETag and SelfLink, which this stub leaves
    /// out.
    /// </summary>
    public class Task
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        /// <summary>"needsAction" or "completed".</summary>
        public string Status { get; set; }
        public string Due { get; set; }
        public string Completed { get; set; }
        public string Updated { get; set; }
        public bool? Hidden { get; set; }
        public bool? Deleted { get; set; }
    }

    public class TaskList
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Updated { get; set; }
    }

    public class Tasks
    {
        public IList<Task> Items { get; set; }
        public string NextPageToken { get; set; }
    }

    public class TaskLists
    {
        public IList<TaskList> Items { get; set; }
    }
}
