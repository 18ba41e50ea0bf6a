// Stand-in for Prime31's Google billing plug-in (GoogleIAB): the Play store's billing with no store
// and no payment. Billing is supported; the inventory lists the products put in the store's list
// (AddProduct) and the purchases owned; a purchase is not paid and fails, unless a test's own call
// (LetPurchaseSucceed) lets that one purchase succeed; consuming takes an owned purchase away.
// Answers come through GoogleIABManager's events on the main thread, as the plug-in's do.
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen.Threading;
using Newtonsoft.Json;

namespace Prime31
{
	public static class GoogleIAB
	{
		/// <summary>The response code of a purchase the player did not pay.</summary>
		private const int ResponseUserCanceled = 1;

		private static readonly Dictionary<string, GoogleSkuInfo> products = new Dictionary<string, GoogleSkuInfo>();
		private static readonly Dictionary<string, string> paidOrders = new Dictionary<string, string>();
		private static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

		public static void init(string publicKey)
		{
			Answer(GoogleIABManager.RaiseBillingSupported);
		}

		public static void queryInventory(string[] skus)
		{
			var asked = skus ?? new string[0];
			var purchases = owned.Where(x => asked.Contains(x.productId)).ToList();
			var infos = asked.Where(products.ContainsKey).Select(x => products[x]).ToList();
			Answer(() => GoogleIABManager.RaiseQueryInventorySucceeded(purchases, infos));
		}

		public static void purchaseProduct(string sku)
		{
			string orderId;
			if (!paidOrders.TryGetValue(sku, out orderId))
			{
				Answer(() => GoogleIABManager.RaisePurchaseFailed("Purchase not paid: " + sku, ResponseUserCanceled));
				return;
			}
			paidOrders.Remove(sku);
			var purchase = new GooglePurchase
			{
				orderId = orderId,
				productId = sku,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				purchaseState = GooglePurchaseState.Purchased,
				purchaseToken = Guid.NewGuid().ToString("N")
			};
			purchase.originalJson = JsonConvert.SerializeObject(new Dictionary<string, object>
			{
				{ "orderId", purchase.orderId },
				{ "productId", purchase.productId },
				{ "purchaseTime", purchase.purchaseTime },
				{ "purchaseState", (int)purchase.purchaseState },
				{ "purchaseToken", purchase.purchaseToken }
			});
			owned.Add(purchase);
			Answer(() =>
			{
				GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase.originalJson, string.Empty);
				GoogleIABManager.RaisePurchaseSucceeded(purchase);
			});
		}

		public static void consumeProducts(string[] skus)
		{
			foreach (string sku in skus)
			{
				var purchase = owned.FirstOrDefault(x => x.productId == sku);
				if (purchase == null)
				{
					Answer(() => GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku));
					continue;
				}
				owned.Remove(purchase);
				Answer(() => GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase));
			}
		}

		/// <summary>Not Prime31 API: puts a product in the store's list with its price.</summary>
		public static void AddProduct(string sku, string price, string priceCurrencyCode)
		{
			products[sku] = new GoogleSkuInfo { productId = sku, price = price, priceCurrencyCode = priceCurrencyCode };
		}

		/// <summary>Not Prime31 API, for tests only: the next purchase of the sku is paid, under the order id.</summary>
		public static void LetPurchaseSucceed(string sku, string orderId)
		{
			paidOrders[sku] = orderId;
		}

		/// <summary>Not Prime31 API: an empty store and no listeners, as at a fresh app start.</summary>
		public static void Reset()
		{
			products.Clear();
			paidOrders.Clear();
			owned.Clear();
			GoogleIABManager.Clear();
		}

		private static void Answer(Action answer)
		{
			UIThreadDispatcher.Instance.EnqueueOnMainThread(answer);
		}
	}
}
