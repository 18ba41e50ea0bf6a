/// <summary>
/// The player's profile panel. PreviousState is the state that opened it.
/// </summary>
public class ProfilePanelViewModel : BaseViewModel
{
	public class Params
	{
		public string PreviousState { get; set; }
	}

	public Params Parameters { get; private set; }

	public void Init(Params parameters)
	{
		Parameters = parameters;
	}
}
