// Stand-in for the game's club chat service: never connected.
namespace OurMallGame.Services
{
	public static class ChatService
	{
		public static bool IsConnected
		{
			get { return false; }
		}
	}
}
