// Stand-in for Prime31's Google billing plug-in (GoogleIABManager): the events that bring the
// store's answers to the game, raised on the main thread.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		/// <summary>
		/// Nothing in this stub raises billingNotSupportedEvent or queryInventoryFailedEvent,
		/// because no Raise method exists for either. Handlers added to these two events never run
		/// here, whereas the plug-in fires them when billing is unavailable or an inventory query
		/// fails.
		/// </summary>
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void RaiseBillingSupported()
		{
			if (billingSupportedEvent != null)
				billingSupportedEvent();
		}

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null)
				queryInventorySucceededEvent(purchases, skus);
		}

		internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
		{
			if (purchaseCompleteAwaitingVerificationEvent != null)
				purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
		}

		internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null)
				purchaseSucceededEvent(purchase);
		}

		internal static void RaisePurchaseFailed(string error, int response)
		{
			if (purchaseFailedEvent != null)
				purchaseFailedEvent(error, response);
		}

		internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			if (consumePurchaseSucceededEvent != null)
				consumePurchaseSucceededEvent(purchase);
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			if (consumePurchaseFailedEvent != null)
				consumePurchaseFailedEvent(error);
		}

		/// <summary>Not Prime31 API: drops every listener (a fresh app start).</summary>
		internal static void Clear()
		{
			billingSupportedEvent = null;
			billingNotSupportedEvent = null;
			queryInventorySucceededEvent = null;
			queryInventoryFailedEvent = null;
			purchaseCompleteAwaitingVerificationEvent = null;
			purchaseSucceededEvent = null;
			purchaseFailedEvent = null;
			consumePurchaseSucceededEvent = null;
			consumePurchaseFailedEvent = null;
		}
	}
}
