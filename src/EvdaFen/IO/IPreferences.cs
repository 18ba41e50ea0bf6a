/*
 * Declares a preference store the app reads and writes by key. It has typed getters and setters
 * for ints, floats, strings, bools and array lists, key checks and deletion, Save and Close, and
 * the ApplicationPreferences worked out from the store. Each getter takes a fallback value.
 */
using System.Collections;

namespace EvdaFen.IO
{
	/// <summary>
	/// A store of the player's preferences, by key.
	/// </summary>
	public interface IPreferences
	{
		ApplicationPreferences ApplicationPreferences { get; }

		void Close();

		void Save();

		bool HasKey(string key);

		void DeleteKey(string key);

		void SetInt(string key, int value);

		int GetInt(string key, int defaultValue = 0);

		void SetFloat(string key, float value);

		float GetFloat(string key, float defaultValue = 0);

		void SetString(string key, string value);

		string GetString(string key, string defaultValue = "");

		void SetBool(string key, bool value);

		bool GetBool(string key, bool defaultValue = false);

		void SetArrayList(string key, ArrayList value);

		ArrayList GetArrayList(string key, ArrayList defaultValue = null);
	}
}
