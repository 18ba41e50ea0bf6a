/// <summary>
/// How much furniture the player's level allows; a level-up raises it.
/// </summary>
public class FurnitureCapacityViewModel : BaseViewModel
{
	public FurnitureCapacityViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}

	public int UserLevel
	{
		get { return UserDataService.UserData.UserLevel; }
	}

	public void OnLevelUp()
	{
		RaisePropertyChanged(() => UserLevel);
	}
}
