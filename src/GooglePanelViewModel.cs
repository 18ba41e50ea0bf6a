/// <summary>
/// The Google Play sign-in panel.
/// </summary>
public class GooglePanelViewModel : BaseViewModel
{
}
