using System.Collections;

/// <summary>
/// The social features' settings as the remote configuration ("social_feature_config") gives
/// them; each update replaces the values it names and keeps the others.
/// </summary>
public static class VersionController
{
	private static readonly Hashtable Settings = new Hashtable();

	public static void UpdateFromConfigJson(Hashtable config)
	{
		lock (Settings)
		{
			foreach (DictionaryEntry entry in config)
			{
				Settings[entry.Key] = entry.Value;
			}
		}
	}
}
