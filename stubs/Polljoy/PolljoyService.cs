// Stand-in for the game's Polljoy survey service: no poll is ever available, so a request answers
// its delegate that none is and no poll response (with its reward) ever comes.
using System;

namespace EvdaFen.Services.Polljoy
{
	public class PolljoyService : IPolljoyService, PolljoyDelegate
	{
		public event Action<PJPoll> PollDidResponded;

		public void GetPoll(string appVersion, int level, int session, int timeSinceInstall, PJUserType userType, string tags, PolljoyDelegate pollDelegate)
		{
			if (pollDelegate != null)
				pollDelegate.PollNotAvailable("no poll for level " + level);
		}

		public void PollNotAvailable(string reason)
		{
			UnityEngine.Debug.Log("Polljoy: " + reason);
		}
	}
}
