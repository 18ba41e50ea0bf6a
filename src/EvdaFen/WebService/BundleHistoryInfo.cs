using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace EvdaFen.WebService
{
	/// <summary>
	/// The md5 of each bundle file as it was downloaded, kept as a JSON object
	/// ("bundle-history...json" in the secure documents) that is written on every change.
	/// </summary>
	public class BundleHistoryInfo
	{
		private readonly Dictionary<string, string> md5s = new Dictionary<string, string>();
		private string path;

		public void Load(string path)
		{
			lock (md5s)
			{
				this.path = path;
				md5s.Clear();
				var saved = ParallelBundleUpdateService.ReadJsonObject(path);
				if (saved != null)
				{
					foreach (DictionaryEntry entry in saved)
					{
						md5s[entry.Key.ToString()] = entry.Value.ToString();
					}
				}
			}
		}

		public string GetMd5(string name)
		{
			lock (md5s)
			{
				string md5;
				return md5s.TryGetValue(name, out md5) ? md5 : null;
			}
		}

		/// <summary>An empty md5 takes the file out of the history.</summary>
		public void SetOrRemoveMd5(string name, string md5)
		{
			lock (md5s)
			{
				if (string.IsNullOrEmpty(md5))
				{
					md5s.Remove(name);
				}
				else
				{
					md5s[name] = md5;
				}
				if (path != null)
				{
					File.WriteAllText(path, fastJSON.JSON.ToJSON(md5s));
				}
			}
		}
	}
}
