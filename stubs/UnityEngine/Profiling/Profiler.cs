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
	}
}
