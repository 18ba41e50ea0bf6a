/// <summary>
/// The popup with the result of a contest the player entered: the oldest queued result.
/// </summary>
public class ContestResultPanelViewModel : BaseViewModel
{
	public OurMallGame.Services.ContestService.ResultPopupData Data { get; private set; }

	public void Init()
	{
		var queue = GameController.Instance.ContestService.ContestResultPopupDataQueue;
		if (queue.Count > 0)
		{
			Data = queue[0];
			queue.RemoveAt(0);
		}
	}
}
