// Stand-in for the game's Facebook sign-in service: nobody is signed in, so it is not initialised
// and has no Facebook id.
namespace OurMallGame.Services
{
	public static class FacebookService
	{
		public static bool Inited
		{
			get { return false; }
		}

		public static string FacebookId
		{
			get { return null; }
		}
	}
}
