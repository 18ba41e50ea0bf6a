/*
 * Google Play billing implementation of IapService, driven by events from the GoogleIABManager
 * plugin. Init starts the plugin, and Inited becomes true only when the billing-supported event
 * fires; RegisterProducts then sets Available and keeps the skus for ReStorePurchase. A purchase
 * goes from the purchase-succeeded event through Validate, with an optional server check by
 * GoogleIapValidator, then Consume, and the consume-succeeded event finally raises
 * PurchaseSucceeded; failures along the way raise PurchaseFailed. A restore queries inventory,
 * refreshes IapInfoList and consumes every owned purchase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvdaFen;
using Prime31;

namespace EvdaFen.Services.Iap
{
    public class IapAndroidService : IapService
    {
        private string[] allSkus;

        /// <summary>
        /// Handlers are attached to static events and are not removed here, so each constructed
        /// instance receives every plugin event.
        /// </summary>
        public IapAndroidService()
        {
            GoogleIABManager.billingSupportedEvent += OnBillingSupported;
            GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
            GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
            GoogleIABManager.consumePurchaseSucceededEvent += OnConsumeSucceeded;
            GoogleIABManager.consumePurchaseFailedEvent += OnConsumeFailed;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnPurchaseCompleteAwaitingVerification;
            GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
            GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
        }

        /// <summary>
        /// Inited is not set here; it waits for OnBillingSupported, so RegisterProducts called
        /// right after Init aborts until that event arrives.
        /// </summary>
        public override void Init(String iapKey)
        {
            GoogleIAB.init(iapKey);
        }

        public override void RegisterProducts(string[] skus)
        {
        	UnityEngine.Debug.Log("Register products");

            if (!Inited)
            {
                UnityEngine.Debug.LogError("Register aborted: IAP is NOT inited.");
                return;
            }
            // Available is set only here, so Purchase and Consume stay blocked until products are
            // registered after billing has been confirmed.
            Available = true;
            allSkus = skus;
        }

        public override void ReStorePurchase()
        {
            if (Inited)
            {
                // allSkus stays null until RegisterProducts succeeds; the result comes back
                // through OnQueryInventorySucceeded or OnQueryInventoryFailed.
                GoogleIAB.queryInventory(allSkus);
            }
        }

        public override void Purchase(string sku)
        {
        	UnityEngine.Debug.Log("Start purchase");

            if (!Available)
            {
            	UnityEngine.Debug.LogError("Purchase aborted: IAP is NOT available.");
                return;
            }

            GoogleIAB.purchaseProduct(sku);
        }

		public override void Consume(String[] orderIds, params String[] skus)
        {
        	UnityEngine.Debug.Log("Start consume");

            if (!Available)
            {
            	UnityEngine.Debug.LogError("Consume aborted: IAP is NOT available.");
                return;
            }

            // Only the skus go to the plugin; orderIds are ignored here and rebuilt from the
            // consumed purchase in OnConsumeSucceeded.
            if (skus != null && skus.Length > 0)
            {
                GoogleIAB.consumeProducts(skus);
            }
        }

        // Service impl events
		
        void OnBillingSupported()
        {
            UnityEngine.Debug.Log("Billing supported");
            Inited = true;
        }

        void OnBillingNotSupported(string error)
        {
        	UnityEngine.Debug.LogError("Billing NOT Supported: " + error);
            Inited = false;
        }

        void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
        {
        	UnityEngine.Debug.Log("Query inventory succeeded: Purchases: " + string.Join(",", purchases.Select(x => x.productId + "@" + x.purchaseState).ToArray()));
        	// Each purchase's full original JSON serves as its order id, matching what Validate
        	// and OnConsumeSucceeded pass on.
        	var orderIds = purchases.Select(x=>x.originalJson).ToArray();

        	var skus = purchases.Select(x=>x.productId).ToArray();

        	// The list is replaced rather than cleared, so IapInfoList listeners get a change
        	// notification and a new instance.
        	IapInfoList = new List<IapProductInfo>();

        	foreach (var q in products) {
        		IapProductInfo info = new IapProductInfo ();
				info.ProductId = q.productId;
				info.Country = q.priceCurrencyCode;
				info.Price = q.price;
				IapInfoList.Add (info);
			} 
        		
        	// Every owned purchase is consumed, so a restore reports each unconsumed purchase as a
        	// new PurchaseSucceeded once consumption finishes; an empty inventory consumes
        	// nothing.
        	Consume(orderIds,skus);

        }

        void OnQueryInventoryFailed(string error)
        {
          	UnityEngine.Debug.LogError("OnQueryInventoryFailed:" + error);
        }

        void OnPurchaseSucceeded(GooglePurchase purchase)
        {
            UnityEngine.Debug.Log("Purchase Succeeded: " + purchase);
			Validate(purchase);
        }

		void Validate(GooglePurchase purchase)
		{
			var sku = purchase.productId;
			var orderId = new[] { purchase.originalJson };
			UnityEngine.Debug.Log("keycheckEnable"+keycheckEnable);
			UnityEngine.Debug.Log ("keycheck"+keycheck);
			// Server validation runs only when keycheckEnable is on and the order id lacks the
			// keycheck text. An orderId that contains the keycheck text, or any purchase while
			// checking is off, goes straight to Consume.
			if (keycheckEnable && !purchase.orderId.Contains(keycheck))
			{
				GoogleIapValidator validator = new GoogleIapValidator(purchase.productId, purchase.purchaseToken);
				// The callback runs after the request coroutine finishes on the main thread. A
				// valid result consumes the purchase; any other result raises PurchaseFailed and
				// leaves it unconsumed.
				validator.StartValidate(isVaild =>
				{
					UnityEngine.Debug.Log("Need Validate - purchase.purchaseToken:" + purchase.purchaseToken);
					if (isVaild)
					{
						UnityEngine.Debug.Log("Validate Success - purchase.purchaseToken:" + purchase.purchaseToken);
						Consume(orderId, sku);
					}
					else
					{
						UnityEngine.Debug.Log("Validate Failed - purchase.purchaseToken:" + purchase.purchaseToken);
						RaisePurchaseFailed();
					}
				});
			}
			else
			{
				Consume(orderId, sku);
			}
		}

        void OnPurchaseFailed(string error, int response)
        {
            UnityEngine.Debug.LogError("Purchase Failed: " + error);
            RaisePurchaseFailed();
        }

        void OnConsumeSucceeded(GooglePurchase purchase)
        {
        	UnityEngine.Debug.Log("Consume Succeeded: " + purchase);
        	var sku = purchase.productId;
			// The one-element order id array is rebuilt from originalJson, so the success event
			// carries the same identifier that Validate used.
			var orderIds = new[] { purchase.originalJson };

        	RaisePurchaseSucceeded(orderIds, sku);
        }

        void OnConsumeFailed(string error)
        {
        	UnityEngine.Debug.LogError("Consume Failed: " + error);
        	RaisePurchaseFailed();
        }

		void OnPurchaseCompleteAwaitingVerification(string purchaseData, string signature)
		{
			UnityEngine.Debug.Log("Purchase complete awaiting verification: PurchaseData: " + purchaseData + " ; Signature: " + signature);
			// Only the latest receipt and signature are kept, and TransactionId is left at its
			// default empty string.
			IapPurchaseData = new IapPurchaseData
			{
				Receipt = purchaseData,
				Signature = signature
			};
		}
    }
}
