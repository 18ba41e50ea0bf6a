using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace EvdaFen.Threading
{
	/// <summary>
	/// Runs work handed over from any thread on the main thread: queued actions run, and queued
	/// enumerators start as coroutines, in the next frame's Update.
	/// </summary>
	public class UIThreadDispatcher : MonoBehaviour
	{
		private readonly Queue<Action> queue = new Queue<Action>();

		public static UIThreadDispatcher Instance { get; private set; }
		public static Thread MainThread { get; private set; }

		void Awake()
		{
			Instance = this;
			MainThread = Thread.CurrentThread;
		}

		public void EnqueueOnMainThread(Action action)
		{
			lock (queue)
				queue.Enqueue(action);
		}

		public void EnqueueOnMainThread(IEnumerator routine)
		{
			EnqueueOnMainThread(() => StartCoroutine(routine));
		}

		public void EnqueueOnMainThread(IEnumerable routine)
		{
			EnqueueOnMainThread(routine.GetEnumerator());
		}

		/// <summary>Starts the coroutine at once when called on the main thread, else in the next frame.</summary>
		public void ExecuteOnMainThread(IEnumerator routine)
		{
			if (Thread.CurrentThread == MainThread)
				StartCoroutine(routine);
			else
				EnqueueOnMainThread(routine);
		}

		void Update()
		{
			Action[] due;
			lock (queue)
			{
				due = queue.ToArray();
				queue.Clear();
			}
			foreach (var action in due)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
