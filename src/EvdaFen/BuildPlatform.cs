using UnityEngine;

namespace EvdaFen
{
	/// <summary>
	/// The store build the game is: Google Play (ggl), the App Store (ios) or a desktop build
	/// (pc). The build's target can be set apart from the platform the game runs on.
	/// </summary>
	public static class BuildPlatform
	{
		public enum Platform
		{
			pc,
			ggl,
			ios
		}

		/// <summary>The build's store target; unset, the platform the game runs on.</summary>
		public static Platform? Target;

		/// <summary>The build's target, or with fromBuildTarget false the platform it runs on.</summary>
		public static Platform GetCurrentPlatform(bool fromBuildTarget = true)
		{
			if (fromBuildTarget && Target.HasValue)
				return Target.Value;
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return Platform.ggl;
				case RuntimePlatform.IPhonePlayer:
					return Platform.ios;
				default:
					return Platform.pc;
			}
		}
	}
}
