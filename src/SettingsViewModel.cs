/// <summary>
/// The settings panel; closing it brings back what opening it hid.
/// </summary>
public class SettingsViewModel : BaseViewModel
{
	protected override bool DoClose()
	{
		GameController.Instance.IsSettingPanelShowing = false;
		GameController.Instance.CharacterService.ShowCharacters();
		GameController.Instance.MainMenuViewModel.SlotPanel.IsShow = true;
		return base.DoClose();
	}
}
