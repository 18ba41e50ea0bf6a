/*
 * The download states: Connect sets Connecting, the transfer sets Downloading, and it ends
 * Complete, Error or Cancelled; Cancel sets Cancelled at once.
 */
using System.IO;

namespace EvdaFen.Net.FileDownloader
{
	public enum FileDownloaderState
	{
		Idle,
		Connecting,
		Downloading,
		Complete,
		Error,
		Cancelled
	}

	/// <summary>A download as its event handlers see it.</summary>
	public interface IFileDownloader
	{
		string Url { get; }
		Stream OutputStream { get; }
		FileDownloaderState State { get; }
		float Progress { get; }
		long TotalLength { get; }
		long DownloadedLength { get; }

		void Cancel();
	}
}
