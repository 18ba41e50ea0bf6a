/// <summary>
/// The popup that hands out the rewards of the quests just finished.
/// </summary>
public class QuestRewardViewModel : BaseViewModel
{
}
