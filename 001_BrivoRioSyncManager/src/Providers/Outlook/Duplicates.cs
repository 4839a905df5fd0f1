namespace BrivoRio.SyncManager.Providers.Outlook
{
  using System.Collections.Generic;
  using System.Collections;

  /// <summary>
  /// The duplicates.
  /// </summary>
	public class Duplicates : IEnumerable<SyncRawItem>
  {
    /// <summary>
    /// The items.
    /// </summary>
    public List<SyncRawItem> items;

    /// <summary>
    /// Initializes a new instance of the <see cref="Duplicates"/> class.
    /// </summary>
    /// <param name="items">
    /// The items.
    /// </param>
    public Duplicates(List<SyncRawItem> items)
	  {
      // The list is kept by reference, so later changes to it are visible to enumeration.
      this.items = items;
    }

    /// <summary>
    /// The get enumerator.
    /// </summary>
    /// <returns>
    /// The System.Collections.IEnumerator.
    /// </returns>
    public IEnumerator<SyncRawItem> GetEnumerator()
    {
      // A fresh enumerator on every call, so the same set can be walked more than once.
      return new DuplicatesEnumerator(this);
    }

    /// <summary>
    /// The get enumerator.
    /// </summary>
    /// <returns>
    /// The System.Collections.IEnumerator.
    /// </returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
	}
}
