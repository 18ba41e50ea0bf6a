using System.IO;

namespace EvdaFen.Net.FileDownloader
{
	/// <summary>
	/// The state a download shares with its handlers, and the timing of its last transfer for the
	/// download statistics.
	/// </summary>
	public abstract class FileDownloader : IFileDownloader
	{
		public string Url { get; protected set; }
		public Stream OutputStream { get; set; }
		public FileDownloaderState State { get; protected set; }
		public long TotalLength { get; protected set; }

		/// <summary>Bytes in the output, counting those a resumed download started from.</summary>
		public long DownloadedLength { get; protected set; }

		/// <summary>0 to 1; 0 while the length is unknown.</summary>
		public float Progress
		{
			get { return TotalLength > 0 ? (float)DownloadedLength / TotalLength : 0f; }
		}

		/// <summary>Seconds the last transfer took.</summary>
		public float TimeElapsed { get; protected set; }

		public float BytesPerSecond { get; protected set; }

		public abstract void Cancel();
	}
}
