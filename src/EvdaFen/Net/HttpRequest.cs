using UnityEngine;

namespace EvdaFen.Net
{
	/// <summary>
	/// What the game asks about the network before it downloads, and which of the studio's server
	/// locations the download addresses are built for.
	/// </summary>
	public static class HttpRequest
	{
		public enum LoadLocation
		{
			EvdaFenPublic,
			EvdaFenACP
		}

		/// <summary>Released builds load from the public servers; ACP is the studio's content server.</summary>
		public static LoadLocation CurrentLoadLocation { get; } = LoadLocation.EvdaFenPublic;

		public static bool UnityIsInternetReachable
		{
			get { return Application.internetReachability != NetworkReachability.NotReachable; }
		}

		public static bool IsInternetConnectionAvailable
		{
			get { return UnityIsInternetReachable; }
		}
	}
}
