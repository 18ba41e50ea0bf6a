using System;
using System.Collections.Generic;
using Amib.Threading;

namespace EvdaFen.WebService
{
	/// <summary>
	/// The worker threads of the bundle update: one pool for downloads (and the launch stages),
	/// one for extraction, so a long extraction never holds up a download. It counts the work of
	/// each object (the target of the action) until it has run.
	/// </summary>
	public static class ParallelBundleUpdateServiceThreadManager
	{
		public enum ThreadPoolChannel
		{
			Download,
			Extract
		}

		private static readonly Dictionary<ThreadPoolChannel, SmartThreadPool> pools = new Dictionary<ThreadPoolChannel, SmartThreadPool>();
		private static readonly Dictionary<object, int> work = new Dictionary<object, int>();

		public static IWorkItemResult StartThread(ThreadPoolChannel channel, Action action)
		{
			SmartThreadPool pool;
			lock (pools)
			{
				if (!pools.TryGetValue(channel, out pool))
				{
					pool = new SmartThreadPool(new STPStartInfo
					{
						IdleTimeout = 10000,
						MinWorkerThreads = 0,
						MaxWorkerThreads = channel == ThreadPoolChannel.Download ? 8 : 2,
						ThreadPriority = System.Threading.ThreadPriority.BelowNormal
					});
					pool.ExceptionDelegate += UnityEngine.Debug.LogException;
					pools[channel] = pool;
				}
			}
			object target = action.Target ?? action.Method;
			lock (work)
			{
				int count;
				work.TryGetValue(target, out count);
				work[target] = count + 1;
			}
			return pool.QueueWorkItem(() =>
			{
				try
				{
					action();
				}
				finally
				{
					lock (work)
					{
						if (--work[target] == 0)
						{
							work.Remove(target);
						}
					}
				}
			});
		}

		/// <summary>Whether work the object started is queued or running.</summary>
		public static bool HasWork(object target)
		{
			lock (work)
			{
				return work.ContainsKey(target);
			}
		}
	}
}
