using System;

namespace EvdaFen.WebService
{
	/// <summary>
	/// How far one bundle file has come: downloaded bytes, then extracted and moved entries. Shared
	/// by the download streams, the extraction manager and the progress of every request that
	/// holds the file.
	/// </summary>
	public class BundleFileDownloadProgress
	{
		private ProgressState state;

		public BundleFileDownloadProgress(BundleFileInfo bundleFileInfo)
		{
			BundleFileInfo = bundleFileInfo;
		}

		public BundleFileInfo BundleFileInfo { get; private set; }

		/// <summary>Each change to Error counts one failed attempt.</summary>
		public ProgressState State
		{
			get { return state; }
			set
			{
				if (value == ProgressState.Error)
				{
					ErrorCount++;
				}
				state = value;
			}
		}

		public Exception Exception;

		public int ErrorCount { get; private set; }

		public long DownloadedBytes;

		/// <summary>Seconds and speed of the last download.</summary>
		public float TimeElasped;

		public float BytesPerSecond;

		public int BytesToExtract;

		public int ExtractedBytes;

		public int TotalFilesToMove;

		public int TotalFilesMoved;

		/// <summary>Free bytes the file still needs: its size until it is complete.</summary>
		public long DiskSpaceRequired
		{
			get { return State == ProgressState.Complete ? 0 : BundleFileInfo.Size; }
		}

		public bool IsSpaceAvailableEnough
		{
			get { return BundleUpdateService.DiskSpaceAvailable >= DiskSpaceRequired; }
		}

		/// <summary>0 to 1: the download counts for 80%, extraction and moving for 10% each.</summary>
		public float Progress
		{
			get
			{
				if (State == ProgressState.Complete)
				{
					return 1f;
				}
				float downloaded = BundleFileInfo.Size > 0 ? Math.Min(1f, (float)DownloadedBytes / BundleFileInfo.Size) : 0f;
				float extracted = BytesToExtract > 0 ? (float)ExtractedBytes / BytesToExtract : 0f;
				float moved = TotalFilesToMove > 0 ? (float)TotalFilesMoved / TotalFilesToMove : 0f;
				return 0.8f * downloaded + 0.1f * extracted + 0.1f * moved;
			}
		}

		public BundleErrorType ErrorType
		{
			get
			{
				if (State != ProgressState.Error)
				{
					return BundleErrorType.None;
				}
				return IsSpaceAvailableEnough ? ParallelBundleUpdateService.GetErrorType(Exception) : BundleErrorType.NotEnoughDiskSpace;
			}
		}
	}
}
