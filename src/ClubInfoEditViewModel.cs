/// <summary>
/// The panel that edits the player's club. PreviousState is the state that opened it.
/// </summary>
public class ClubInfoEditViewModel : BaseViewModel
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
