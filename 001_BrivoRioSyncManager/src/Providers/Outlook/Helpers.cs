/*
 * Adds IsEmpty to any non-generic IEnumerable: it asks once for a first element and reports empty
 * when there is none; a null list throws.
 */
using System.Collections;
using System.Collections.Generic;

using Redemption;

using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Storage;
using BrivoRio.SyncManager.Providers.Base;

namespace BrivoRio.SyncManager.Providers.Outlook
{
  public static class Helpers
  {
    public static bool IsEmpty(this IEnumerable list)
    {
      var enumerator = list.GetEnumerator();
      return !enumerator.MoveNext();
    }
  }

}
