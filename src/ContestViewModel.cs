using OurMallGame.Models.DB;

/// <summary>
/// The contest tab: the contest shown (the newest enterable one when none is asked for) and
/// whether it opened on the snapshot step.
/// </summary>
public class ContestViewModel : BaseViewModel
{
	public ContestViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	public void Init()
	{
		IsOpen = false;
	}

	private bool _IsOpen;
	public bool IsOpen
	{
		get { return _IsOpen; }
		private set
		{
			_IsOpen = value;
			RaisePropertyChanged(() => IsOpen);
		}
	}

	public Contest Contest { get; private set; }

	public bool IsSnapshot { get; private set; }

	public void OnEnter(int contestId, bool isSnapshot)
	{
		Contest = contestId > 0 ? GameController.Instance.ContestService.GetContest(contestId)
			: GameController.Instance.ContestService.NewestEnterableContest;
		IsSnapshot = isSnapshot;
		RaisePropertyChanged(() => Contest);
		RaisePropertyChanged(() => IsSnapshot);
		IsOpen = true;
	}

	public void OnLeave()
	{
		IsOpen = false;
		IsSnapshot = false;
	}
}
