using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace EvdaFen.Net.FileDownloader
{
	/// <summary>
	/// Downloads one address at a time over HTTP into OutputStream. The same downloader can fetch
	/// several addresses over one connection: SetupConnection once, then SetUrl and Execute for
	/// each. Writing starts at the output's current position; when that is past 0 the rest is
	/// asked for with a range request, so a retry on the same stream continues where it stopped.
	/// </summary>
	public class HTTPRequestFileDownloader : FileDownloader
	{
		private readonly string outputPath;
		private HttpClient client;
		private HttpResponseMessage response;
		private Exception connectError;
		private long offset;
		private volatile bool cancelled;

		public HTTPRequestFileDownloader()
		{
			BufferSize = 16384;
		}

		public HTTPRequestFileDownloader(string url, Stream outputStream) : this()
		{
			Url = url;
			OutputStream = outputStream;
		}

		/// <summary>With a file path the download goes to that file, unless OnBeforeStart sets OutputStream.</summary>
		public HTTPRequestFileDownloader(string url, string outputPath) : this()
		{
			Url = url;
			this.outputPath = outputPath;
		}

		public event Action<IFileDownloader> OnBeforeStart;
		public event Action<IFileDownloader> OnProgressChanged;
		public event Action<IFileDownloader> OnComplete;
		public event Action<IFileDownloader, Exception> OnError;

		public int BufferSize { get; set; }
		public int HTTPStatusCode { get; private set; }

		/// <summary>Connects, downloads and closes the connection, on the calling thread.</summary>
		public void Download()
		{
			bool ownConnection = client == null;
			try
			{
				Transfer();
			}
			finally
			{
				if (ownConnection)
					Close();
			}
		}

		public void SyncDownload()
		{
			Download();
		}

		public void SetupConnection()
		{
			if (client == null)
				client = new HttpClient(new SocketsHttpHandler()) { Timeout = Timeout.InfiniteTimeSpan };
		}

		public void SetUrl(string url)
		{
			CloseResponse();
			Url = url;
		}

		/// <summary>
		/// Sends the request for Url and reads the answer's head: status and length. A failure is
		/// reported by the Execute that follows.
		/// </summary>
		public void Connect()
		{
			SetupConnection();
			CloseResponse();
			cancelled = false;
			State = FileDownloaderState.Connecting;
			if (OnBeforeStart != null)
				OnBeforeStart(this);
			try
			{
				if (OutputStream == null && !string.IsNullOrEmpty(outputPath))
					OutputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write);
				offset = OutputStream.CanSeek ? OutputStream.Position : 0;
				var request = new HttpRequestMessage(HttpMethod.Get, ServerAddress.Resolve(Url));
				if (offset > 0)
					request.Headers.Range = new RangeHeaderValue(offset, null);
				response = client.Send(request, HttpCompletionOption.ResponseHeadersRead);
				HTTPStatusCode = (int)response.StatusCode;
				if (offset > 0 && HTTPStatusCode == 200)
				{
					// The whole file came back instead of the rest: start the output over.
					OutputStream.SetLength(0);
					offset = 0;
				}
				long? length = response.Content.Headers.ContentLength;
				TotalLength = length.HasValue ? offset + length.Value : 0;
				DownloadedLength = offset;
			}
			catch (Exception e)
			{
				connectError = e;
			}
		}

		/// <summary>Downloads Url; with runAsync the transfer runs on its own thread and this returns at once.</summary>
		public void Execute(bool runAsync)
		{
			if (runAsync)
				new Thread(Transfer) { IsBackground = true }.Start();
			else
				Transfer();
		}

		public void Execute_Blocking()
		{
			Transfer();
		}

		/// <summary>Stops the transfer after the piece being written; OnError then reports the cancel.</summary>
		public override void Cancel()
		{
			cancelled = true;
			State = FileDownloaderState.Cancelled;
		}

		public void Close()
		{
			CloseResponse();
			if (client != null)
				client.Dispose();
			client = null;
			if (!string.IsNullOrEmpty(outputPath) && OutputStream != null)
				OutputStream.Close();
		}

		private void Transfer()
		{
			Exception error = null;
			var stopwatch = Stopwatch.StartNew();
			try
			{
				if (response == null && connectError == null)
					Connect();
				if (connectError != null)
					throw connectError;
				if (HTTPStatusCode < 200 || HTTPStatusCode > 299)
					throw new HttpRequestException(string.Format("HTTP {0} for {1}", HTTPStatusCode, Url));
				State = FileDownloaderState.Downloading;
				using (Stream body = response.Content.ReadAsStream())
				{
					var buffer = new byte[BufferSize];
					int read;
					while (!cancelled && (read = body.Read(buffer, 0, buffer.Length)) > 0)
					{
						OutputStream.Write(buffer, 0, read);
						DownloadedLength += read;
						if (OnProgressChanged != null)
							OnProgressChanged(this);
					}
				}
				if (cancelled)
					throw new OperationCanceledException("Download cancelled: " + Url);
			}
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				CloseResponse();
			}
			TimeElapsed = (float)stopwatch.Elapsed.TotalSeconds;
			BytesPerSecond = TimeElapsed > 0f ? (DownloadedLength - offset) / TimeElapsed : 0f;
			if (error != null)
			{
				State = cancelled ? FileDownloaderState.Cancelled : FileDownloaderState.Error;
				if (OnError != null)
					OnError(this, error);
				return;
			}
			State = FileDownloaderState.Complete;
			if (OnComplete != null)
				OnComplete(this);
		}

		private void CloseResponse()
		{
			if (response != null)
				response.Dispose();
			response = null;
			connectError = null;
		}
	}
}
