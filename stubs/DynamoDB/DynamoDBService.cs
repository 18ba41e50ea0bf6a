// Stand-in for the game's DynamoDB cloud-profile service: the player's own profile, kept here and
// not stored anywhere; the player is in no club.
namespace OurMallGame.Services
{
	public static class DynamoDBService
	{
		private static readonly UserProfile myUserProfile = new UserProfile();

		public static UserProfile MyUserProfile
		{
			get { return myUserProfile; }
		}

		/// <summary>
		/// Puts the outfit of an entry's meta ("time:id,id,...") in the profile's wearing list; the
		/// profile is not sent anywhere.
		/// </summary>
		public static void UpdateUserWearing(string meta)
		{
			string ids = meta ?? string.Empty;
			int colon = ids.IndexOf(':');
			myUserProfile.wearing_list = new System.Collections.Generic.List<string>(
				ids.Substring(colon + 1).Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>Would send the profile's level to the cloud table; there is none.</summary>
		public static void UpdateUserLevel()
		{
			UnityEngine.Debug.Log("DynamoDB: level " + myUserProfile.user_level + " not sent (no cloud profiles)");
		}
	}
}
