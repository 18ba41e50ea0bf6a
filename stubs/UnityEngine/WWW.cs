// Stand-in for the Unity engine (UnityEngine.WWW): fetches an address in the background; a
// coroutine that yields it goes on once the answer is in. The address goes through the
// server-address setting.
using System;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		private volatile bool done;

		public WWW(string url)
		{
			new Thread(() =>
			{
				try
				{
					using (var client = new HttpClient())
					using (var response = client.Send(new HttpRequestMessage(HttpMethod.Get, ServerAddress.Resolve(url))))
					{
						text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						if (!response.IsSuccessStatusCode)
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				done = true;
			}) { IsBackground = true }.Start();
		}

		public string error { get; private set; }
		public string text { get; private set; }

		public override bool keepWaiting
		{
			get { return !done; }
		}
	}
}
