/// <summary>
/// The boost panel: the tips boost or the sold-out boost, with its remaining time.
/// </summary>
public class BoostUpPanelViewModel : BaseViewModel
{
	public enum BoostMode
	{
		None,
		Tips,
		SoldOut,
	}

	public BoostUpPanelViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	public void Init()
	{
		Mode = BoostMode.None;
	}

	private BoostMode _Mode;
	public BoostMode Mode
	{
		get { return _Mode; }
		private set
		{
			_Mode = value;
			RaisePropertyChanged(() => Mode);
			RaisePropertyChanged(() => RemainTime);
		}
	}

	/// <summary>Seconds left on the boost shown.</summary>
	public int RemainTime
	{
		get
		{
			switch (Mode)
			{
				case BoostMode.Tips:
					return UserDataService.TipsBoosterRemainTime;
				case BoostMode.SoldOut:
					return UserDataService.SoldOutBoosterRemainTime;
				default:
					return 0;
			}
		}
	}

	public void ChnageToTipsBoostMode()
	{
		Mode = BoostMode.Tips;
	}

	public void ChnageToSoldOutBoostMode()
	{
		Mode = BoostMode.SoldOut;
	}
}
