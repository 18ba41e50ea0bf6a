// Stand-in for the game's Tenjin attribution wrapper: events go to the log once sending is on; no
// install is attributed to a campaign, so every user is organic.
namespace OurMallGame.Services
{
	public static class TenjinService
	{
		public static bool EnableSendEvent;

		public static string ApiKey { get; private set; }
		public static bool Connected { get; private set; }

		public static void InitializeTenjin(string apiKey)
		{
			ApiKey = apiKey;
		}

		public static void Connect()
		{
			Connected = ApiKey != null;
		}

		public static bool IsOrganicUser()
		{
			return true;
		}

		public static void SendEvent(string eventName, object value = null)
		{
			if (EnableSendEvent)
				UnityEngine.Debug.Log("Tenjin: " + eventName + (value != null ? " " + value : string.Empty));
		}
	}
}
