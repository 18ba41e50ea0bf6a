using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using EvdaFen.Net;
using EvdaFen.Net.FileDownloader;

namespace EvdaFen.WebService
{
	/// <summary>
	/// The bundle server's check for update: which bundles the app's version has now (version hash,
	/// base address, the bundle files with sizes, md5s, tags and types) and the remote
	/// configuration ("configuration").
	/// </summary>
	public static class GeneralBundleUpdateServiceWebService
	{
		/// <summary>How a check for update names the app: by its app code ("app_code=omg").</summary>
		public enum RequestMethods
		{
			AppCode
		}

		private const string PublicServer = "http://bundles.example/";
		private const string AcpServer = "http://acp.example:10001/Download/";

		public static string GetCheckForUpdateUrl(string appCode, CheckForUpdateSettings settings)
		{
			int[] version = ApplicationDetails.CurrentDetails.GetApplicationVersion();
			if (settings.IgnoreMinorVersion)
			{
				version = version.Take(2).ToArray();
			}
			return string.Format("{0}{1}/bundles/check_for_update?app_code={1}&version={2}&platform={3}&texture_quality={4}&image_quality={5}&version_hash_mode={6}",
				HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenPublic ? PublicServer : AcpServer,
				Uri.EscapeDataString(appCode),
				string.Join(".", version), settings.Platform, settings.TextureQuality,
				settings.ImageQuality.ToString().TrimStart('_'), settings.VersionHashMode);
		}

		/// <summary>Asks on the calling thread; throws when the server cannot be reached or answers with an error.</summary>
		public static Hashtable CheckForUpdate(string appCode, CheckForUpdateSettings settings)
		{
			using (var body = new MemoryStream())
			{
				var request = new HTTPRequestFileDownloader(GetCheckForUpdateUrl(appCode, settings), body);
				Exception error = null;
				request.OnError += (downloader, exception) => error = exception;
				request.Download();
				if (error != null)
				{
					throw error;
				}
				var answer = fastJSON.JSON.Parse(Encoding.UTF8.GetString(body.ToArray())) as Hashtable;
				if (answer == null || !answer.ContainsKey("version_hash") || !answer.ContainsKey("files"))
				{
					throw new ParallelBundleUpdateServiceException("Check for update answered without a bundle list");
				}
				return answer;
			}
		}
	}
}
