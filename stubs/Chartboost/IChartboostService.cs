// Stand-in for the game's Chartboost interstitial-ad service interface.
namespace EvdaFen.Services.Chartboost
{
	public interface IChartboostService
	{
		bool HasCachedInterstitial();
		void ShowInterstitial(string location);
	}
}
