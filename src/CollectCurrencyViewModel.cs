/// <summary>
/// The popup that shows a currency amount the player collected.
/// </summary>
public class CollectCurrencyViewModel : BaseViewModel
{
	public class Params
	{
		public string CurrencyType { get; set; }
		public int Amount { get; set; }
	}

	public Params Parameters { get; private set; }

	public void Init(Params parameters)
	{
		Parameters = parameters;
	}
}
