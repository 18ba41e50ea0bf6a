// Stand-in for the game's AdColony rewarded-video service: no zone ever has a video, so nothing is
// shown and availability never changes.
using System;

namespace EvdaFen.Services.Adcolony
{
	public class AdColonyService : IAdColonyService
	{
		public event Action<bool, string> AdAvailabilityChanged;

		public bool IsV4VCAvailable(string zoneId)
		{
			return false;
		}

		public bool ShowV4VC(bool showPrePopup, string zoneId)
		{
			return false;
		}
	}
}
