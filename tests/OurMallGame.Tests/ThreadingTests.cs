/*
 * Checks how work moves between the pool and the main thread. ThreadService starts pool work,
 * MainThreadCaller and UIThreadDispatcher carry callbacks back onto the loop thread,
 * ContinueAfterSeconds pauses a queued coroutine, and a SmartThreadPool reports exceptions and
 * cancellation. UnityAutoProfiler timings are checked in GameController. The test thread itself
 * runs the frames through TestScene's Until, so it is the main thread that callbacks must land on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Amib.Threading;
using EvdaFen.Threading;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class ThreadingTests : TestScene
	{
		[Fact]
		public void PoolWorkHandsItsResultToTheMainThreadInALaterFrame()
		{
			// Frames run on this thread, so it is the thread every main-thread callback should
			// report.
			var loopThread = Thread.CurrentThread;
			Thread workThread = null, callbackThread = null, dispatchThread = null;
			// The frame is noted now so the callback can be shown to run in a later frame.
			int frameQueued = Time.frameCount, frameCalled = -1;

			var work = ThreadService.StartThread("work", () => { workThread = Thread.CurrentThread; });
			// The callback runs on the main thread once the work item it is given has finished.
			MainThreadCaller.EnqueueTask(work, () => { callbackThread = Thread.CurrentThread; frameCalled = Time.frameCount; });
			// This is a chain: background sleep, then a main-thread callback, then a new pool
			// thread, then dispatch back to the main thread. dispatchThread is set only when the
			// whole chain is done, which is why Until waits on it.
			MainThreadCaller.EnqueueTask(() => Thread.Sleep(10), () =>
				ThreadService.StartThread("back", () =>
					UIThreadDispatcher.Instance.EnqueueOnMainThread(() => dispatchThread = Thread.CurrentThread)));

			Until(() => dispatchThread != null);
			Assert.NotEqual(loopThread, workThread);
			Assert.Equal(loopThread, callbackThread);
			Assert.True(frameCalled > frameQueued);
			Assert.Equal(loopThread, dispatchThread);
			Assert.True(ThreadService.IsMainThread);
		}

		[Fact]
		public void QueuedCoroutinesWaitForContinueAfterSeconds()
		{
			var steps = new List<float>();
			// An IEnumerable queued this way runs as a coroutine across frames.
			UIThreadDispatcher.Instance.EnqueueOnMainThread(Waits(steps));
			Until(() => steps.Count == 2);
			// The two timestamps lie on either side of the 0.2 s wait.
			Assert.True(steps[1] - steps[0] >= 0.2f);
		}

		private static IEnumerable Waits(List<float> steps)
		{
			steps.Add(Time.time);
			yield return new ContinueAfterSeconds(0.2f);
			steps.Add(Time.time);
		}

		[Fact]
		public void AThrowingWorkItemReachesTheExceptionDelegate()
		{
			// A pool of its own, separate from ThreadService's, so the delegate sees only this
			// failure.
			var pool = new SmartThreadPool();
			Exception seen = null;
			pool.ExceptionDelegate += e => seen = e;
			pool.QueueWorkItem(() => { throw new InvalidOperationException("boom"); });
			Assert.True(pool.WaitForIdle(5000));
			// Frames still run after the pool is idle, at most 100, until the delegate has set
			// seen.
			Until(() => seen != null, 100);
			Assert.Equal("boom", seen.Message);
		}

		[Fact]
		public void CancelAllWorkDropsWhatIsStillQueuedAndFlagsWhatRuns()
		{
			var release = new ManualResetEventSlim(false);
			bool sawCancel = false, lateRan = false;
			var busy = new List<IWorkItemResult>();
			// Every pool thread is held on release, so "late" can only stay queued.
			for (int i = 0; i < ThreadService.MaxThreads; i++)
				busy.Add(ThreadService.StartThread("busy", () =>
				{
					release.Wait();
					if (SmartThreadPool.IsWorkItemCanceled)
						sawCancel = true;
				}));
			var late = ThreadService.StartThread("late", () => { lateRan = true; });

			// Cancel comes before release: the queued item is dropped, and the running ones see
			// IsWorkItemCanceled once they wake.
			ThreadService.CancelAllWork();
			release.Set();
			Assert.True(SmartThreadPool.WaitAll(busy.ToArray(), 5000, false));
			Assert.True(ThreadService.SmartThreadPool.WaitForIdle(5000));

			Assert.True(late.IsCanceled);
			Assert.False(lateRan);
			Assert.True(sawCancel);
		}

		[Fact]
		public void ScopedProfilingReachesTheGameControllerOnAndOffTheMainThread()
		{
			using (new UnityAutoProfiler("main"))
				Thread.Sleep(5);
			// GetResult blocks until the worker's profiler scope has closed.
			ThreadService.StartThread("worker", () => { using (new UnityAutoProfiler("worker")) { } }).GetResult();

			// Timings are keyed "UAP:" plus the scope name. The main scope spans the 5 ms sleep.
			Assert.True(GameController.Instance.ProfiledMilliseconds["UAP:main"] >= 5);
			Assert.True(GameController.Instance.ProfiledMilliseconds.ContainsKey("UAP:worker"));
		}
	}
}
