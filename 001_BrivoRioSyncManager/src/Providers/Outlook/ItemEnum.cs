/*
 * Enumerates a Redemption folder's Items collection, exposing each element as RDOMail, and
 * releases the collection's COM object on the first Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Redemption;

namespace BrivoRio.SyncManager.Providers.Outlook
{
  public class ItemEnum : IEnumerator<RDOMail>
  {
    private readonly IEnumerator enumerator;
    private readonly RDOItems items;
    private bool isDisposed;

    public ItemEnum(IRDOFolder folder)
    {
      if (folder == null)
        throw new ArgumentNullException("folder");

      items = folder.Items;
      enumerator = items.GetEnumerator();
    }

    public RDOMail Current
    {
      // Elements that are not RDOMail come back as null rather than throwing.
      get { return enumerator.Current as RDOMail; }
    }

    object IEnumerator.Current
    {
      get { return Current; }
    }

    public void Dispose()
    {
      if (isDisposed)
        return;

      // The isDisposed flag keeps the COM reference from being released twice.
      if (Marshal.IsComObject(items)) Marshal.ReleaseComObject(items);
      isDisposed = true;
    }

    public bool MoveNext()
    {
      return enumerator.MoveNext();
    }

    public void Reset()
    {
      enumerator.Reset();
    }
  }
}
