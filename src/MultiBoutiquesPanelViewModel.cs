using System.Linq;
using OurMallGame.Models.DB;

/// <summary>
/// The boutique switcher: whether another boutique has orders ready, and whether a boutique is
/// loading.
/// </summary>
public class MultiBoutiquesPanelViewModel : BaseViewModel
{
	public MultiBoutiquesPanelViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	public void Init()
	{
		IsLoading = false;
		CheckForReadyOrders();
	}

	private bool _IsLoading;
	public bool IsLoading
	{
		get { return _IsLoading; }
		set
		{
			_IsLoading = value;
			RaisePropertyChanged(() => IsLoading);
		}
	}

	private bool _HasReadyOrders;
	/// <summary>True when an order in another boutique is ready.</summary>
	public bool HasReadyOrders
	{
		get { return _HasReadyOrders; }
		private set
		{
			_HasReadyOrders = value;
			RaisePropertyChanged(() => HasReadyOrders);
		}
	}

	public void CheckForReadyOrders()
	{
		var current = GameController.Instance.CurrentBoutiqueId;
		HasReadyOrders = UserDataService.UserSlotList.Any(x => x.Slot != null && x.Slot.BoutiqueId != current && x.SlotState == SlotState.IsReady);
	}
}
