/// <summary>
/// A contest tip that closes by itself after Duration seconds.
/// </summary>
public class ContestTipViewModel : BaseViewModel
{
	public class Parameters
	{
		public string Title { get; set; }
		public string TipImagePath { get; set; }
		public int Duration { get; set; }
	}

	public Parameters Parameter { get; private set; }

	public void Init(Parameters parameters)
	{
		Parameter = parameters;
	}

	public override void Start()
	{
		GameController.Instance.Delay(Parameter.Duration, () => DoClose());
	}
}
