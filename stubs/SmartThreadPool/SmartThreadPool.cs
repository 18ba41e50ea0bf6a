// Stand-in for SmartThreadPool (Amib.Threading), which no registry here serves: a small working
// thread pool over System.Threading with the members the game calls. Work items run by priority on
// worker threads (MinThreads kept, up to MaxThreads, idle ones above the minimum leave after
// IdleTimeout); groups limit how many of their items run at once and report when idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Amib.Threading
{
	public enum WorkItemPriority { Lowest, Normal, AboveNormal, Highest }

	public delegate void WorkItemsGroupIdleHandler(IWorkItemsGroup workItemsGroup);

	public class WIGStartInfo
	{
		public bool StartSuspended { get; set; }
		public WorkItemPriority WorkItemPriority { get; set; } = WorkItemPriority.Normal;
	}

	public class STPStartInfo : WIGStartInfo
	{
		public int IdleTimeout { get; set; } = 60 * 1000;
		public int MinWorkerThreads { get; set; } = 0;
		public int MaxWorkerThreads { get; set; } = 25;
		public ThreadPriority ThreadPriority { get; set; } = ThreadPriority.Normal;
	}

	public interface IWorkItemResult
	{
		bool IsCompleted { get; }
		bool IsCanceled { get; }
		bool Cancel();
		bool Cancel(bool abortExecution);
		object GetResult();
	}

	/// <summary>
	/// This interface is empty in this stub, unlike SmartThreadPool, where it gives the typed
	/// result and the item's state and cancelling. Callers here cannot read or wait on what a
	/// queued Func returns.
	/// </summary>
	public interface IWorkItemResult<TResult>
	{
	}

	public interface IWorkItemsGroup
	{
		event WorkItemsGroupIdleHandler OnIdle;
		IWorkItemResult QueueWorkItem(Action action);
		IWorkItemResult<TResult> QueueWorkItem<TResult>(Func<TResult> func);
		void Start();
		void Cancel();
		void Cancel(bool abortExecution);
		void WaitForIdle();
	}

	public class WorkItemCancelException : Exception
	{
		public WorkItemCancelException() : base("Work item canceled")
		{
		}
	}

	public class WorkItemResultException : Exception
	{
		public WorkItemResultException(Exception inner) : base("Work item caused an exception", inner)
		{
		}
	}

	internal sealed class WorkItem : IWorkItemResult
	{
		[ThreadStatic]
		private static Stack<WorkItem> executing;

		private readonly Func<object> body;
		private readonly ManualResetEventSlim finished = new ManualResetEventSlim(false);
		private volatile bool canceled;
		private volatile bool running;
		private object result;
		private Exception error;

		internal WorkItem(Func<object> body, WorkItemPriority priority)
		{
			this.body = body;
			Priority = priority;
		}

		internal WorkItemPriority Priority { get; private set; }
		internal Action Finished;

		public bool IsCompleted { get { return finished.IsSet; } }
		public bool IsCanceled { get { return canceled; } }

		public bool Cancel()
		{
			return Cancel(false);
		}

		/// <summary>A queued item is dropped; a running one is only told (IsWorkItemCanceled).</summary>
		public bool Cancel(bool abortExecution)
		{
			// abortExecution is never read: SmartThreadPool aborts a running item's thread when it
			// is true, but this stub does not, so a running item here goes on to its end unless
			// its body checks SmartThreadPool.IsWorkItemCanceled.
			lock (this)
			{
				if (finished.IsSet)
					return false;
				canceled = true;
				if (running)
					return true;
			}
			Complete();
			return true;
		}

		public object GetResult()
		{
			finished.Wait();
			if (canceled && !running)
				throw new WorkItemCancelException();
			if (error != null)
				throw new WorkItemResultException(error);
			return result;
		}

		internal void Wait(int millisecondsTimeout)
		{
			finished.Wait(millisecondsTimeout);
		}

		/// <summary>True inside a work item (or a group's item run by one) that has been cancelled.</summary>
		internal static bool CurrentIsCanceled
		{
			get { return executing != null && executing.Any(i => i.canceled); }
		}

		internal Exception Execute()
		{
			lock (this)
			{
				if (canceled || finished.IsSet)
					return null;
				running = true;
			}
			if (executing == null)
				executing = new Stack<WorkItem>();
			executing.Push(this);
			try
			{
				result = body();
			}
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				executing.Pop();
			}
			Complete();
			return error;
		}

		private void Complete()
		{
			lock (this)
			{
				if (finished.IsSet)
					return;
				finished.Set();
			}
			var done = Finished;
			if (done != null)
				done();
		}
	}

	internal sealed class WorkItemResult<TResult> : IWorkItemResult<TResult>
	{
		private readonly WorkItem item;

		internal WorkItemResult(WorkItem item)
		{
			this.item = item;
		}
	}

	/// <summary>Queue, priority order and idle bookkeeping shared by the pool and its groups.</summary>
	public abstract class WorkItemsGroupBase : IWorkItemsGroup
	{
		protected readonly object Sync = new object();
		private readonly List<WorkItem> queue = new List<WorkItem>();
		private readonly List<WorkItem> inProgress = new List<WorkItem>();
		private readonly WorkItemPriority defaultPriority;
		protected bool Suspended;

		protected WorkItemsGroupBase(WIGStartInfo info)
		{
			defaultPriority = info.WorkItemPriority;
			Suspended = info.StartSuspended;
		}

		public event WorkItemsGroupIdleHandler OnIdle;

		public int WorkItemsCount
		{
			get { lock (Sync) return queue.Count; }
		}

		public bool IsIdle
		{
			get { lock (Sync) return queue.Count == 0 && inProgress.Count == 0; }
		}

		public IWorkItemResult QueueWorkItem(Action action)
		{
			return QueueWorkItem(action, defaultPriority);
		}

		public IWorkItemResult QueueWorkItem(Action action, WorkItemPriority priority)
		{
			return Enqueue(new WorkItem(() => { action(); return null; }, priority));
		}

		public IWorkItemResult<TResult> QueueWorkItem<TResult>(Func<TResult> func)
		{
			return QueueWorkItem(func, defaultPriority);
		}

		public IWorkItemResult<TResult> QueueWorkItem<TResult>(Func<TResult> func, WorkItemPriority priority)
		{
			return new WorkItemResult<TResult>(Enqueue(new WorkItem(() => func(), priority)));
		}

		public void Start()
		{
			lock (Sync)
				Suspended = false;
			Dispatch();
		}

		public void Cancel()
		{
			Cancel(false);
		}

		/// <summary>Drops the queued items and flags the running ones as cancelled.</summary>
		public void Cancel(bool abortExecution)
		{
			WorkItem[] all;
			lock (Sync)
				all = queue.Concat(inProgress).ToArray();
			foreach (var item in all)
				item.Cancel(abortExecution);
		}

		public void WaitForIdle()
		{
			WaitForIdle(Timeout.Infinite);
		}

		public bool WaitForIdle(int millisecondsTimeout)
		{
			var until = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
			lock (Sync)
			{
				while (queue.Count > 0 || inProgress.Count > 0)
				{
					if (millisecondsTimeout == Timeout.Infinite)
						Monitor.Wait(Sync);
					else
					{
						var left = until - DateTime.UtcNow;
						if (left <= TimeSpan.Zero || !Monitor.Wait(Sync, left))
							return queue.Count == 0 && inProgress.Count == 0;
					}
				}
				return true;
			}
		}

		/// <summary>How many items may run at once.</summary>
		protected abstract int Limit { get; }

		/// <summary>Runs one taken item (the pool hands it to a worker thread).</summary>
		private protected abstract void Run(WorkItem item);

		private WorkItem Enqueue(WorkItem item)
		{
			item.Finished = () => Finish(item);
			lock (Sync)
				queue.Add(item);
			Dispatch();
			return item;
		}

		protected void Dispatch()
		{
			while (true)
			{
				WorkItem next;
				lock (Sync)
				{
					if (Suspended || inProgress.Count >= Limit || queue.Count == 0)
						return;
					next = queue.OrderByDescending(i => i.Priority).First();
					queue.Remove(next);
					inProgress.Add(next);
				}
				Run(next);
			}
		}

		private void Finish(WorkItem item)
		{
			bool idle;
			lock (Sync)
			{
				// A cancelled item still in the queue finishes without having been taken.
				if (!queue.Remove(item))
					inProgress.Remove(item);
				idle = queue.Count == 0 && inProgress.Count == 0;
				Monitor.PulseAll(Sync);
			}
			if (idle && OnIdle != null)
				OnIdle(this);
			Dispatch();
		}
	}

	public class SmartThreadPool : WorkItemsGroupBase
	{
		private readonly object threadsSync = new object();
		private readonly Queue<WorkItem> ready = new Queue<WorkItem>();
		private readonly List<Thread> threads = new List<Thread>();
		private int busyThreads;
		private int minThreads;
		private int maxThreads;
		private ThreadPriority threadPriority;

		public SmartThreadPool() : this(new STPStartInfo())
		{
		}

		public SmartThreadPool(STPStartInfo startInfo) : base(startInfo)
		{
			STPStartInfo = startInfo;
			minThreads = startInfo.MinWorkerThreads;
			maxThreads = Math.Max(1, startInfo.MaxWorkerThreads);
			threadPriority = startInfo.ThreadPriority;
			lock (threadsSync)
				while (threads.Count < minThreads)
					AddThread();
		}

		public event Action<Exception> ExceptionDelegate;

		public STPStartInfo STPStartInfo { get; private set; }
		public bool IsShuttingdown { get; private set; }

		/// <summary>True inside a work item that has been cancelled.</summary>
		public static bool IsWorkItemCanceled
		{
			get { return WorkItem.CurrentIsCanceled; }
		}

		public int MinThreads
		{
			get { return minThreads; }
			set { minThreads = value; }
		}

		public int MaxThreads
		{
			get { return maxThreads; }
			set
			{
				maxThreads = Math.Max(1, value);
				Dispatch();
			}
		}

		public int Concurrency
		{
			get { return MaxThreads; }
		}

		public int ActiveThreads
		{
			get { lock (threadsSync) return threads.Count; }
		}

		public int InUseThreads
		{
			get { lock (threadsSync) return busyThreads; }
		}

		public ThreadPriority ThreadPoolPriority
		{
			get { return threadPriority; }
			set
			{
				threadPriority = value;
				lock (threadsSync)
					foreach (var t in threads)
						t.Priority = value;
			}
		}

		protected override int Limit
		{
			get { return IsShuttingdown ? 0 : maxThreads; }
		}

		public IWorkItemsGroup CreateWorkItemsGroup(int concurrency)
		{
			return new WorkItemsGroup(this, concurrency, new WIGStartInfo());
		}

		public IWorkItemsGroup CreateWorkItemsGroup(int concurrency, WIGStartInfo startInfo)
		{
			return new WorkItemsGroup(this, concurrency, startInfo);
		}

		/// <summary>Drops what is queued, tells running items they are cancelled and waits for them
		/// up to the timeout; the worker threads then end.</summary>
		public void Shutdown(bool forceAbort, int millisecondsTimeout)
		{
			// forceAbort is never read: SmartThreadPool aborts the worker threads still busy when
			// it is true, but this stub does not. Items still running after the timeout keep their
			// threads until they return, and the threads are not joined.
			IsShuttingdown = true;
			Cancel(true);
			lock (threadsSync)
				Monitor.PulseAll(threadsSync);
			WaitForIdle(millisecondsTimeout);
		}

		public static bool WaitAll(IWorkItemResult[] results)
		{
			return WaitAll(results, Timeout.Infinite, true);
		}

		public static bool WaitAll(IWorkItemResult[] results, int millisecondsTimeout, bool exitContext)
		{
			// exitContext is never read, unlike SmartThreadPool, which passes it on to its wait
			// handles. Results that are not this stub's work items are skipped and so count as
			// done.
			var until = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
			foreach (var result in results.OfType<WorkItem>())
			{
				int left = millisecondsTimeout == Timeout.Infinite ? Timeout.Infinite
					: Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds);
				result.Wait(left);
				if (!result.IsCompleted)
					return false;
			}
			return true;
		}

		private protected override void Run(WorkItem item)
		{
			lock (threadsSync)
			{
				ready.Enqueue(item);
				if (threads.Count - busyThreads < ready.Count && threads.Count < maxThreads)
					AddThread();
				Monitor.Pulse(threadsSync);
			}
		}

		/// <summary>Runs an item of one of this pool's groups on the pool.</summary>
		internal void RunForGroup(WorkItemPriority priority, Action body, Action finished)
		{
			var item = (WorkItem)QueueWorkItem(body, priority);
			item.Finished += finished;
		}

		private void AddThread()
		{
			var thread = new Thread(Work) { IsBackground = true, Priority = threadPriority, Name = "SmartThreadPool" };
			threads.Add(thread);
			thread.Start();
		}

		private void Work()
		{
			while (true)
			{
				WorkItem item;
				lock (threadsSync)
				{
					while (ready.Count == 0)
					{
						bool timedOut = !IsShuttingdown && !Monitor.Wait(threadsSync, STPStartInfo.IdleTimeout);
						if (IsShuttingdown || (timedOut && ready.Count == 0 && threads.Count > minThreads))
						{
							threads.Remove(Thread.CurrentThread);
							return;
						}
					}
					item = ready.Dequeue();
					busyThreads++;
				}
				Exception error = item.Execute();
				lock (threadsSync)
					busyThreads--;
				if (error != null && ExceptionDelegate != null)
					ExceptionDelegate(error);
			}
		}
	}

	internal sealed class WorkItemsGroup : WorkItemsGroupBase
	{
		private readonly SmartThreadPool pool;
		private readonly int concurrency;

		internal WorkItemsGroup(SmartThreadPool pool, int concurrency, WIGStartInfo info) : base(info)
		{
			this.pool = pool;
			this.concurrency = concurrency;
		}

		protected override int Limit
		{
			get { return concurrency; }
		}

		/// <summary>The group's item runs as an item of the pool; it counts as finished here when the
		/// pool has run (or cancelled) it.</summary>
		private protected override void Run(WorkItem item)
		{
			pool.RunForGroup(item.Priority, () => item.Execute(), () => item.Cancel());
		}
	}
}
