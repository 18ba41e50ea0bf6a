/// <summary>
/// The shop items the IAP panel can be opened on; SITEM_NONE opens it on no particular item.
/// </summary>
public static class ShopItem
{
	public const int SITEM_NONE = 0;
}
