/*
 * Implements the preferences contract on Unity PlayerPrefs, passing each key and value call
 * straight through. The open and close methods are empty, so no call order is required; a value
 * that is set is readable at once, and Save writes pending changes to disk.
 */
using UnityEngine;

namespace EvdaFen.IO
{
    public class PreferencesUnity : PreferencesDef, IPreferences
    {
        public PreferencesUnity() {
        }

        /// <summary>
        /// No-op, like the path overload and Close; PlayerPrefs needs nothing opened before use.
        /// </summary>
        public void OpenOrCreate()
        {
        }

        public void OpenOrCreate(string path)
        {
        }

        public void Close()
        {
        }

        public override void Save()
        {
            PlayerPrefs.Save();
        }

        public override void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }

        public override void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        public override bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// defaultValue comes back when the key is absent; the float and string getters follow the
        /// same rule.
        /// </summary>
        public override int GetInt(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }

        public override string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }
    }
}
