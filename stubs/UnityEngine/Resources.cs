// Stand-in for the Unity engine (UnityEngine.Resources): assets built into the player's Resources
// folders. This build ships none, so every load finds nothing, as Unity answers for a missing path.
namespace UnityEngine
{
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			return null;
		}
	}
}
