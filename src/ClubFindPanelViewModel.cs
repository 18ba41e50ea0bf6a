/// <summary>
/// The panel for finding a club to join. PreviousState is the state that opened it.
/// </summary>
public class ClubFindPanelViewModel : BaseViewModel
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
