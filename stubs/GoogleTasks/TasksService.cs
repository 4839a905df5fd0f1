// Stands in for the Google Tasks API v1 service of the old Google API client: each request is run on the local TaskStore.
using System;
using Google.Apis.Authentication;

namespace Google.Apis.Tasks.v1
{
    using Google.Apis.Tasks.v1.Data;

    public class TasksService
    {
        private readonly IAuthenticator authenticator;

        public TasksService(IAuthenticator authenticator)
        {
            this.authenticator = authenticator;
            this.Tasklists = new TasklistsResource(this);
            this.Tasks = new TasksResource(this);
        }

        public TasklistsResource Tasklists { get; private set; }
        public TasksResource Tasks { get; private set; }

        /// <summary>Refuses a request without an access token, then runs it on the store as the file holds it now.</summary>
        internal T Execute<T>(Func<TaskStore, T> work)
        {
            var token = this.authenticator == null ? null : this.authenticator.GetAccessToken();
            // Only a missing token is refused, and that happens here before any work; the real
            // server also answers 401 to an expired or wrong token.
            if (string.IsNullOrEmpty(token))
                throw new GoogleApiRequestException("401 Login Required: the request carries no access token");
            // Every request reloads the store file and runs on it, where the real service sends
            // the request over HTTP to the Tasks API.
            return work(TaskStore.Load());
        }
    }

    public class ServiceRequest<TResponse>
    {
        private readonly TasksService service;
        internal Func<TaskStore, TResponse> Work;

        internal ServiceRequest(TasksService service, Func<TaskStore, TResponse> work)
        {
            this.service = service;
            this.Work = work;
        }

        public TResponse Fetch()
        {
            return this.service.Execute(this.Work);
        }
    }

    public class TasklistsResource
    {
        private readonly TasksService service;

        internal TasklistsResource(TasksService service)
        {
            this.service = service;
        }

        public ServiceRequest<TaskLists> List()
        {
            return new ServiceRequest<TaskLists>(this.service, store => store.ListLists());
        }

        public ServiceRequest<TaskList> Insert(TaskList body)
        {
            return new ServiceRequest<TaskList>(this.service, store => store.InsertList(body));
        }
    }

    public class TasksResource
    {
        private readonly TasksService service;

        internal TasksResource(TasksService service)
        {
            this.service = service;
        }

        public ListRequest List(string tasklist)
        {
            return new ListRequest(this.service, tasklist);
        }

        public ServiceRequest<Task> Get(string tasklist, string task)
        {
            return new ServiceRequest<Task>(this.service, store => store.GetTask(tasklist, task));
        }

        public ServiceRequest<Task> Insert(Task body, string tasklist)
        {
            return new ServiceRequest<Task>(this.service, store => store.InsertTask(tasklist, body));
        }

        public ServiceRequest<Task> Patch(Task body, string tasklist, string task)
        {
            return new ServiceRequest<Task>(this.service, store => store.PatchTask(tasklist, task, body));
        }

        public ServiceRequest<Task> Update(Task body, string tasklist, string task)
        {
            return new ServiceRequest<Task>(this.service, store => store.UpdateTask(tasklist, task, body));
        }

        /// <summary>Marks the task deleted; its response is empty.</summary>
        public ServiceRequest<string> Delete(string tasklist, string task)
        {
            return new ServiceRequest<string>(this.service, store => store.DeleteTask(tasklist, task));
        }

        /// <summary>
        /// The real list request also offers the DueMin, DueMax, CompletedMin, CompletedMax and
        /// UpdatedMin filters, which this stub lacks.
        /// </summary>
        public class ListRequest : ServiceRequest<Data.Tasks>
        {
            internal ListRequest(TasksService service, string tasklist)
                : base(service, null)
            {
                this.Work = store => store.ListTasks(tasklist, this);
            }

            public bool? ShowDeleted { get; set; }
            public bool? ShowHidden { get; set; }
            public bool? ShowCompleted { get; set; }
            public long? MaxResults { get; set; }
            public string PageToken { get; set; }
        }
    }
}
