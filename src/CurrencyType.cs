/// <summary>
/// The currencies the player earns and spends.
/// </summary>
public enum CurrencyType
{
	CURRENCY_COIN,
	CURRENCY_GEM,
	CURRENCY_TICKET,
}
