/// <summary>
/// The popup that offers an advertised reward.
/// </summary>
public class SmartAdsPanelViewModel : BaseViewModel
{
}
