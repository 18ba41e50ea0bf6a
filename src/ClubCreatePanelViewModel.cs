/// <summary>
/// The panel that creates a club. FROM is the state that opened it.
/// </summary>
public class ClubCreatePanelViewModel : BaseViewModel
{
	public class Params
	{
		public string FROM { get; set; }
	}

	public Params Parameters { get; private set; }

	public void Init(Params parameters)
	{
		Parameters = parameters;
	}
}
