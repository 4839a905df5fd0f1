using System;
using System.Reflection;
using System.Runtime.InteropServices;
using BrivoRio.SyncManager.Model;
using BrivoRio.SyncManager.Providers.Base;
using SyncFolder = BrivoRio.SyncManager.Model.SyncFolder;
using BrivoRio.SyncManager.Providers.Google.Tasks;
using BrivoRio.SyncManager.Providers.Outlook;
using BrivoRio.SyncManager.Storage;
using BrivoRio.SyncManager.Storage.SQLite;
using Microsoft.Synchronization;
using Redemption;

namespace BrivoRio.SyncManager
{
	/// <summary>
	/// The sync engine.
	/// </summary>
	public class SyncEngine : IDisposable
	{
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private SyncOrchestrator syncOrchestrator;
        private readonly StorageFactory storageFactory;

		/// <summary>
		/// Occurs when sync progresses.
		/// </summary>
		public event EventHandler<SyncProgressEventArgs> Progress;

		/// <summary>
		/// Occurs when a sync error occurs.
		/// </summary>
		public event EventHandler<SyncErrorEventArgs> Error;

		/// <summary>
		/// Occurs when a folder synchronization is completed.
		/// </summary>
		public event EventHandler<FolderCompletedEventArgs> FolderCompleted;

		/// <summary>
		/// Occurs when a custom message is required.
		/// </summary>
		public event EventHandler<CustomMessageEventArgs> CustomMessage;

		#region Public Properties

		/// <summary>
		/// Gets or sets the total number of changes applied.
		/// </summary>
		/// <value>
		/// The total number of changes applied.
		/// </value>
		public int ChangesApplied { get; private set; }

		/// <summary>
		/// Gets or sets the folder to synchronize.
		/// </summary>
		/// <value>
		/// The folder to synchronize.
		/// </value>
		public SyncFolder LocalFolder { get; set; }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public Filter Filter { get; set; }

		/// <summary>
		/// Gets or sets the Outlook profile identifier.
		/// </summary>
		/// <value>
		/// The outlook profile id.
		/// </value>
		public Guid ProfileId { get; set; }

		/// <summary>
		/// Gets or sets the remote folder.
		/// </summary>
		/// <value>
		/// The remote folder.
		/// </value>
		public SyncFolder RemoteFolder { get; set; }

		/// <summary>
		/// Gets or sets the synchronization direction.
		/// </summary>
		/// <value>
		/// The synchronization direction.
		/// </value>
		public SyncDirectionOrder SyncDirection { get; set; }

		/// <summary>
		/// Gets or sets the total number of changes changes.
		/// </summary>
		/// <value>
		/// The total number of changes.
		/// </value>
		public int TotalChanges { get; private set; }

		public ILocalization Localization { get; set; }

		#endregion Public Properties

        public SyncEngine(string fsRoot)
        {
            SyncDirection = SyncDirectionOrder.DownloadAndUpload;
            storageFactory = new SQLiteStorageFactory(fsRoot);
        }

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="SyncEngine"/> is reclaimed by garbage collection.
		/// </summary>
		~SyncEngine()
		{
			// Only unmanaged cleanup may run from the finalizer, since managed members may already
			// be collected.
			Dispose(false);
		}

