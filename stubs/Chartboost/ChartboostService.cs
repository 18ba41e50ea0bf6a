// Stand-in for the game's Chartboost interstitial-ad service: no interstitial is ever cached, so
// none is shown.
namespace EvdaFen.Services.Chartboost
{
	public class ChartboostService : IChartboostService
	{
		public bool HasCachedInterstitial()
		{
			return false;
		}

		public void ShowInterstitial(string location)
		{
			UnityEngine.Debug.Log("Chartboost: no interstitial cached for " + location);
		}
	}
}
