using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

/// <summary>
/// The daily special popup. It closes with true when the player goes to dress up in the items,
/// false otherwise.
/// </summary>
public class DailySpecialPanelViewModel : BaseViewModel
{
	public const string DAILY_SPECIAL_DRESSUP_BG = "daily_special_dressup_bg";
	public const string ON_SALE_DRESSUP_BG = "on_sale_dressup_bg";

	/// <summary>True while the popup is shown.</summary>
	public static bool IsShowing { get; private set; }

	public void Init()
	{
		IsShowing = true;
	}

	private ICommand _DressupCommand;
	public ICommand DressupCommand
	{
		get
		{
			return _DressupCommand ?? (_DressupCommand = new MvxCommand(() =>
			{
				IsShowing = false;
				CloseWithResult(true);
				OurMallGame.Services.StateService.Instance.GoToFashionDressUpStaffState(GameController.Instance.CharacterService.GetStaffByCharacterId(1));
			}));
		}
	}

	protected override bool DoClose()
	{
		IsShowing = false;
		return CloseWithResult(false);
	}
}
