using System;
using System.Collections.Generic;

namespace EvdaFen.WebService
{
	/// <summary>
	/// A download stream of ParallelBundleUpdateService: it takes the next bundle file of the types
	/// it accepts from the service's shared queue and downloads it on a worker of the Download
	/// channel, one file at a time; each worker hands on to the next one until the stream is
	/// deactivated.
	/// </summary>
	[Serializable]
	public abstract class IBundleDownloadStream
	{
		protected ParallelBundleUpdateService ParallelBundleUpdateService;

		protected BundleUpdateServiceDebugLogger Debug;

		protected IBundleDownloadStream(ParallelBundleUpdateService ParallelBundleUpdateService)
		{
			this.ParallelBundleUpdateService = ParallelBundleUpdateService;
			this.Debug = new BundleUpdateServiceDebugLogger(this);
			this.AcceptedBundleTypes = new List<ParallelBundleUpdateService.BundleTypes>();
			this.State = ProgressState.Idle;
		}

		/// <summary>Taken from the queue in this order: every queued file of the first type before any of the next.</summary>
		public List<ParallelBundleUpdateService.BundleTypes> AcceptedBundleTypes { get; protected set; }

		public ProgressState State { get; protected set; }

		public bool IsDownloading { get; protected set; }

		public bool IsActivated { get; private set; }

		public void SetAcceptedBundleTypes(List<ParallelBundleUpdateService.BundleTypes> acceptedBundleTypes)
		{
			this.AcceptedBundleTypes = acceptedBundleTypes;
		}

		/// <summary>Starts a worker unless one of this stream is still queued or running.</summary>
		public void Activate()
		{
			lock (this)
			{
				IsActivated = true;
				if (!ParallelBundleUpdateServiceThreadManager.HasWork(this))
				{
					DownloadNextFile();
				}
			}
		}

		/// <summary>The running worker finishes its file; no next one starts.</summary>
		public void Deactivate()
		{
			IsActivated = false;
		}

		/// <summary>Schedules a worker (see ParallelBundleUpdateServiceThreadManager.StartThread).</summary>
		protected abstract void DownloadNextFile();

		/// <summary>Called by a worker as it ends: the next worker starts while the stream is activated.</summary>
		protected void ProceedNextDownload()
		{
			if (IsActivated)
			{
				DownloadNextFile();
			}
		}

		/// <summary>The next queued file of the accepted types, taken for this stream; null when none waits or the stream is deactivated.</summary>
		protected BundleFileInfo GetNextBundleFile()
		{
			if (!IsActivated)
			{
				return null;
			}
			return ParallelBundleUpdateService.TakeNextBundleFile(AcceptedBundleTypes);
		}
	}
}
