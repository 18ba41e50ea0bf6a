using System.Collections;
using System.Linq;
using System.Text.Json;

namespace EvdaFen.IO
{
	/// <summary>
	/// The part of a preference store that every store shares: bools are kept as ints (1 or 0) and
	/// array lists as strings (a JSON array of the items' texts), over the store's own ints and strings.
	/// </summary>
	public abstract class PreferencesDef
	{
		public ApplicationPreferences ApplicationPreferences { get; set; }

		public abstract void Save();

		public abstract bool HasKey(string key);

		public abstract void SetInt(string key, int value);

		public abstract int GetInt(string key, int defaultValue = 0);

		public abstract void SetString(string key, string value);

		public abstract string GetString(string key, string defaultValue = "");

		public void SetBool(string key, bool value)
		{
			SetInt(key, value ? 1 : 0);
		}

		public bool GetBool(string key, bool defaultValue = false)
		{
			return GetInt(key, defaultValue ? 1 : 0) != 0;
		}

		public void SetArrayList(string key, ArrayList value)
		{
			SetString(key, JsonSerializer.Serialize(value.Cast<object>().Select(item => System.Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture))));
		}

		/// <summary>
		/// The items come back as strings.
		/// </summary>
		public ArrayList GetArrayList(string key, ArrayList defaultValue = null)
		{
			if (!HasKey(key))
			{
				return defaultValue;
			}
			return new ArrayList(JsonSerializer.Deserialize<string[]>(GetString(key)));
		}
	}
}
