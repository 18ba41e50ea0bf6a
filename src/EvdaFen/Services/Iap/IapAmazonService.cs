/*
 * Amazon implementation of IapService that talks to no store. Init only marks the service inited,
 * and RegisterProducts and Purchase only check state and log on failure. Consume reports success
 * for the given order ids and skus straight away. Nothing here sets Available, so Purchase and
 * Consume abort unless another caller sets it.
 */
using System;
using EvdaFen;
namespace EvdaFen.Services.Iap
{
    public class IapAmazonService :IapService
    {
        public IapAmazonService() {
        }

        public override void Init(String apiKey)
        {
            Inited = true;
        }

        public override void RegisterProducts(string[] skus)
        {
            if (!Inited)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Register aborted: IAP is NOT inited.");
                return;
            }
        }

        public override void ReStorePurchase()
        {
        }

        public override void Purchase(string sku)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Purchase aborted: IAP is NOT available.");
                return;
            }
        }

        public override void Consume(String[] orderIds, params String[] skus)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Consume aborted: IAP is NOT available.");
                return;
            }
            // Order ids and skus are paired by index inside RaisePurchaseSucceeded.
            RaisePurchaseSucceeded(orderIds, skus);
        }

        private void NotifyFulfillment(string receiptId)
        {
        }
    }
}
