using System;
using System.Collections.Generic;
using System.Diagnostics;
using EvdaFen.Net.FileDownloader;

namespace EvdaFen.WebService
{
	/// <summary>
	/// Turns the launch stages and the bundle downloads into statistics events; the game hands them
	/// on to its statistics service through LogEvent.
	/// </summary>
	public class BundleUpdateServiceStatisticsCollector
	{
		public enum LaunchStage
		{
			Setup,
			CheckForUpdate,
			InitialBundle,
			EnterGame
		}

		public enum ProgressState
		{
			Start,
			Complete,
			Failure
		}

		private readonly Dictionary<LaunchStage, Stopwatch> stageWatches = new Dictionary<LaunchStage, Stopwatch>();

		public event Action<string, Dictionary<string, object>> LogEvent;

		/// <summary>A stage's start, completion or failure, with the seconds since its start.</summary>
		public void LogLaunchingStage(LaunchStage stage, ProgressState state, float progress)
		{
			double seconds = 0;
			lock (stageWatches)
			{
				Stopwatch watch;
				if (state == ProgressState.Start)
				{
					stageWatches[stage] = Stopwatch.StartNew();
				}
				else if (stageWatches.TryGetValue(stage, out watch))
				{
					seconds = watch.Elapsed.TotalSeconds;
				}
			}
			Raise("bundle_launch_stage", new Dictionary<string, object>
			{
				{ "stage", stage.ToString() },
				{ "state", state.ToString() },
				{ "progress", progress },
				{ "seconds", seconds }
			});
		}

		public void LogBundleFileDownloadStats(FileDownloader fileDownloader, int attempt)
		{
			Raise("bundle_file_download", new Dictionary<string, object>
			{
				{ "url", fileDownloader.Url },
				{ "bytes", fileDownloader.DownloadedLength },
				{ "seconds", fileDownloader.TimeElapsed },
				{ "bytes_per_second", fileDownloader.BytesPerSecond },
				{ "attempt", attempt }
			});
		}

		private void Raise(string eventName, Dictionary<string, object> parameters)
		{
			var handler = LogEvent;
			if (handler != null)
			{
				handler(eventName, parameters);
			}
		}
	}
}
