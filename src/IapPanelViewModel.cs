/// <summary>
/// The store panel for a currency, with the amount the player is short of.
/// </summary>
public class IapPanelViewModel : BaseViewModel
{
	public class Parameters
	{
		public CurrencyType CurrencyType { get; set; }
		public int RequiredAmount { get; set; }
	}

	public Parameters Parameter { get; private set; }

	public void Init(Parameters parameters)
	{
		Parameter = parameters;
	}
}
