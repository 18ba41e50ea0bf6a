// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest, DownloadHandler): a GET
// sent in the background, its body kept as text. The address goes through the server-address
// setting.
using System;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		private readonly string url;

		private UnityWebRequest(string url)
		{
			this.url = url;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri);
		}

		public DownloadHandler downloadHandler { get; private set; }

		/// <summary>True when the request could not be made; an HTTP error status is not one.</summary>
		public bool isError { get; private set; }

		public AsyncOperation Send()
		{
			var operation = new AsyncOperation();
			new Thread(() =>
			{
				try
				{
					using (var client = new HttpClient())
					using (var response = client.Send(new HttpRequestMessage(HttpMethod.Get, ServerAddress.Resolve(url))))
						downloadHandler.text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				}
				catch (Exception e)
				{
					isError = true;
					downloadHandler.text = e.Message;
				}
				operation.isDone = true;
			}) { IsBackground = true }.Start();
			return operation;
		}

		public void Dispose()
		{
		}
	}
}
