// Stand-in for the Unity engine's player loop. Not Unity API: the host and the tests call it to run
// frames. A frame advances Time, runs Start (once) and Update on active behaviours, steps the
// coroutines, runs LateUpdate and OnGUI, then the end-of-frame coroutines, then the Destroys that
// are due.
// The thread that runs frames is the engine's main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();

		/// <summary>Each frame lasts at least this long, as a device's frame rate would make it.</summary>
		public static int FrameMilliseconds = 16;

		public static void RunFrame()
		{
			var started = DateTime.UtcNow;
			Time.Advance();
			foreach (var b in Snapshot())
			{
				if (!b.Started && b.isActiveAndEnabled && !b.IsDestroyed)
				{
					b.Started = true;
					Send(b, "Start");
				}
			}
			foreach (var b in Snapshot())
				if (b.Started && b.isActiveAndEnabled && !b.IsDestroyed)
					Send(b, "Update");
			StepCoroutines(false);
			foreach (var b in Snapshot())
				if (b.Started && b.isActiveAndEnabled && !b.IsDestroyed)
					Send(b, "LateUpdate");
			foreach (var b in Snapshot())
				if (b.Started && b.isActiveAndEnabled && !b.IsDestroyed)
					Send(b, "OnGUI");
			StepCoroutines(true);
			RunDueDestroys();
			int rest = FrameMilliseconds - (int)(DateTime.UtcNow - started).TotalMilliseconds;
			if (rest > 0)
				Thread.Sleep(rest);
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				RunFrame();
		}

		/// <summary>Runs frames until the condition holds; false when maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				RunFrame();
			}
			return condition();
		}

		/// <summary>Sends OnApplicationPause to every active script, as the device does when the app
		/// goes to the background (true) and comes back (false).</summary>
		public static void Pause(bool paused)
		{
			foreach (var b in Snapshot())
				if (b.isActiveAndEnabled)
					Send(b, "OnApplicationPause", paused);
		}

		/// <summary>Quits: OnApplicationQuit to every script, then every object is destroyed.</summary>
		public static void Quit()
		{
			foreach (var b in Snapshot())
				if (b.isActiveAndEnabled)
					Send(b, "OnApplicationQuit");
			GameObject[] all;
			lock (GameObject.All)
				all = GameObject.All.Where(g => g.transform.parent == null).ToArray();
			foreach (var g in all)
				g.DestroyNow();
			lock (pendingDestroys)
				pendingDestroys.Clear();
		}

		internal static void Awaken(MonoBehaviour b)
		{
			lock (behaviours)
				if (!behaviours.Contains(b))
					behaviours.Add(b);
			if (!b.Awoken)
			{
				b.Awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && !b.IsDestroyed)
				Send(b, "OnEnable");
		}

		internal static void Removed(MonoBehaviour b)
		{
			if (b.Awoken && b.isActiveAndEnabled)
				Send(b, "OnDisable");
			if (b.Awoken)
				Send(b, "OnDestroy");
			lock (behaviours)
				behaviours.Remove(b);
			StopCoroutines(b, null);
		}

		internal static void EnabledChanged(MonoBehaviour b, bool enabled)
		{
			if (!b.Awoken)
				Awaken(b);
			else
				Send(b, enabled ? "OnEnable" : "OnDisable");
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true))
			{
				if (b.gameObject.activeInHierarchy != active)
					continue;
				if (active)
					Awaken(b);
				else
				{
					if (b.enabled)
						Send(b, "OnDisable");
					StopCoroutines(b, null);
				}
			}
		}

		internal static void StartCoroutine(Coroutine coroutine)
		{
			coroutine.Advance();
			if (!coroutine.Done)
				lock (coroutines)
					coroutines.Add(coroutine);
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			lock (coroutines)
				foreach (var c in coroutines)
					if (c.Owner == owner && (routine == null || c.Runs(routine)))
						c.Stop();
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			lock (pendingDestroys)
				pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		private static void StepCoroutines(bool endOfFrame)
		{
			Coroutine[] running;
			lock (coroutines)
				running = coroutines.ToArray();
			foreach (var c in running)
			{
				if (!c.Done && (c.Owner.IsDestroyed || !c.Owner.gameObject.activeInHierarchy))
					c.Stop();
				if (!c.Done && c.Ready(endOfFrame))
					c.Advance();
			}
			lock (coroutines)
				coroutines.RemoveAll(c => c.Done);
		}

		private static void RunDueDestroys()
		{
			List<Object> due;
			lock (pendingDestroys)
			{
				due = pendingDestroys.Where(p => p.Value <= Time.time).Select(p => p.Key).ToList();
				pendingDestroys.RemoveAll(p => p.Value <= Time.time);
			}
			foreach (var obj in due)
				obj.DestroyNow();
		}

		private static MonoBehaviour[] Snapshot()
		{
			lock (behaviours)
				return behaviours.ToArray();
		}

		private static void Send(MonoBehaviour b, string message, params object[] args)
		{
			try
			{
				var result = b.SendMessageTo(message, args) as IEnumerator;
				if (result != null)
					b.StartCoroutine(result);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
