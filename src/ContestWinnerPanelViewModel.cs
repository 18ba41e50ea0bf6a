/// <summary>
/// The popup showing a finished contest's winner.
/// </summary>
public class ContestWinnerPanelViewModel : BaseViewModel
{
}
