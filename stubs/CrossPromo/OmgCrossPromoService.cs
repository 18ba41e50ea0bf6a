// Stand-in for the game's cross-promotion service (offers to install the studio's other games):
// there is no campaign, so nothing is promoted and every check finishes at once.
using System;

namespace OurMallGame.Services
{
	public class OmgCrossPromoService
	{
		public bool IsInited { get; private set; }

		public void Init()
		{
			IsInited = true;
		}

		/// <summary>Would send the finished campaign's data; with none, the callback runs at once.</summary>
		public void CheckHaveFinishData(Action callback)
		{
			if (callback != null)
				callback();
		}

		/// <summary>Would queue the greeting when a campaign's target quest is taken; there is no campaign.</summary>
		public void CheckTargetQuestComeIn(QuestService questService)
		{
		}

		public void ResetCrossPromo(Action callback)
		{
			if (callback != null)
				callback();
		}
	}
}