		/// <summary>
		/// Releases unmanaged and managed resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Synchronizes data between Google Tasks and Outlook.
		/// </summary>
        /// <param name="accessToken"></param>
		public void Synchronize(string accessToken)
		{
			Log.Debug("Synchronizing");
			RDOFolder outlookFolder = null;
			RDOFolder destOutlookFolder = null;
			RDOSession session = null;
			SyncProviderBase source = null;
			SyncProviderBase dest = null;

			try
			{
				// TotalChanges and ChangesApplied restart from zero on every call, and are refilled
				// by OnEnumeratedLocalChanges and the applied changes during the passes.
				TotalChanges = 0;
				ChangesApplied = 0;

				// open a MAPI profile
				session = RedemptionLoader.new_RDOSession();
				// Every argument is left missing, so Redemption's default logon behaviour applies.
				session.Logon(
				  Missing.Value,
				  Missing.Value,
				  Missing.Value,
				  Missing.Value,
				  Missing.Value,
				  Missing.Value);

				outlookFolder = session.GetFolder(LocalFolder);
                // new Guid throws if the folder Id is not a GUID string. That failure is reported
                // through the catch like any other error.
                source = new OutlookSyncProvider(ProfileId, new Guid(LocalFolder.Id), outlookFolder, storageFactory, Filter);
                dest = new GoogleTasksProvider(ProfileId, new Guid(RemoteFolder.Id), RemoteFolder.EntryId, storageFactory, accessToken, Filter);

				// ApplicationDefined makes Sync Framework raise ItemConflicting and apply the
				// action chosen there. Both providers need it so that conflicts resolve the same
				// way in each direction.
				source.Configuration.ConflictResolutionPolicy = ConflictResolutionPolicy.ApplicationDefined;
				dest.Configuration.ConflictResolutionPolicy = ConflictResolutionPolicy.ApplicationDefined;
				
				this.RegisterCallbacks(source);
				this.RegisterCallbacks(dest);

				// Performs upload and download sync first, then upload
				source.LocalDownload = true;
				syncOrchestrator = new SyncOrchestrator()
						{
							Direction = SyncDirectionOrder.UploadAndDownload,
							LocalProvider = source,
							RemoteProvider = dest,
						};

				var result = syncOrchestrator.Synchronize();

				source.LocalDownload = false;
				// The second pass reuses the orchestrator, and its result is not kept. The logged
				// counts describe the first pass only.
				syncOrchestrator.Direction = SyncDirectionOrder.Upload;
				syncOrchestrator.Synchronize();
				// FolderCompleted is raised only when both passes finish without throwing.
				// Otherwise the catch reports through Error instead.
				this.OnFolderCompleted();

				Log.Debug("Download Applied:\t {0}", result.DownloadChangesApplied);
				Log.Debug("Download Failed:\t {0}", result.DownloadChangesFailed);
				Log.Debug("Download Total:\t\t {0}", result.DownloadChangesTotal);
				Log.Debug("Upload Applied:\t\t {0}", result.UploadChangesApplied);
				Log.Debug("Upload Failed:\t\t {0}", result.UploadChangesFailed);
				Log.Debug("Upload Total:\t\t {0}", result.UploadChangesTotal);
			}
			catch (Exception ex)
			{
				// Exceptions are not rethrown, and the caller learns of failure only through the
				// Error event.
				this.OnError(ex.Message);
				Log.Error(ex);
			}
			finally
			{
				// Provider sessions end before the COM objects they were given are released.
				// Releasing the folder or session first would leave the providers holding released
				// objects.
				if (source != null)
					source.EndSession(null);

				if (dest != null)
					dest.EndSession(null);

				syncOrchestrator = null;

				if (outlookFolder != null)
					if (Marshal.IsComObject(outlookFolder)) Marshal.ReleaseComObject(outlookFolder);

				if (destOutlookFolder != null)
					if (Marshal.IsComObject(destOutlookFolder)) Marshal.ReleaseComObject(destOutlookFolder);

				// The session is released last because the folder was obtained from it.
				if (session != null)
					if (Marshal.IsComObject(session)) Marshal.ReleaseComObject(session);
			}
		}

		/// <summary>
		/// Raises the <see cref="Progress"/> event.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="progress">The progress.</param>
		protected virtual void OnProgress(string message, float progress)
		{
			// LocalFolder must be set before Synchronize runs, because each event helper reads its
			// Id.
			if (this.Progress != null)
				this.Progress(this, new SyncProgressEventArgs(this.LocalFolder.Id, progress, message));
		}

		/// <summary>
		/// Raises the <see cref="FolderCompleted"/> event.
		/// </summary>
		protected virtual void OnFolderCompleted()
		{
			if (this.FolderCompleted != null)
				this.FolderCompleted(this, new FolderCompletedEventArgs(this.LocalFolder.Id));
		}

		/// <summary>
		/// Raises the <see cref="Error"/> event.
		/// </summary>
		/// <param name="message">The error message.</param>
		protected virtual void OnError(string message)
		{
			if (this.Error != null)
				this.Error(this, new SyncErrorEventArgs(this.LocalFolder.Id, message));
		}

		/// <summary>
		/// Event: destination-side provider notifies of full enumeration needed.
		/// <para>
		/// This event handler always chooses an action of Full.
		/// </para>
		/// </summary>
		private static void DestinationCallbacksFullEnumerationNeeded(object sender, FullEnumerationNeededEventArgs e)
		{
			Console.Write("Event Full Enumeration Needed: old action {0}, ", e.Action.ToString());
			Console.WriteLine("new action - {0} ", FullEnumerationAction.Full.ToString());

			// A full enumeration is always accepted.
			e.Action = FullEnumerationAction.Full;
		}

		/// <summary>
		/// Event: destination-side provider notifies of skipped change.
		/// </summary>
		private static void DestinationCallbacksItemChangeSkipped(object sender, ItemChangeSkippedEventArgs e)
		{
			Console.Write("Event Item Change Skipped: provider {0}, ", e.ReportingProvider.ToString());
			Console.Write("stage - {0}, ", e.Stage.ToString());
			Console.WriteLine("item  - {0} ", e.ItemChange.ItemId);
		}

		/// <summary>
		/// Event: destination-side provider notifies of item change.
		/// </summary>
		private static void DestinationCallbacksItemChanging(object sender, ItemChangingEventArgs e)
		{
			Console.Write("Event Item changing: item - {0}, ", e.Item.ItemId);
			Console.WriteLine("change kind - {0}", e.Item.ChangeKind.ToString());
		}

