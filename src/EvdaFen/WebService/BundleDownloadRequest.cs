using System.Collections.Generic;
using System.Linq;

namespace EvdaFen.WebService
{
	/// <summary>A download asked for by tags: the bundle files that carry any of them, and their progress.</summary>
	public class BundleDownloadRequest
	{
		private readonly BundleDownloadProgress progress;

		public BundleDownloadRequest(ParallelBundleUpdateService parallelBundleUpdateService, IEnumerable<string> tags)
		{
			Tags = tags.ToArray();
			progress = new BundleDownloadProgress(parallelBundleUpdateService, () => parallelBundleUpdateService.GetBundleFilesByTags(Tags));
		}

		public string[] Tags { get; private set; }

		public BundleDownloadProgress GetProgress()
		{
			return progress;
		}
	}
}
