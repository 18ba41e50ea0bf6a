// Stand-in for the game's Vungle video-ad service: no ad is ever available; pause and resume only
// follow the app.
namespace OurMallGame.Services
{
	public class VungleService
	{
		public bool IsPaused { get; private set; }

		public void OnPause()
		{
			IsPaused = true;
		}

		public void OnResume()
		{
			IsPaused = false;
		}
	}
}
