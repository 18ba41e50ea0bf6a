using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvdaFen.WebService
{
	/// <summary>
	/// One file of the server's bundle list: a zip archive ("*.bun") extracted into the streaming
	/// assets, or any other file, copied there as it is.
	/// </summary>
	public class BundleFileInfo
	{
		public BundleFileInfo(string name, long size, string md5, IEnumerable<string> tags, IEnumerable<string> types)
		{
			Name = name;
			Size = size;
			Md5 = md5;
			Tags = tags.ToList();
			Types = types.ToList();
		}

		public string Name { get; private set; }

		public long Size { get; private set; }

		public string Md5 { get; private set; }

		public List<string> Tags { get; private set; }

		/// <summary>
		/// The server's types ("initial", "common", "level"), and "outdated" once the history holds
		/// an older md5 of the file.
		/// </summary>
		public List<string> Types { get; private set; }

		/// <summary>Not an archive: copied as it is instead of extracted.</summary>
		public bool DirectMode
		{
			get { return !Name.EndsWith(".bun", StringComparison.Ordinal); }
		}

		public bool ContainsType(string type)
		{
			lock (Types)
			{
				return Types.Contains(type);
			}
		}

		internal void AddType(string type)
		{
			lock (Types)
			{
				if (!Types.Contains(type))
				{
					Types.Add(type);
				}
			}
		}

		/// <summary>An entry of a bundle list's "files": { "size": 123, "md5": "...", "tags": "a,b", "types": "initial" }.</summary>
		internal static BundleFileInfo FromBundleList(string name, Hashtable entry)
		{
			return new BundleFileInfo(name, Convert.ToInt64(entry["size"]), Convert.ToString(entry["md5"]),
				SplitList(entry["tags"]), SplitList(entry["types"]));
		}

		private static IEnumerable<string> SplitList(object value)
		{
			return Convert.ToString(value).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0);
		}
	}
}
