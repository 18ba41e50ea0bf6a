// Stand-in for the Unity engine's profiler (UnityEngine.Profiling.Profiler). The editor's profiler
// window is not here, so samples go nowhere.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name)
		{
		}

		public static void EndSample()
		{
		}

		/// <summary>Memory the process holds beyond the managed heap, as the engine's own allocations.</summary>
		public static long GetTotalAllocatedMemoryLong()
		{
			return System.Math.Max(0, System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 - System.GC.GetTotalMemory(false));
		}
	}
}
