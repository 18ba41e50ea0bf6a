using System.Collections.Generic;
using System.Linq;

namespace EvdaFen.WebService
{
	/// <summary>One request per set of tags, so every caller asking for the same tags shares one progress.</summary>
	public class BundleDownloadRequestManager
	{
		private readonly ParallelBundleUpdateService parallelBundleUpdateService;
		private readonly Dictionary<string, BundleDownloadRequest> requests = new Dictionary<string, BundleDownloadRequest>();

		public BundleDownloadRequestManager(ParallelBundleUpdateService parallelBundleUpdateService)
		{
			this.parallelBundleUpdateService = parallelBundleUpdateService;
		}

		public BundleDownloadRequest GetOrCreate(IEnumerable<string> tags)
		{
			var sorted = tags.Distinct().OrderBy(x => x, System.StringComparer.Ordinal).ToList();
			string key = string.Join(",", sorted);
			lock (requests)
			{
				BundleDownloadRequest request;
				if (!requests.TryGetValue(key, out request))
				{
					request = new BundleDownloadRequest(parallelBundleUpdateService, sorted);
					requests[key] = request;
				}
				return request;
			}
		}

		/// <summary>The requests that ask for any of the tags.</summary>
		public IEnumerable<BundleDownloadRequest> FindByBundleTags(IEnumerable<string> tags)
		{
			lock (requests)
			{
				return requests.Values.Where(x => x.Tags.Intersect(tags).Any()).ToList();
			}
		}
	}
}
