// Stand-in for the Polljoy survey SDK's core: days since the app was installed, from the first
// time it was asked on this device (kept in PlayerPrefs).
using System;
using UnityEngine;

namespace EvdaFen.Services.Polljoy
{
	public static class PolljoyCore
	{
		private const string InstallKey = "polljoy_install_time";

		public static int getTimeSinceInstall()
		{
			string stored = PlayerPrefs.GetString(InstallKey, string.Empty);
			long ticks;
			if (!long.TryParse(stored, out ticks))
			{
				ticks = DateTime.UtcNow.Ticks;
				PlayerPrefs.SetString(InstallKey, ticks.ToString());
			}
			return (int)(DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc)).TotalDays;
		}
	}
}
