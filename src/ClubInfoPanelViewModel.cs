/// <summary>
/// The panel showing a club. PreviousState is the state that opened it.
/// </summary>
public class ClubInfoPanelViewModel : BaseViewModel
{
	public class Params
	{
		public string clubId { get; set; }
		public string PreviousState { get; set; }
	}

	public Params Parameters { get; private set; }

	public void Init(Params parameters)
	{
		Parameters = parameters;
	}
}
