using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Threading;

namespace EvdaFen.WebService
{
	/// <summary>
	/// The progress of a set of bundle files (those of some tags, or of a launch stage). A file
	/// counts as complete once the history holds its md5. While tracked, the main thread watches the
	/// state each frame: OnStart when tracking starts, then OnComplete or OnError once it is
	/// reached, which ends the tracking until it is started again.
	/// </summary>
	public class BundleDownloadProgress : IStateAndProgress
	{
		private readonly ParallelBundleUpdateService parallelBundleUpdateService;
		private readonly Func<IList<BundleFileInfo>> bundleFiles;
		private bool tracking;

		public BundleDownloadProgress(ParallelBundleUpdateService parallelBundleUpdateService, Func<IList<BundleFileInfo>> bundleFiles)
		{
			this.parallelBundleUpdateService = parallelBundleUpdateService;
			this.bundleFiles = bundleFiles;
		}

		public event Action<IStateAndProgress> OnStart;
		public event Action<IStateAndProgress> OnComplete;
		public event Action<IStateAndProgress> OnError;

		public int TotalBundleFiles
		{
			get { return bundleFiles().Count; }
		}

		public int CompletedBundleFiles
		{
			get { return bundleFiles().Count(parallelBundleUpdateService.IsBundleFileDownloaded); }
		}

		/// <summary>Complete when every file is; else Error when a file failed; else the state of a file under way, or Idle.</summary>
		public ProgressState State
		{
			get
			{
				var pending = PendingProgresses();
				if (pending.Count == 0)
				{
					return ProgressState.Complete;
				}
				if (pending.Any(x => x.State == ProgressState.Error))
				{
					return ProgressState.Error;
				}
				var busy = pending.FirstOrDefault(x => x.State != ProgressState.Idle);
				return busy != null ? busy.State : ProgressState.Idle;
			}
		}

		/// <summary>0 to 1, each file weighed by its size.</summary>
		public float Progress
		{
			get
			{
				var files = bundleFiles();
				if (files.Count == 0)
				{
					return 1f;
				}
				double total = files.Sum(x => Math.Max(1L, x.Size));
				double done = files.Sum(x => Math.Max(1L, x.Size) * (parallelBundleUpdateService.IsBundleFileDownloaded(x) ? 1f
					: parallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(x).Progress));
				return (float)(done / total);
			}
		}

		public BundleErrorType ErrorType
		{
			get
			{
				var failed = FailedProgress();
				return failed != null ? failed.ErrorType : BundleErrorType.None;
			}
		}

		public string GetErrorMessage()
		{
			var failed = FailedProgress();
			return failed != null && failed.Exception != null ? failed.Exception.Message : string.Empty;
		}

		public long GetDiskSpaceRequired()
		{
			return PendingProgresses().Sum(x => x.DiskSpaceRequired);
		}

		public void StartTrackStateChange()
		{
			lock (this)
			{
				if (tracking)
				{
					return;
				}
				tracking = true;
			}
			UIThreadDispatcher.Instance.EnqueueOnMainThread(TrackStateChange());
		}

		private IEnumerator TrackStateChange()
		{
			Raise(OnStart);
			while (true)
			{
				ProgressState state = State;
				if (state == ProgressState.Complete || state == ProgressState.Error)
				{
					lock (this)
					{
						tracking = false;
					}
					Raise(state == ProgressState.Complete ? OnComplete : OnError);
					yield break;
				}
				yield return null;
			}
		}

		private void Raise(Action<IStateAndProgress> handler)
		{
			if (handler != null)
			{
				handler(this);
			}
		}

		private List<BundleFileDownloadProgress> PendingProgresses()
		{
			return bundleFiles().Where(x => !parallelBundleUpdateService.IsBundleFileDownloaded(x))
				.Select(parallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate).ToList();
		}

		private BundleFileDownloadProgress FailedProgress()
		{
			return PendingProgresses().FirstOrDefault(x => x.State == ProgressState.Error);
		}
	}
}
