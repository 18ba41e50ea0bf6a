using System.IO;

namespace EvdaFen.IO
{
	/// <summary>
	/// Opens the game's files for reading.
	/// </summary>
	public class FileRequest
	{
		/// <summary>
		/// Opens a file by its path relative to the streaming assets: the downloaded copy in storage
		/// when there is one, else the one the app ships.
		/// </summary>
		public Stream LoadAsStream(string path)
		{
			string downloaded = StoragePath.Instance.GetStreamingAssetsPath(path);
			return LoadAbsoluteAsStream(File.Exists(downloaded) ? downloaded : StoragePath.Instance.GetApplicationStreamingAssetsPath(path));
		}

		/// <summary>
		/// Opens a file by its full path; null when there is none (not downloaded yet), which its
		/// reader reports as a failed load.
		/// </summary>
		public Stream LoadAbsoluteAsStream(string path)
		{
			return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read) : null;
		}
	}
}
