/// <summary>
/// Where in the game a currency was earned or spent, for the transaction logs.
/// </summary>
public enum TransactionPlace
{
	NONE,
	IAP,
	CHEAT,
	POLL,
	LEVEL_UP,
	ASSIST,
	CLEAN_UP,
	CONTEST_VOTE,
	SPEND_GEM,
	SPECIAL_DEAL,
	DRESSUP,
	DAILY_DISCOUNT,
	DAILY_NEW_ITEM,
	CHALLENGE,
}
