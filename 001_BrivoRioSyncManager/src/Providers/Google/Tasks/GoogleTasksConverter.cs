/*
 * Converts sync data for the Google Tasks side. Incoming provider data passes through unchanged,
 * while outgoing items are built into Google tasks by the client's static CreateTask.
 */
using NLog;

using Microsoft.Synchronization;
using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Base;
using BrivoRio.SyncManager.Providers.Outlook;


namespace BrivoRio.SyncManager.Providers.Google.Tasks
{
    public class GoogleTasksConverter : SyncDataConverter
    {

        public override object ConvertDataFromProviderFormat(LoadChangeContext context, object itemData)
        {
            return itemData;
        }


        public override object ConvertDataToProviderFormat(LoadChangeContext context, object itemData)
        {
            // A payload that is not a SyncRawItem fails this cast with InvalidCastException.
            var rawItem = (SyncRawItem)itemData;
            return GoogleTasksClient.CreateTask(rawItem);
        }
    }
}
