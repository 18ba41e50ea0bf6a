/*
 * Keeps one lazily created SmartThreadPool as static state shared by every caller. Work is queued
 * through StartThread, and only the Action overload records its result, so CancelAllWork can
 * cancel it later. The thread-count setters push their values into the pool and create it if it
 * does not exist yet. SetMainThread must run on the main thread before IsMainThread is read.
 */
using UnityEngine;
using Amib.Threading;
using System;
using System.Collections.Generic;

namespace EvdaFen.Threading {
	public class ThreadService {

		
		public static int MinThreads
		{
			get { return ThreadService.minThreads; }
			// The field is stored before the pool is touched, so if this access creates the pool,
			// it is built with the new value.
			set {
				ThreadService.minThreads = value;
				ThreadService.SmartThreadPool.MinThreads = value;
			}
		}

		public static int MaxThreads
		{
			get { return ThreadService.maxThreads; }
			set {
				ThreadService.maxThreads = value;
				ThreadService.SmartThreadPool.MaxThreads = value;
			}
		}


		private static object threadPoolLock = new object();
		private static SmartThreadPool _smartThreadPool = null;
		private static int minThreads = 5;
		private static int maxThreads = 8;
		private static List<IWorkItemResult> WorkItems = new List<IWorkItemResult>();
		
		public static SmartThreadPool SmartThreadPool
		{
			// Double-checked locking: the outer check skips the lock once the pool exists, and the
			// inner check stops two threads that both saw null from building two pools.
			get {
				if (_smartThreadPool == null) {
					lock (threadPoolLock) {
						if (_smartThreadPool == null) {
							var stp = new STPStartInfo();
							stp.IdleTimeout = 10 * 1000;
							stp.MaxWorkerThreads = MaxThreads;
							stp.MinWorkerThreads = MinThreads;
							stp.ThreadPriority = System.Threading.ThreadPriority.Lowest;
							_smartThreadPool = new SmartThreadPool(stp);
							_smartThreadPool.ExceptionDelegate += UnityEngine.Debug.LogException;
						} 
					}
				}
				return _smartThreadPool;
			}
		}

		public static int ThreadCount {
			get { return ThreadService.SmartThreadPool.InUseThreads; }
		}

		public static IWorkItemResult StartThread(string threadName, Action threadFunction, WorkItemPriority priority = WorkItemPriority.Lowest) {
			var wir = ThreadService.SmartThreadPool.QueueWorkItem(threadFunction, priority);
            ThreadService.WorkItems.Add(wir);
            return wir; 
		}

		/// <summary>
		/// Typed results are not added to WorkItems, so CancelAllWork never reaches them;
		/// threadName is unused by both overloads.
		/// </summary>
		public static IWorkItemResult<T> StartThread<T>(string threadName, Func<T> threadFunction, WorkItemPriority priority = WorkItemPriority.Lowest) {
			return ThreadService.SmartThreadPool.QueueWorkItem<T>(
				threadFunction,
				priority);
		}

		private static System.Threading.Thread _mainThread = null;
		public static void SetMainThread() {
			EvdaFen.Threading.ThreadService._mainThread = System.Threading.Thread.CurrentThread;

			// Thread.Name can be assigned only once, so a repeated call throws here and is
			// ignored, while _mainThread is still updated.
			try {
				_mainThread.Name = "MainThread";
			} catch (Exception) {
				//Main thread has already been set.
			}
		}

		public static bool IsMainThread {
			get {
				if (EvdaFen.Threading.ThreadService._mainThread != null) {
					return EvdaFen.Threading.ThreadService._mainThread.Equals(System.Threading.Thread.CurrentThread);
				}
				else 
					throw new Exception("Please call SetMainThread before using!!!");
			}
		}

        /// <summary>
        /// If you are destroying the world and voiding tiles this will stop any 
        /// tasks that haven't run yet for the tiles.
        /// </summary>
        public static void CancelAllWork()
        {
            UnityEngine.Debug.Log("Cancel All work items");
            for (int i = 0; i < WorkItems.Count; i++)
            {
                //Just cancels even if they are done.
                WorkItems[i].Cancel();
            }
        }
    }
}
