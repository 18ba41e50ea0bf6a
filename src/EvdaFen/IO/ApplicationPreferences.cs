namespace EvdaFen.IO
{
	/// <summary>
	/// What the preferences tell about this run of the app: whether it is the first run after
	/// install, and whether its version differs from the last run's. The version is then recorded.
	/// </summary>
	public class ApplicationPreferences
	{
		private const string ApplicationVersionKey = "ApplicationVersion";

		public ApplicationPreferences(IPreferences preferences, ApplicationDetails applicationDetails)
		{
			this.IsNewlyInstalled = !preferences.HasKey(ApplicationVersionKey);
			this.IsAppVersionChanged = preferences.GetString(ApplicationVersionKey) != applicationDetails.ApplicationVersion;
			if (this.IsAppVersionChanged)
			{
				preferences.SetString(ApplicationVersionKey, applicationDetails.ApplicationVersion);
				preferences.Save();
			}
		}

		public bool IsAppVersionChanged { get; private set; }

		public bool IsNewlyInstalled { get; private set; }
	}
}
