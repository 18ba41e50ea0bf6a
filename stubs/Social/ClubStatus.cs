// Stand-in for the game's club service: the states of the club connection.
namespace OurMallGame.Services
{
	public enum ClubStatus
	{
		DISCONNECTED
	}
}
