// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): keeps int, float and string values by key
// and writes them on Save to a file under persistentDataPath, as a desktop player does. The values are
// read from that file when the app's persistentDataPath is first used (another run folder, another
// app install, starts from its own file).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";

		private static Dictionary<string, object> values;
		private static string loadedFrom;

		private static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, FileName);
				if (values == null || file != loadedFrom)
				{
					values = new Dictionary<string, object>();
					loadedFrom = file;
					if (File.Exists(file))
					{
						// Each value is stored as its type ("i", "f" or "s") and its invariant text.
						foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
						{
							string text = pair.Value[1];
							values[pair.Key] = pair.Value[0] == "i" ? int.Parse(text, CultureInfo.InvariantCulture)
								: pair.Value[0] == "f" ? float.Parse(text, CultureInfo.InvariantCulture) : (object)text;
						}
					}
				}
				return values;
			}
		}

		public static void SetInt(string key, int value) { Values[key] = value; }

		public static void SetFloat(string key, float value) { Values[key] = value; }

		public static void SetString(string key, string value) { Values[key] = value; }

		public static int GetInt(string key, int defaultValue = 0)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void DeleteAll() { Values.Clear(); }

		public static void Save()
		{
			var stored = new Dictionary<string, string[]>();
			foreach (var pair in Values)
			{
				string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				stored[pair.Key] = new[] { type, System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture) };
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(stored));
		}
	}
}
