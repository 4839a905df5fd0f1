using System.Collections;
using System.Collections.Generic;

using BrivoRio.SyncManager.Providers.Base;

namespace BrivoRio.SyncManager.Providers.Google.Tasks
{
  /// <summary>
  /// Walks the tasks of the client's task list, fetched page by page as enumeration goes.
  /// </summary>
  public sealed class GoogleTaskEnumerator : IEnumerator<SyncItem>
  {
    private readonly GoogleTasksClient client;
    private IEnumerator<SyncItem> tasks;

    public GoogleTaskEnumerator(GoogleTasksClient client)
    {
      this.client = client;
      this.tasks = client.FetchTasks().GetEnumerator();
    }

    public SyncItem Current
    {
      get { return tasks.Current; }
    }

    object IEnumerator.Current
    {
      get { return Current; }
    }

    public bool MoveNext()
    {
      return tasks.MoveNext();
    }

    public void Reset()
    {
      // The fetch iterator cannot be reset, so the list is fetched again.
      tasks.Dispose();
      tasks = client.FetchTasks().GetEnumerator();
    }

    public void Dispose()
    {
      tasks.Dispose();
    }
  }
}
