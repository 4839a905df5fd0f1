/*
 * Wraps the Google Tasks API for one task list, turning Outlook task items into Google tasks and
 * Google tasks back into SyncTaskItem objects. Task inserts, updates, deletes and page reads go
 * through RetryAgent. Inserts and updates are followed by a Get, so the item that is returned and
 * cached is the server's copy. The taskCache is filled by AddItem, UpdateItem and enumeration of
 * FetchTasks, and DeleteTask removes entries from it. GetTask reads only that cache, so FetchTasks
 * must be enumerated before GetTask can find tasks already on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;

using Google;
using Google.Apis.Authentication;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Tasks.v1;
using Google.Apis.Tasks.v1.Data;

using DotNetOpenAuth.OAuth2;

using NLog;

using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Base;
using BrivoRio.SyncManager.Providers.Outlook;
using BrivoRio.SyncManager.Storage;

namespace BrivoRio.SyncManager.Providers.Google.Tasks
{
    public class GoogleTasksClient : IProviderAdmin
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IAuthenticator authenticator;
        private readonly string account;
        private readonly string accessToken;
        private readonly string taskListId;

        /// <summary>
        /// Keyed by Google task id and holds the last server copy seen for each task, so GetTask
        /// can answer without a request.
        /// </summary>
        private readonly ObjectCache<SyncTaskItem> taskCache = new ObjectCache<SyncTaskItem>();

        public GoogleTasksClient(string taskListId, Guid account, StorageFactory factory, string accessToken)
        {
            this.account = account.ToString();
            this.taskListId = taskListId;
            this.accessToken = accessToken;

            // The service is built around the authenticator, so the authenticator is created
            // first. Its callback reads accessToken, which is assigned above.
            this.authenticator = this.CreateAuthenticator();
            this.Service = new TasksService(this.authenticator);
        }

        /// <summary>
        /// Returns null when the task lists cannot be fetched or none come back. Otherwise ToArray
        /// runs the deferred Select in GetAvailableFolders.
        /// </summary>
        public ProviderInfo? GetProviderInfo()
        {
            var folders = this.GetAvailableFolders();
            if (folders == null)
                return null;

            var info = new ProviderInfo
                           {
                               AvailableFolders = folders.ToArray()
                           };
            return info;
        }

        private IEnumerable<ProviderFolder> GetAvailableFolders()
        {

            IList<TaskList> taskLists = null;
            try
            {
                // Any failure here is logged and treated the same as having no lists.
                taskLists = this.Service.Tasklists.List().Fetch().Items;
            }
            catch (Exception e)
            {
                Log.Error("Unable to fetch task lists", e);
            }
            if (taskLists == null)
            {
                Log.Debug("No TaskLists found");
                return null;
            }
            // A list is marked default only when its title matches "Default List" exactly, case
            // included.
            return taskLists.Select((taskList) => new ProviderFolder
            {
                Id = taskList.Id,
                Name = taskList.Title,
                IsDefault = taskList.Title == "Default List"
            });
        }

        public TasksService Service { get; private set; }

        private static class RetryAgent
        {
            /// <summary>
            /// Runs the action up to three times and retries only on GoogleApiRequestException, so
            /// any other exception escapes at once. It sleeps 1, 4 and then 10 seconds after the
            /// failed attempts. A call that fails every time therefore blocks about 15 seconds
            /// before the last error is thrown.
            /// </summary>
            public static TResult ExecuteAction<TResult>(Func<TResult> action)
            {
                GoogleApiRequestException lastError = null;
                var secDelays = new[] { 1, 4, 10 };
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        return action();
                    }
                    catch (GoogleApiRequestException e)
                    {
                        lastError = e;
                        Thread.Sleep(TimeSpan.FromSeconds(secDelays[i]));
                    }
                }
                throw lastError;
            }

            /// <summary>
            /// Adapts a void action to the generic overload by returning null, so both overloads
            /// follow the same retry rules.
            /// </summary>
            public static void ExecuteAction(Action action)
            {
                ExecuteAction(
                    () =>
                    {
                        action();
                        return (object)null;
                    });
            }
        }

        /// <summary>
        /// Subject maps to Title and body to Notes. Due and completed dates are set only when
        /// present. A completion date also sets Status to "completed".
        /// </summary>
        public static Task CreateTask(SyncTaskItem sourceItem)
        {
            //http://code.google.com/intl/ru-RU/apis/tasks/v1/reference.html#resource

            if (sourceItem == null)
                throw new ArgumentNullException("sourceItem");

            var googleTask = new Task
                                 {
                                     Title = sourceItem.Subject,
                                     Notes = sourceItem.Body
                                 };
            // XmlConvert with Utc mode shifts a local time to UTC and writes it as an xs:dateTime
            // string ending in Z.
            if (sourceItem.DueDate != null)
                googleTask.Due = XmlConvert.ToString(sourceItem.DueDate.Value, XmlDateTimeSerializationMode.Utc);

            if (sourceItem.Completed != null)
            {
                googleTask.Status = "completed";
                googleTask.Completed = XmlConvert.ToString(sourceItem.Completed.Value, XmlDateTimeSerializationMode.Utc);
            }
            return googleTask;
        }

        public static Task CreateTask(SyncRawItem sourceItem)
        {
            //http://code.google.com/intl/ru-RU/apis/tasks/v1/reference.html#resource

            if (sourceItem == null)
                throw new ArgumentNullException("sourceItem");

            // Only a Redemption RDOTaskItem payload is accepted. Any other RdoItem, or none,
            // raises ArgumentException.
            var rdoItem = sourceItem.RdoItem as Redemption.RDOTaskItem;
            if (rdoItem == null)
                throw new ArgumentException("Expect RDOTaskItem");

            var googleTask = new Task
            {
                Title = rdoItem.Subject,
                Notes = rdoItem.Body,
            };
            // Redemption dates whose year is 4501 are treated as unset, so no Due or Completed
            // value is sent for them.
            const int UndefinedYear = 4501;
            if (rdoItem.DueDate.Year != UndefinedYear)
                googleTask.Due = XmlConvert.ToString(rdoItem.DueDate, XmlDateTimeSerializationMode.Utc);

            if (rdoItem.DateCompleted.Year != UndefinedYear)
            {
                googleTask.Status = "completed";
                googleTask.Completed = XmlConvert.ToString(rdoItem.DateCompleted, XmlDateTimeSerializationMode.Utc);
            }

            return googleTask;
        }

        public SyncItem AddItem(SyncItem item)
        {
            //https://code.google.com/p/google-api-dotnet-client/wiki/APIs#Tasks_API
            Log.Debug("Adding new task Title = '{0}'", item.Subject);


            var googleTask = CreateTask(item as SyncRawItem);
            if (googleTask == null)
                throw new ArgumentException("item should be SyncRawItem");

            try
            {
                // Inserts the task, then reads it back by its new id. The two Updated values are
                // compared so that a server-side change after the insert appears in the debug log.
                var newTask = RetryAgent.ExecuteAction(() => Service.Tasks.Insert(googleTask, taskListId).Fetch());
                var insertedNewTask = RetryAgent.ExecuteAction(() => Service.Tasks.Get(taskListId, newTask.Id).Fetch());

                if (!newTask.IsSameModification(insertedNewTask))
                { Log.Debug("Item '{0}' update time changed after insert"); }

                Log.Debug("Created item '{0}'. Updated: '{1}'", newTask.Title, newTask.Updated);

                var addedItem = new SyncTaskItem(insertedNewTask);
                // The cache entry is keyed by the inserted id and holds the copy that was read
                // back.
                this.taskCache.AddOrUpdate(newTask.Id, addedItem);

                return addedItem;
            }
            catch (Exception e)
            {
                // Failures, including exhausted retries, are logged and rethrown so the caller
                // still sees them.
                Log.Error("Unable to add task", e);
                throw;
            }


        }

        public void DeleteTask(string id)
        {
            Log.Debug("Deleting task Id = '{0}'", id);
            try
            {
                // The cache entry is removed only after the delete succeeds, so a failed delete
                // leaves it in place.
                RetryAgent.ExecuteAction(() => Service.Tasks.Delete(taskListId, id).Fetch());
                this.taskCache.TryRemove(id);
            }
            catch (Exception e)
            {
                Log.Error("Unable to delete Task", e);
                throw;
            }
        }

        /// <summary>
        /// This is an iterator, so no request is made until the result is enumerated, and each
        /// enumeration starts again from the first page. Deleted tasks are excluded while hidden
        /// and completed ones are included. Tasks enter the cache as they are yielded, so a caller
        /// that stops early leaves later tasks uncached.
        /// </summary>
        public IEnumerable<SyncItem> FetchTasks()
        {
            Log.Debug("Fetching task list '{0}' items", taskListId);
            var listRequest = Service.Tasks.List(taskListId);
            listRequest.ShowDeleted = false;
            listRequest.ShowHidden = true;
            listRequest.ShowCompleted = true;

            global::Google.Apis.Tasks.v1.Data.Tasks tasks = null;
            do
            {
                try
                {
                    tasks = RetryAgent.ExecuteAction(() => listRequest.Fetch());
                }
                catch (Exception e)
                {
                    Log.Error("Unable to Fetch Tasks", e);
                    throw;
                }
                // A page with no items ends paging even if it carried a next-page token.
                if (tasks != null && tasks.Items != null)
                {
                    foreach (var task in tasks.Items.Where(t => !IsEmptyTask(t)))
                    {
                        var taskItem = new SyncTaskItem(task);
                        this.taskCache.AddOrUpdate(task.Id, taskItem);
                        yield return taskItem;
                    }
                    // The next Fetch continues from this page's token. The loop stops once the
                    // token is empty.
                    listRequest.PageToken = tasks.NextPageToken;
                }
                else
                    break;
            } while (!string.IsNullOrEmpty(tasks.NextPageToken));
        }

        /// <summary>
        /// Creates a new list on the account and returns its id, with no retry and no error
        /// logging. This client keeps working on the list it was constructed with.
        /// </summary>
        public string CreateTaskList(string name)
        {
            Log.Debug("Creating task list '{0}'", name);
            TaskList newTaskList = Service.Tasklists.Insert(new TaskList { Title = name }).Fetch();

            return newTaskList.Id;
        }

        public SyncItem GetTask(string id)
        {
            Log.Debug("Fetching Task Id = '{0}'", id);
            try
            {
                SyncTaskItem t;
                // Only the cache is consulted. A task this client has not fetched, added or
                // updated returns null and is not requested from the server.
                if (this.taskCache.TryGet(id, out t))
                    return t;

                Log.Debug("Task Id = '{0}'not fond in Cache", id);
                return null;
            }
            catch (Exception e)
            {
                Log.Error("Unable to Get Task", e);
                throw;
            }
        }


        /// <summary>
        /// Update an existing SyncItem task  (other properties not available to synchroServices are intentionaly lost)
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="syncItem"></param>
        /// <returns></returns>
        public SyncItem UpdateItem(string taskId, SyncRawItem syncItem)
        {
            Log.Debug("Updating task Id = '{0}'.", taskId);

            try
            {
                // A payload that is not an RDOTaskItem throws ArgumentException here, which the
                // catch below logs and rethrows.
                var newTask = CreateTask(syncItem);

                // The update replaces the whole task, so a cleared due date or completion is
                // cleared on the server too. Its result is discarded. The follow-up Get supplies
                // the state that is returned and cached.
                RetryAgent.ExecuteAction(
                    () => Service.Tasks.Update(newTask, taskListId, taskId).Fetch());

                var updTask = RetryAgent.ExecuteAction(() => Service.Tasks.Get(taskListId, taskId).Fetch());

                var updatedItem = new SyncTaskItem(updTask);
                this.taskCache.AddOrUpdate(updTask.Id, updatedItem);

                return updatedItem;
            }
            catch (Exception e)
            {
                Log.Error("Unable to Update task", e);
                throw;
            }
        }

        private static bool IsEmptyTask(Task task)
        {
            // A task with no title, due date or notes is dropped by FetchTasks, whatever its
            // status.
            return string.IsNullOrEmpty(task.Title) && string.IsNullOrEmpty(task.Due) && string.IsNullOrEmpty(task.Notes);
        }

        private IAuthenticator CreateAuthenticator()
        {
            var provider = new NativeApplicationClient(GoogleAuthenticationServer.Description)
            {
                ClientIdentifier = "YOUR_CLIENT_ID",
                ClientSecret = "YOUR_CLIENT_SECRET"
            };

            // The authenticator gets its authorization state from GetAuthorization.
            return new OAuth2Authenticator<NativeApplicationClient>(provider, this.GetAuthorization);
        }

        private IAuthorizationState GetAuthorization(NativeApplicationClient client)
        {
            // The state carries only the access token passed to the constructor and sets no
            // refresh token.
            var state = new AuthorizationState(null)
                            {
                                AccessToken = this.accessToken
                            };

            return state;
        }
    }
}
