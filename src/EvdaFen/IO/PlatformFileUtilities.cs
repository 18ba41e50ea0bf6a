using UnityEngine;

namespace EvdaFen.IO
{
	/// <summary>
	/// Access to the files the app ships in its package, and to the device's free space, for the
	/// platform the game runs on.
	/// </summary>
	public abstract class PlatformFileUtilities
	{
		/// <summary>
		/// Whether the app's package holds the file, path relative to its streaming assets.
		/// </summary>
		public abstract bool FileExists(string path);

		/// <summary>
		/// Copies a file of the app's package (src relative to its streaming assets) to dest;
		/// overwrite 1 replaces an existing dest.
		/// </summary>
		public abstract bool CopyFile(string src, string dest, int overwrite = 0);

		public abstract long GetAvailableSpaceInBytes(string path);

		public virtual string GetApplicationSourcePath()
		{
			return Application.dataPath;
		}

		public static PlatformFileUtilities Instance { get; private set; }

		/// <summary>
		/// Creates the Android implementation on Android and the desktop one elsewhere, and
		/// replaces any earlier instance.
		/// </summary>
		public static PlatformFileUtilities Instantiate()
		{
			Instance = Application.platform == RuntimePlatform.Android
				? (PlatformFileUtilities)new AndroidPlatformFileUtilities()
				: new WindowsPlatformFileUtilities();
			return Instance;
		}
	}
}
