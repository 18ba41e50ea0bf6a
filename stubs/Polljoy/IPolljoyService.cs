// Stand-in for the game's Polljoy survey service interface.
using System;

namespace EvdaFen.Services.Polljoy
{
	public interface IPolljoyService
	{
		event Action<PJPoll> PollDidResponded;
		void GetPoll(string appVersion, int level, int session, int timeSinceInstall, PJUserType userType, string tags, PolljoyDelegate pollDelegate);
	}
}
