// Stand-in for Prime31's Google billing plug-in (GooglePurchase, GoogleSkuInfo): a purchase the store
// made and a product as the store lists it.
namespace Prime31
{
	public enum GooglePurchaseState
	{
		Purchased
	}

	public class GooglePurchase
	{
		public string orderId;
		public string productId;
		public long purchaseTime;
		public GooglePurchaseState purchaseState;
		public string purchaseToken;
		/// <summary>The purchase as the store signs it: JSON of the fields above.</summary>
		public string originalJson;

		public override string ToString()
		{
			return string.Format("<GooglePurchase> orderId: {0}, productId: {1}, purchaseState: {2}", orderId, productId, purchaseState);
		}
	}

	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
		public string priceCurrencyCode;
	}
}
