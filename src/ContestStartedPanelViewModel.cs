using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

/// <summary>
/// The popup announcing a new contest. It closes with true when the player goes to the contest,
/// false otherwise.
/// </summary>
public class ContestStartedPanelViewModel : BaseViewModel
{
	public OurMallGame.Models.DB.Contest Contest { get; private set; }

	public void Init()
	{
		Contest = GameController.Instance.ContestService.NewestEnterableContest;
	}

	private ICommand _GoContestCommand;
	public ICommand GoContestCommand
	{
		get
		{
			return _GoContestCommand ?? (_GoContestCommand = new MvxCommand(() =>
			{
				CloseWithResult(true);
				OurMallGame.Services.StateService.Instance.GoToContestState(Contest == null ? 0 : Contest.ContestId);
			}));
		}
	}

	protected override bool DoClose()
	{
		return CloseWithResult(false);
	}
}
