using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvdaFen.WebService
{
	/// <summary>
	/// A named bundle list as the last check for update gave it (version hash, base address and
	/// the bundle files), saved in the secure documents as "bundle-package.[tag].[name].[suffix].json"
	/// so a later launch, and the new bundle update service, can read it.
	/// </summary>
	public class BundleUpdateInfo
	{
		private readonly ParallelBundleUpdateService parallelBundleUpdateService;

		private BundleUpdateInfo(ParallelBundleUpdateService parallelBundleUpdateService, string name)
		{
			this.parallelBundleUpdateService = parallelBundleUpdateService;
			Name = name;
			BundleFiles = new List<BundleFileInfo>();
		}

		public string Name { get; private set; }

		/// <summary>Null until a bundle list was saved or received.</summary>
		public string VersionHash { get; private set; }

		public string BaseUrl { get; private set; }

		public List<BundleFileInfo> BundleFiles { get; private set; }

		public string FilePath
		{
			get { return parallelBundleUpdateService.GetSecureDocumentFilePath("bundle-package", Name); }
		}

		/// <summary>The list of this service under the name, read from its saved file when first asked for.</summary>
		public static BundleUpdateInfo GetOrCreate(ParallelBundleUpdateService parallelBundleUpdateService, string name)
		{
			lock (parallelBundleUpdateService.BundleUpdateInfos)
			{
				BundleUpdateInfo info;
				if (!parallelBundleUpdateService.BundleUpdateInfos.TryGetValue(name, out info))
				{
					info = new BundleUpdateInfo(parallelBundleUpdateService, name);
					var saved = ParallelBundleUpdateService.ReadJsonObject(info.FilePath);
					if (saved != null)
					{
						info.SetBundleList(saved, false);
					}
					parallelBundleUpdateService.BundleUpdateInfos[name] = info;
				}
				return info;
			}
		}

		/// <summary>Takes version_hash, base_url and files of a bundle list; with save, writes the list to FilePath.</summary>
		public void SetBundleList(Hashtable bundleList, bool save)
		{
			BundleFiles = ReadBundleFiles(bundleList);
			BaseUrl = bundleList["base_url"].ToString();
			VersionHash = bundleList["version_hash"].ToString();
			if (save)
			{
				File.WriteAllText(FilePath, fastJSON.JSON.ToJSON(bundleList));
			}
		}

		/// <summary>The files of a bundle list, by name.</summary>
		internal static List<BundleFileInfo> ReadBundleFiles(Hashtable bundleList)
		{
			var files = (Hashtable)bundleList["files"];
			return files.Keys.Cast<object>().Select(x => x.ToString()).OrderBy(x => x, System.StringComparer.Ordinal)
				.Select(x => BundleFileInfo.FromBundleList(x, (Hashtable)files[x])).ToList();
		}
	}
}
