// Stand-in for the game's AdColony rewarded-video service interface (V4VC zones).
using System;

namespace EvdaFen.Services.Adcolony
{
	public interface IAdColonyService
	{
		event Action<bool, string> AdAvailabilityChanged;
		bool IsV4VCAvailable(string zoneId);
		bool ShowV4VC(bool showPrePopup, string zoneId);
	}
}
