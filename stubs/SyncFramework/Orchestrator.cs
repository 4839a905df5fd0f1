// Stand-in for Microsoft Sync Framework 2.1 (written from its callers): providers, sessions and the orchestrator.
using System;

namespace Microsoft.Synchronization
{
    public enum SyncDirectionOrder
    {
        Upload,
        Download,
        UploadAndDownload,
        DownloadAndUpload
    }

    public class SyncProviderConfiguration
    {
        public ConflictResolutionPolicy ConflictResolutionPolicy { get; set; }
    }

    /// <summary>
    /// One one-way session, shared by its two providers; the applier counts into it.
    /// </summary>
    public class SyncSessionContext
    {
        internal SyncSessionContext()
        {
        }

        internal int Applied { get; set; }

        internal int Failed { get; set; }

        internal int Total { get; set; }
    }

    public class SyncSessionStatistics
    {
        internal SyncSessionStatistics()
        {
        }
    }

    public class SyncOperationStatistics
    {
        public int UploadChangesApplied { get; internal set; }

        public int UploadChangesFailed { get; internal set; }

        public int UploadChangesTotal { get; internal set; }

        public int DownloadChangesApplied { get; internal set; }

        public int DownloadChangesFailed { get; internal set; }

        public int DownloadChangesTotal { get; internal set; }
    }

    public class SyncInvalidOperationException : Exception
    {
        public SyncInvalidOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public abstract class KnowledgeSyncProvider
    {
        public SyncProviderConfiguration Configuration { get; } = new SyncProviderConfiguration();

        public SyncCallbacks DestinationCallbacks { get; } = new SyncCallbacks();

        public abstract SyncIdFormatGroup IdFormats { get; }

        public abstract void BeginSession(SyncProviderPosition position, SyncSessionContext syncSessionContext);

        public abstract void EndSession(SyncSessionContext syncSessionContext);

        public abstract void GetSyncBatchParameters(out uint batchSize, out SyncKnowledge knowledge);

        public abstract ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge, out object changeDataRetriever);

        public abstract FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize, SyncId lowerEnumerationBound,
            SyncKnowledge knowledgeForDataRetrieval, out object changeDataRetriever);

        public abstract void ProcessChangeBatch(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges,
            object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics);

        public abstract void ProcessFullEnumerationChangeBatch(ConflictResolutionPolicy resolutionPolicy, FullEnumerationChangeBatch sourceChanges,
            object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics);
    }

    /// <summary>
    /// Runs one-way sessions between the local and the remote provider: Upload carries the local
    /// replica's changes to the remote one, Download the other way.
    /// </summary>
    public class SyncOrchestrator
    {
        public SyncDirectionOrder Direction { get; set; }

        public KnowledgeSyncProvider LocalProvider { get; set; }

        public KnowledgeSyncProvider RemoteProvider { get; set; }

        public SyncOperationStatistics Synchronize()
        {
            var statistics = new SyncOperationStatistics();
            bool[] uploads = Direction == SyncDirectionOrder.Upload ? new[] { true }
                : Direction == SyncDirectionOrder.Download ? new[] { false }
                : Direction == SyncDirectionOrder.UploadAndDownload ? new[] { true, false }
                : new[] { false, true };
            foreach (bool upload in uploads)
            {
                SyncSessionContext session = upload
                    ? RunSession(LocalProvider, RemoteProvider, SyncProviderPosition.Remote)
                    : RunSession(RemoteProvider, LocalProvider, SyncProviderPosition.Local);
                if (upload)
                {
                    statistics.UploadChangesApplied += session.Applied;
                    statistics.UploadChangesFailed += session.Failed;
                    statistics.UploadChangesTotal += session.Total;
                }
                else
                {
                    statistics.DownloadChangesApplied += session.Applied;
                    statistics.DownloadChangesFailed += session.Failed;
                    statistics.DownloadChangesTotal += session.Total;
                }
            }
            return statistics;
        }

        private static SyncSessionContext RunSession(KnowledgeSyncProvider source, KnowledgeSyncProvider destination,
            SyncProviderPosition destinationPosition)
        {
            var session = new SyncSessionContext();
            try
            {
                source.BeginSession(destinationPosition == SyncProviderPosition.Local ? SyncProviderPosition.Remote : SyncProviderPosition.Local, session);
                destination.BeginSession(destinationPosition, session);
                destination.DestinationCallbacks.Position = destinationPosition;
                uint batchSize;
                SyncKnowledge knowledge;
                destination.GetSyncBatchParameters(out batchSize, out knowledge);
                ConflictResolutionPolicy policy = destination.Configuration.ConflictResolutionPolicy;
                ChangeBatch batch;
                do
                {
                    object retriever;
                    batch = source.GetChangeBatch(batchSize, knowledge, out retriever);
                    if (batch.FullEnumerationNeeded)
                    {
                        EnumerateFully(source, destination, batchSize, knowledge, policy);
                        break;
                    }
                    destination.ProcessChangeBatch(policy, batch, retriever, destination.DestinationCallbacks, new SyncSessionStatistics());
                }
                while (!batch.IsLastBatch);
            }
            finally
            {
                source.EndSession(session);
                destination.EndSession(session);
            }
            return session;
        }

        /// <summary>
        /// The destination lacks tombstones the source has forgotten: unless its callback aborts,
        /// every item of the source is sent.
        /// </summary>
        private static void EnumerateFully(KnowledgeSyncProvider source, KnowledgeSyncProvider destination, uint batchSize,
            SyncKnowledge knowledge, ConflictResolutionPolicy policy)
        {
            var args = new FullEnumerationNeededEventArgs();
            destination.DestinationCallbacks.OnFullEnumerationNeeded(args);
            if (args.Action == FullEnumerationAction.Abort)
            {
                return;
            }
            SyncId lowerBound = null;
            FullEnumerationChangeBatch batch;
            do
            {
                object retriever;
                batch = source.GetFullEnumerationChangeBatch(batchSize, lowerBound, knowledge, out retriever);
                destination.ProcessFullEnumerationChangeBatch(policy, batch, retriever, destination.DestinationCallbacks, new SyncSessionStatistics());
                lowerBound = batch.Next;
            }
            while (!batch.IsLastBatch);
        }
    }
}
