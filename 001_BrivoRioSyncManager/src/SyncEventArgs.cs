using System;

namespace BrivoRio.SyncManager
{
	/// <summary>
	/// Progress of a folder's sync, in percent, with a readable message.
	/// </summary>
	public class SyncProgressEventArgs : EventArgs
	{
		public SyncProgressEventArgs(string folderId, float progress, string message)
		{
			this.FolderId = folderId;
			this.Progress = progress;
			this.Message = message;
		}

		public string FolderId { get; private set; }

		public float Progress { get; private set; }

		public string Message { get; private set; }
	}

	public class SyncErrorEventArgs : EventArgs
	{
		public SyncErrorEventArgs(string folderId, string message)
		{
			this.FolderId = folderId;
			this.Message = message;
		}

		public string FolderId { get; private set; }

		public string Message { get; private set; }
	}

	public class FolderCompletedEventArgs : EventArgs
	{
		public FolderCompletedEventArgs(string folderId)
		{
			this.FolderId = folderId;
		}

		public string FolderId { get; private set; }
	}

	/// <summary>
	/// A status code raised by a provider (for example 0x67b before a backup) for the caller to show.
	/// </summary>
	public class CustomMessageEventArgs : EventArgs
	{
		public CustomMessageEventArgs(string folderId, int messageCode)
		{
			this.FolderId = folderId;
			this.MessageCode = messageCode;
		}

		public string FolderId { get; private set; }

		public int MessageCode { get; private set; }
	}
}
