/// <summary>
/// A piece of furniture in the boutique as the furniture list shows it, with the bubble over it.
/// </summary>
public class FurnitureViewModel : BaseViewModel
{
	public enum PopoverState
	{
		None,
		CleanUp,
	}

	public FurnitureViewModel(FurnitureListViewModel parent, OurMallGame.Services.OmgFurniture furniture)
	{
		Parent = parent;
		UserDataService = parent.UserDataService;
		FurnitureNew = furniture;
	}

	public OurMallGame.Services.OmgFurniture FurnitureNew { get; private set; }

	private PopoverState _State;
	public PopoverState State
	{
		get { return _State; }
		set
		{
			_State = value;
			RaisePropertyChanged(() => State);
		}
	}
}
