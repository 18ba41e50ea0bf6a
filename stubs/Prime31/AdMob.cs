// Stand-in for Prime31's AdMob plug-in: a request for a rewarded ad always fails (no ad is ever
// available), so the received and rewarded events never fire.
using System;

namespace Prime31
{
	public static class AdMob
	{
		public static event Action rewardBasedAdReceivedEvent;
		public static event Action<string> rewardBasedAdFailedEvent;
		public static event Action<string, float> rewardBasedAdRewardedUserEvent;

		public static void requestRewardBasedAd(string adUnitId, string userId)
		{
			Action<string> failed = rewardBasedAdFailedEvent;
			if (failed != null)
				failed("No fill");
		}

		/// <summary>With no ad loaded, nothing is shown.</summary>
		public static void showRewardBasedAd()
		{
			UnityEngine.Debug.Log("AdMob: no rewarded ad loaded");
		}
	}
}
