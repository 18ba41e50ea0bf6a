using System.Collections.Generic;

namespace EvdaFen.WebService
{
	/// <summary>The progress of each bundle file, by name; a new md5 of the file starts it over.</summary>
	public class BundleFileDownloadProgressManager
	{
		private readonly Dictionary<string, BundleFileDownloadProgress> progresses = new Dictionary<string, BundleFileDownloadProgress>();

		public BundleFileDownloadProgress GetOrCreate(BundleFileInfo bundleFile)
		{
			lock (progresses)
			{
				BundleFileDownloadProgress progress;
				if (!progresses.TryGetValue(bundleFile.Name, out progress) || progress.BundleFileInfo.Md5 != bundleFile.Md5)
				{
					progress = new BundleFileDownloadProgress(bundleFile);
					progresses[bundleFile.Name] = progress;
				}
				return progress;
			}
		}
	}
}
