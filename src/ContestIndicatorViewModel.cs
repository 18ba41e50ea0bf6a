using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;

/// <summary>
/// The active contest's indicator: its requirements, shown in a details popup, each with a
/// shortcut that hands a ContestRequirementGoParameter to Callback.
/// </summary>
public class ContestIndicatorViewModel : BaseViewModel
{
	/// <summary>Receives the ContestRequirementGoParameter of the shortcut taken.</summary>
	public Action<object> Callback;

	public ContestIndicatorViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
		Requirements = new List<ContestRequirement>();
	}

	private int _ActiveContestId;
	/// <summary>The contest the player takes part in; 0 when there is none.</summary>
	public int ActiveContestId
	{
		get { return _ActiveContestId; }
		set
		{
			_ActiveContestId = value;
			RaisePropertyChanged(() => ActiveContestId);
			Refresh();
		}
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

	public IList<ContestRequirement> Requirements { get; private set; }

	/// <summary>Reads the active contest's requirements again.</summary>
	public void Refresh()
	{
		Requirements = ActiveContestId == 0 ? new List<ContestRequirement>()
			: UserDataService.Connection.Table<ContestRequirement>().ToList().Where(x => x.ContestId == ActiveContestId).ToList();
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
				var condition = UserDataService.Connection.Table<ContestRequirementContent>().ToList()
					.FirstOrDefault(x => x.ContestRequirementId == requirement.ContestRequirementId);
				ShowDetails = false;
				if (Callback != null)
					Callback(new ContestRequirementGoParameter { Requirement = requirement, ShortcutCondition = condition });
			}));
		}
	}
}
