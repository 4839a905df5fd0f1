// Stands in for the Google Tasks server: the task lists and tasks of one account, kept in the file named by GOOGLE_TASKS_STORE.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Google.Apis.Tasks.v1
{
    using Google.Apis.Tasks.v1.Data;

    /// <summary>
    /// The store file is JSON (written indented, may be written by hand):
    /// { "lists": [ { "id": "l1", "title": "Default List", "updated": "2024-05-01T09:00:00.000Z",
    ///                "tasks": [ { "id": "t1", "title": "…", "notes": "…", "status": "needsAction" | "completed",
    ///                             "due": "RFC 3339", "completed": "RFC 3339", "updated": "RFC 3339",
    ///                             "hidden": false, "deleted": false } ] } ] }
    /// Only the ids are needed; other fields may be left out. Lists and tasks keep file order, new ones go last.
    /// A missing file is an empty store, created by the first change. Deleted tasks stay, marked "deleted".
    /// Page tokens are the offset of a page's first task among the tasks a list request shows.
    /// </summary>
    internal sealed class TaskStore
    {
        private const string PathVariable = "GOOGLE_TASKS_STORE";
        private const int DefaultPageSize = 20;

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.Indented
        };

        private string path;

        public List<StoredList> Lists { get; set; } = new List<StoredList>();

        /// <summary>Reads the store as the file holds it now.</summary>
        internal static TaskStore Load()
        {
            var path = Environment.GetEnvironmentVariable(PathVariable);
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException(PathVariable + " does not name the task store file");
            var store = File.Exists(path) ? JsonConvert.DeserializeObject<TaskStore>(File.ReadAllText(path), Settings) : null;
            store = store ?? new TaskStore();
            store.path = path;
            return store;
        }

        internal TaskLists ListLists()
        {
            return new TaskLists { Items = this.Lists.Cast<TaskList>().ToList() };
        }

        internal TaskList InsertList(TaskList body)
        {
            var list = new StoredList { Id = NewId(), Title = body.Title, Updated = Now() };
            this.Lists.Add(list);
            this.Save();
            return list;
        }

        internal Data.Tasks ListTasks(string listId, TasksResource.ListRequest request)
        {
            var shown = this.FindList(listId).Tasks.Where(t =>
                (request.ShowDeleted == true || t.Deleted != true) &&
                (request.ShowHidden == true || t.Hidden != true) &&
                (request.ShowCompleted != false || !string.Equals(t.Status, "completed", StringComparison.OrdinalIgnoreCase))).ToList();

            int start = 0;
            if (!string.IsNullOrEmpty(request.PageToken) &&
                (!int.TryParse(request.PageToken, NumberStyles.None, CultureInfo.InvariantCulture, out start) || start > shown.Count))
                throw new GoogleApiRequestException("400 Invalid Value: page token '" + request.PageToken + "'");
            if (request.MaxResults < 1)
                throw new GoogleApiRequestException("400 Invalid Value: maxResults " + request.MaxResults);

            var end = (int)Math.Min(shown.Count, start + (request.MaxResults ?? DefaultPageSize));
            return new Data.Tasks
            {
                Items = shown.GetRange(start, end - start),
                NextPageToken = end < shown.Count ? end.ToString(CultureInfo.InvariantCulture) : null
            };
        }

        internal Task GetTask(string listId, string taskId)
        {
            return FindTask(this.FindList(listId), taskId);
        }

        internal Task InsertTask(string listId, Task body)
        {
            var list = this.FindList(listId);
            var task = new Task
            {
                Id = NewId(),
                Title = body.Title,
                Notes = body.Notes,
                Status = body.Status ?? "needsAction",
                Due = body.Due,
                Completed = body.Completed,
                Hidden = body.Hidden,
                Updated = Now()
            };
            list.Tasks.Add(task);
            this.Save();
            return task;
        }

        /// <summary>Changes only the fields that the body sets.</summary>
        internal Task PatchTask(string listId, string taskId, Task body)
        {
            var task = FindTask(this.FindList(listId), taskId);
            task.Title = body.Title ?? task.Title;
            task.Notes = body.Notes ?? task.Notes;
            task.Status = body.Status ?? task.Status;
            task.Due = body.Due ?? task.Due;
            task.Completed = body.Completed ?? task.Completed;
            task.Hidden = body.Hidden ?? task.Hidden;
            task.Deleted = body.Deleted ?? task.Deleted;
            task.Updated = Now();
            this.Save();
            return task;
        }

        /// <summary>Replaces the task's fields with the body's: a field the body leaves unset is cleared.</summary>
        internal Task UpdateTask(string listId, string taskId, Task body)
        {
            var task = FindTask(this.FindList(listId), taskId);
            task.Title = body.Title;
            task.Notes = body.Notes;
            task.Status = body.Status ?? "needsAction";
            task.Due = body.Due;
            task.Completed = body.Completed;
            task.Hidden = body.Hidden;
            task.Updated = Now();
            this.Save();
            return task;
        }

        internal string DeleteTask(string listId, string taskId)
        {
            var task = FindTask(this.FindList(listId), taskId);
            task.Deleted = true;
            task.Updated = Now();
            this.Save();
            return string.Empty;
        }

        private StoredList FindList(string listId)
        {
            return this.Lists.FirstOrDefault(l => l.Id == listId)
                ?? throw new GoogleApiRequestException("404 Not Found: no task list '" + listId + "'");
        }

        private static Task FindTask(StoredList list, string taskId)
        {
            return list.Tasks.FirstOrDefault(t => t.Id == taskId)
                ?? throw new GoogleApiRequestException("404 Not Found: no task '" + taskId + "' in list '" + list.Id + "'");
        }

        private void Save()
        {
            File.WriteAllText(this.path, JsonConvert.SerializeObject(this, Settings));
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>The current time in RFC 3339 (UTC, milliseconds).</summary>
        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        internal sealed class StoredList : TaskList
        {
            [JsonProperty(Order = 1)]
            public List<Task> Tasks { get; set; } = new List<Task>();
        }
    }
}
