using System;

namespace EvdaFen.IO
{
	/// <summary>
	/// The app's one preference store.
	/// </summary>
	public static class Preferences
	{
		private const string FileName = "Preferences";

		private static IPreferences _instance;

		/// <summary>
		/// Throws until Instantiate has been called.
		/// </summary>
		public static IPreferences Instance
		{
			get
			{
				if (_instance == null)
				{
					throw new InvalidOperationException("Preferences is not instantiated");
				}
				return _instance;
			}
		}

		/// <summary>
		/// Opens the store (its file in the secure documents, for stores that keep one) and reads
		/// the application preferences from it. Replaces any earlier instance.
		/// </summary>
		public static IPreferences Instantiate(StoragePath storagePath, ApplicationDetails applicationDetails)
		{
			var preferences = new PreferencesUnity();
			preferences.OpenOrCreate(storagePath.GetSecureDocumentPath(FileName));
			preferences.ApplicationPreferences = new ApplicationPreferences(preferences, applicationDetails);
			_instance = preferences;
			return _instance;
		}
	}
}
