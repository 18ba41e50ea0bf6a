// Stand-in for the Unity engine (UnityEngine.Time): frame time advanced by the player loop from the
// real clock; realtimeSinceStartup reads the clock itself and may be read from any thread.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static float lastFrameRealTime;

		public static float timeScale = 1f;
		public static float maximumDeltaTime = 1f / 3f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance()
		{
			float now = realtimeSinceStartup;
			unscaledDeltaTime = frameCount == 0 ? 0f : now - lastFrameRealTime;
			lastFrameRealTime = now;
			unscaledTime += unscaledDeltaTime;
			deltaTime = Mathf.Min(unscaledDeltaTime, maximumDeltaTime) * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}
}
