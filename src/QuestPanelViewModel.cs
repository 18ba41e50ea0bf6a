/// <summary>
/// The quest panel: the quests the player can work on.
/// </summary>
public class QuestPanelViewModel : BaseViewModel
{
	public System.Collections.Generic.IList<int> QuestIds { get; private set; }

	public void Init()
	{
		QuestIds = new System.Collections.Generic.List<int>(GameController.Instance.QuestService.AvailQuestIdList);
	}
}
