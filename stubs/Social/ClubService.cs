// Stand-in for the game's club service (clubs of players on the social servers): never connected;
// the player's club info is empty.
namespace OurMallGame.Services
{
	public static class ClubService
	{
		public class ClubInfo
		{
			public string ClubDisplayName = string.Empty;
		}

		private static readonly ClubInfo myClubInfo = new ClubInfo();

		public static ClubStatus ClubStatus
		{
			get { return ClubStatus.DISCONNECTED; }
		}

		public static ClubInfo MyClubInfo
		{
			get { return myClubInfo; }
		}

		/// <summary>The club whose info panel is to open.</summary>
		public static string SelectedClubId = string.Empty;
	}
}
