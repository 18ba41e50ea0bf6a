using System.IO;

namespace EvdaFen.IO
{
	/// <summary>
	/// Knows where the game's files are: downloaded into the storage's streaming assets, or shipped
	/// in the app's package.
	/// </summary>
	public static class FileRequestManager
	{
		private static StoragePath storagePath;
		private static PlatformFileUtilities platformFileUtilities;

		public static void Instantiate(StoragePath storagePath, PlatformFileUtilities platformFileUtilities)
		{
			FileRequestManager.storagePath = storagePath;
			FileRequestManager.platformFileUtilities = platformFileUtilities;
		}

		public static bool IsInstantiated
		{
			get { return storagePath != null && platformFileUtilities != null; }
		}

		/// <summary>
		/// Whether a file, path relative to the streaming assets, was downloaded or is shipped.
		/// </summary>
		public static bool FileExists(string path)
		{
			return File.Exists(storagePath.GetStreamingAssetsPath(path)) || platformFileUtilities.FileExists(path);
		}
	}
}
