// Stand-in for Prime31's Facebook plug-in (FacebookCombo): no session is ever open; app events go
// to the log.
namespace Prime31
{
	public static class FacebookCombo
	{
		public static bool isSessionValid()
		{
			return false;
		}

		public static void logEvent(string eventName)
		{
			UnityEngine.Debug.Log("Facebook event: " + eventName);
		}
	}
}
