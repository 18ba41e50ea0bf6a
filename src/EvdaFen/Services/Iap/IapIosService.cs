/*
 * iOS implementation of IapService that calls no store. Init does nothing, so Inited stays false
 * and RegisterProducts always aborts. Purchase and Consume raise PurchaseFailed when Available is
 * false and otherwise return without any effect.
 */
using System;
using EvdaFen;

namespace EvdaFen.Services.Iap
{
    public class IapIosService : IapService
    {
        public IapIosService()
        {
        }

        public override void Init(String apiKey)
        {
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

                UnityEngine.Debug.Log("Purchase aborted: IAP is NOT available.");
                // Unlike the Amazon and mock services, an unavailable store here raises
                // PurchaseFailed, so listeners get a failure instead of only a log entry.
                RaisePurchaseFailed();
                return;
            }
        }

        public override void Consume(String[] orderIds, params String[] skus)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Consume aborted: IAP is NOT available.");
                RaisePurchaseFailed();
                return;
            }
        }
    }
}
