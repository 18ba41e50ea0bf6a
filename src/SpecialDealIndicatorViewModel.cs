/// <summary>
/// The special-deal badge: how many deals are active.
/// </summary>
public class SpecialDealIndicatorViewModel : BaseViewModel
{
	public SpecialDealIndicatorViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	public void Init()
	{
		Refresh();
	}

	public int ActiveDealCount { get; private set; }

	public void Refresh()
	{
		ActiveDealCount = GameController.Instance.SpecialDealService.ActiveDealCount;
		RaisePropertyChanged(() => ActiveDealCount);
	}
}
