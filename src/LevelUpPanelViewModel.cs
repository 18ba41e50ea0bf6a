/// <summary>
/// The level-up popup: the level reached and its configuration (rewards and slots).
/// </summary>
public class LevelUpPanelViewModel : BaseViewModel
{
	public OurMallGame.Models.DB.LevelConfig LevelConfig { get; private set; }

	public void Init()
	{
		LevelConfig = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel);
	}
}
