using System.Collections.Generic;

/// <summary>
/// The slot bar: the current boutique's order slots, and whether the bar is shown, may be hidden
/// and is in its short form.
/// </summary>
public class SlotPanelViewModel : BaseViewModel
{
	public SlotPanelViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
		Slots = new List<OurMallGame.Models.DB.UserSlot>();
	}

	public void Init()
	{
		IsShow = true;
		CanHide = true;
		ReloadSlotList(true);
	}

	public IList<OurMallGame.Models.DB.UserSlot> Slots { get; private set; }

	/// <summary>Reads the current boutique's slots again (new ones come with level-ups); the bar is shown when asked.</summary>
	public void ReloadSlotList(bool show)
	{
		Slots = UserDataService.GetSlotListByBoutiqueId(GameController.Instance.CurrentBoutiqueId);
		RaisePropertyChanged(() => Slots);
		if (show)
			IsShow = true;
	}

	/// <summary>Brings every slot's state up to the game clock (orders that became ready).</summary>
	public void UpdateSlotsTime()
	{
		foreach (var slot in Slots)
			UserDataService.UpdateSlotState(slot);
		RaisePropertyChanged(() => Slots);
	}

	private bool _IsShow;
	public bool IsShow
	{
		get { return _IsShow; }
		set
		{
			_IsShow = value;
			RaisePropertyChanged(() => IsShow);
		}
	}

	private bool _CanHide;
	public bool CanHide
	{
		get { return _CanHide; }
		set
		{
			_CanHide = value;
			RaisePropertyChanged(() => CanHide);
		}
	}

	private bool _ShortenList;
	public bool ShortenList
	{
		get { return _ShortenList; }
		set
		{
			_ShortenList = value;
			RaisePropertyChanged(() => ShortenList);
		}
	}
}
