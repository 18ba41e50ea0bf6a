// Stand-in for the Unity engine (UnityEngine.Application): the app's folders, which the host or a
// test sets (a device's OS would), the platform (a desktop player unless set) and the log callback.
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8,
		Android = 11, LinuxPlayer = 13, LinuxEditor = 16
	}

	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		private static readonly string runFolder = Path.Combine(Path.GetTempPath(), "OurMallGame");

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string persistentDataPath { get; set; } = Path.Combine(runFolder, "persistent");
		public static string temporaryCachePath { get; set; } = Path.Combine(runFolder, "cache");
		public static string dataPath { get; set; } = Path.Combine(runFolder, "data");
		public static string streamingAssetsPath { get; set; } = Path.Combine(runFolder, "data", "StreamingAssets");
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		/// <summary>What the device's network offers; a test sets NotReachable to take it away.</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static bool isEditor
		{
			get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		/// <summary>Quits the player: as PlayerLoop.Quit, every script gets OnApplicationQuit and every object goes.</summary>
		public static void Quit()
		{
			PlayerLoop.Quit();
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}
	}
}
