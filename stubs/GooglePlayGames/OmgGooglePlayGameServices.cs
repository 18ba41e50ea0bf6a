// Stand-in for the game's Google Play Games wrapper: there is no signed-in player, so sign-in does
// not happen and achievements are only logged.
namespace OurMallGame.Services
{
	public class OmgGooglePlayGameServices
	{
		public void AutoSignInGooglePlay()
		{
			UnityEngine.Debug.Log("Google Play Games: no account to sign in");
		}

		public void UnlockLevelUpAchievement(int level)
		{
			UnityEngine.Debug.Log("Google Play Games: level " + level + " achievement not sent (not signed in)");
		}
	}
}
