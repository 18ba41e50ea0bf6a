using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;

/// <summary>
/// The indicator of the contest the player takes part in (the contest requirement service's active
/// contest): its requirements and their progress, shown in a details popup, each with a shortcut
/// that hands a ContestRequirementGoParameter to Callback.
/// </summary>
public class ContestIndicatorViewModel : BaseViewModel
{
	/// <summary>Receives the ContestRequirementGoParameter of the shortcut taken.</summary>
	public Action<object> Callback;

	public ContestIndicatorViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	/// <summary>0 when the player takes part in no contest.</summary>
	public int ActiveContestId
	{
		get { return GameController.Instance.ContestRequirementService.ActiveContestId; }
	}

	public IList<ContestRequirement> Requirements
	{
		get { return GameController.Instance.ContestRequirementService.Requirements; }
	}

	private bool _CanShow = true;
	public bool CanShow
	{
		get { return _CanShow; }
		private set
		{
			_CanShow = value;
			RaisePropertyChanged(() => CanShow);
		}
	}

	public void OnCanShowChanged(bool canShow)
	{
		CanShow = canShow;
		if (!canShow)
			ShowDetails = false;
	}

	private bool _ShowDetails;
	public bool ShowDetails
	{
		get { return _ShowDetails; }
		set
		{
			_ShowDetails = value;
			RaisePropertyChanged(() => ShowDetails);
		}
	}

	/// <summary>Counts the requirements' progress again and shows it.</summary>
	public void Refresh()
	{
		GameController.Instance.ContestRequirementService.CheckRequirements();
		RaisePropertyChanged(() => ActiveContestId);
		RaisePropertyChanged(() => Requirements);
	}

	private MvxCommand _ShowContestDetailsCommand;
	public MvxCommand ShowContestDetailsCommand
	{
		get
		{
			return _ShowContestDetailsCommand ?? (_ShowContestDetailsCommand = new MvxCommand(() =>
			{
				if (ActiveContestId == 0)
					return;
				Refresh();
				ShowDetails = true;
			}));
		}
	}

	private ICommand _GoCommand;
	/// <summary>Takes the shortcut of a requirement: its first condition goes to Callback.</summary>
	public ICommand GoCommand
	{
		get
		{
			return _GoCommand ?? (_GoCommand = new MvxCommand<ContestRequirement>(requirement =>
			{
				ShowDetails = false;
				if (Callback != null)
					Callback(new ContestRequirementGoParameter
					{
						Requirement = requirement,
						ShortcutCondition = requirement.Conditions == null ? null : requirement.Conditions.FirstOrDefault(),
					});
			}));
		}
	}
}
