/*
 * Converts item data in neither direction: both methods return the object they receive, so
 * providers exchange the same objects.
 */
using Microsoft.Synchronization;

namespace BrivoRio.SyncManager.Providers.Outlook
{
  public class OutlookDataConverter : SyncDataConverter
  {
    public override object ConvertDataFromProviderFormat(LoadChangeContext context, object itemData)
    {
      return itemData;
    }
    public override object ConvertDataToProviderFormat(LoadChangeContext context, object itemData)
    {
      return itemData;
    }
  }
}
