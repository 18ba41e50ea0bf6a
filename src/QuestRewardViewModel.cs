using System.Linq;

/// <summary>
/// The popup that hands out the rewards of the quests just finished.
/// </summary>
public class QuestRewardViewModel : BaseViewModel
{
    public override void Start()
    {
        base.Start();
        var questService = GameController.Instance.QuestService;
        foreach (var quest in questService.FinishedQuests.ToList())
            questService.RewardQuest(quest);
    }
}
