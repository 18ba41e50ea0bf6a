/// <summary>
/// The popup telling the player a contest requirement is not met yet.
/// </summary>
public class RequirementNotMetPanelViewModel : BaseViewModel
{
}
