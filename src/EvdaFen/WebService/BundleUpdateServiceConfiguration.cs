using System.Collections;
using System.Collections.Generic;

namespace EvdaFen.WebService
{
	/// <summary>
	/// The remote configuration the last check for update returned ("configuration" of its answer):
	/// each key names a Hashtable of settings, e.g. "general_setting".
	/// </summary>
	public class BundleUpdateServiceConfiguration : Dictionary<string, object>
	{
		public static readonly BundleUpdateServiceConfiguration Instance = new BundleUpdateServiceConfiguration();

		/// <summary>Replaces what the previous check returned.</summary>
		public void SetConfiguration(Hashtable configuration)
		{
			lock (this)
			{
				Clear();
				if (configuration != null)
				{
					foreach (DictionaryEntry entry in configuration)
					{
						this[entry.Key.ToString()] = entry.Value;
					}
				}
			}
		}
	}
}
