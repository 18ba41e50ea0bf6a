/*
 * Ranks extraction tasks by the bundle type each file carries, then breaks ties with the file's
 * position in the service's download queue.
 */
using System;
using System.Collections.Generic;

namespace EvdaFen.WebService
{
	/// <summary>
	/// Orders extraction tasks as downloads are: by bundle type (initial, outdated, common, level),
	/// then by their place in the download queue.
	/// </summary>
	public class BundleFileExtractionTaskComparer : IComparer<BundleFileExtractionTask>
	{
		private readonly ParallelBundleUpdateService parallelBundleUpdateService;

		public BundleFileExtractionTaskComparer(ParallelBundleUpdateService parallelBundleUpdateService)
		{
			this.parallelBundleUpdateService = parallelBundleUpdateService;
		}

		public int Compare(BundleFileExtractionTask x, BundleFileExtractionTask y)
		{
			int byType = TypeRank(x.BundleFileInfo).CompareTo(TypeRank(y.BundleFileInfo));
			if (byType != 0)
			{
				return byType;
			}
			// Same type rank: the file earlier in the queue extracts first.
			return parallelBundleUpdateService.GetQueuePosition(x.BundleFileInfo).CompareTo(parallelBundleUpdateService.GetQueuePosition(y.BundleFileInfo));
		}

		private static int TypeRank(BundleFileInfo bundleFile)
		{
			foreach (ParallelBundleUpdateService.BundleTypes type in Enum.GetValues(typeof(ParallelBundleUpdateService.BundleTypes)))
			{
				// Types are stored in lowercase, so the enum name is lowered before matching; a
				// file with several types takes the lowest-valued one.
				if (bundleFile.ContainsType(type.ToString().ToLower()))
				{
					return (int)type;
				}
			}
			// A file with none of the enum's types sorts after every typed file.
			return int.MaxValue;
		}
	}
}