		/// <summary>
		/// Event: destination-side provider notifies of item conflict.
		/// <para>
		/// This event handler always chooses destination wins
		/// </para>
		/// </summary>
		private static void DestinationCallbacksItemConflicting(object sender, ItemConflictingEventArgs e)
		{
			Console.Write("Event Item conflicting: source data - {0}, ",
				e.SourceChangeData == null ? null : e.SourceChangeData.ToString());
			Console.WriteLine("destination data - {0}",
				e.DestinationChangeData == null ? null : e.DestinationChangeData.ToString());

			// In each direction the provider applying the change keeps its own version.
			e.SetResolutionAction(ConflictResolutionAction.DestinationWins);
		}

		/// <summary>
		/// Event: destination-side provider notifies of item constraint.
		/// </summary>
		private static void DestinationCallbacksItemConstraint(object sender, ItemConstraintEventArgs e)
		{
			// On a constraint conflict the incoming item is renamed rather than either side being
			// overwritten.
			e.SetResolutionAction(ConstraintConflictResolutionAction.RenameSource);
		}

		/// <summary>
		/// Event: destination-side notifies of staged progress change.
		/// </summary>
		private static void DestinationCallbacksProgressChanged(object sender, SyncStagedProgressEventArgs e)
		{
			Console.Write("Event Progress Changed: provider - {0}, ", e.ReportingProvider.ToString());
			Console.Write("stage - {0}, ", e.Stage.ToString());
			Console.WriteLine("work - {0} of {1}", e.CompletedWork, e.TotalWork);
		}

		private void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Event to process a custom folder operation.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CustomFolderStatus(object sender, CustomFolderStatusArgs e)
		{
			if (this.CustomMessage != null)
				this.CustomMessage(this, new CustomMessageEventArgs(this.LocalFolder.Id, e.MessageCode));
		}

		/// <summary>
		/// Called when a change is applied.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="BrivoRio.SyncManager.Providers.Base.ChangeAppliedEventArgs"/> instance containing the event data.</param>
		private void OnChangeApplied(object sender, ChangeAppliedEventArgs args)
		{
			this.ChangesApplied++;
			// This guard avoids dividing by zero when no enumeration has reported a total yet.
			if (this.TotalChanges > 0)
			{
				// The product is computed in integer arithmetic before the float conversion, so
				// the percentage is truncated. For example, 3 applied of 8 total gives 300 / 8 =
				// 37, not 37.5.
				float progress = this.ChangesApplied * 100 / this.TotalChanges;
			    // The label depends on the runtime type name as a string. Renaming the
			    // GoogleTasksProvider class would turn every message into "Downloading".
			    string actionString = sender.GetType().Name == "GoogleTasksProvider"
			                              ? "Uploading"
                                          : "Downloading";
				// The arguments are swapped in the format string, so the action comes first, as in
				// "Uploading 37%".
				this.OnProgress(string.Format("{1} {0}%", progress,actionString), progress);
			}
		}

		/// <summary>
		/// Called when local changes are enumerated.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="BrivoRio.SyncManager.Providers.Base.EnumeratedLocalChangesEventArgs"/> instance containing the event data.</param>
		private void OnEnumeratedLocalChanges(object sender, EnumeratedLocalChangesEventArgs args)
		{
			// Both providers and both passes feed this sum, so TotalChanges counts every
			// enumerated change of the whole run.
			this.TotalChanges += args.Total;
		}

		/// <summary>
		/// Registers the callbacks.
		/// </summary>
		/// <param name="provider">The provider.</param>
		private void RegisterCallbacks(SyncProviderBase provider)
		{
			// The same static handlers go on both providers, so conflict and enumeration rules are
			// identical for upload and download.
			provider.DestinationCallbacks.FullEnumerationNeeded += DestinationCallbacksFullEnumerationNeeded;
			provider.DestinationCallbacks.ItemChangeSkipped += DestinationCallbacksItemChangeSkipped;
			provider.DestinationCallbacks.ItemChanging += DestinationCallbacksItemChanging;
			provider.DestinationCallbacks.ItemConflicting += DestinationCallbacksItemConflicting;
			provider.DestinationCallbacks.ItemConstraint += DestinationCallbacksItemConstraint;
			provider.DestinationCallbacks.ProgressChanged += DestinationCallbacksProgressChanged;
			provider.EnumeratedLocalChanges += OnEnumeratedLocalChanges;
			provider.ChangeApplied += OnChangeApplied;
			provider.CustomFolderStatus += this.CustomFolderStatus;
		}

		protected string GetLocalizedString(int id, string defaultValue)
		{
            if (Localization != null)
            {
                return Localization.GetLocalizedString(id,defaultValue);
            }
			// Without a localization source, the caller's default text is returned unchanged.
			return defaultValue;
		}
	}
}
