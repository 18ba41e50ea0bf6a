// Stand-in for the UnityHTTP library (namespace Http), which no registry here serves: a request
// sent on a pool thread whose answer's body goes to OutputStream, and the library's sample that
// fetches one address asynchronously. Addresses go through the server-address setting.
using System;
using System.IO;
using System.Net.Http;
using Amib.Threading;

namespace Http
{
	public class Request
	{
		private static SmartThreadPool smartThreadPool;
		private readonly string method;
		private readonly string uri;

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = uri;
		}

		/// <summary>The pool every request is sent on.</summary>
		public static SmartThreadPool SmartThreadPool
		{
			get
			{
				if (smartThreadPool == null)
					smartThreadPool = new SmartThreadPool(new STPStartInfo { MaxWorkerThreads = 4, MinWorkerThreads = 0 });
				return smartThreadPool;
			}
		}

		public bool acceptGzip = true;
		public Stream OutputStream;
		public volatile bool isDone;

		/// <summary>Returns at once; isDone turns true when the body is written or the request failed.</summary>
		public void Send()
		{
			isDone = false;
			SmartThreadPool.QueueWorkItem(() =>
			{
				try
				{
					var handler = new HttpClientHandler();
					if (acceptGzip)
						handler.AutomaticDecompression = System.Net.DecompressionMethods.GZip;
					using (var client = new HttpClient(handler))
					using (var response = client.Send(new HttpRequestMessage(new HttpMethod(method), ServerAddress.Resolve(uri))))
						response.Content.ReadAsStream().CopyTo(OutputStream);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
				isDone = true;
			});
		}
	}

	/// <summary>The library's sample: fetches an address (args[0], else the server's root) and waits for it.</summary>
	public class AsyncHttpRequest
	{
		public void Main(string[] args)
		{
			string url = args != null && args.Length > 0 ? args[0] : ServerAddress.BaseAddress + "/";
			using (var client = new HttpClient())
			{
				string body = client.GetStringAsync(ServerAddress.Resolve(url)).GetAwaiter().GetResult();
				Console.WriteLine("AsyncHttpRequest: {0} characters from {1}", body.Length, url);
			}
		}
	}
}
