/*
 * Simulated IapService for testing purchase flows without a store. Init and RegisterProducts make
 * it ready at once. Purchase either invents a fake order id and consumes it or, when the static
 * PurchaseWillSuccess is false, schedules a failure. Both outcomes arrive after a five-second
 * System.Timers timer whose Elapsed handler runs off the main thread, so it queues the raise on
 * the main-thread dispatcher.
 */
using System;
using System.Timers;
using EvdaFen.Threading;

namespace EvdaFen.Services.Iap
{
    public class IapMockService : IapService
    {
    	public static bool PurchaseWillSuccess = true; 
        public IapMockService()
        {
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
            Available = true;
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

            if (PurchaseWillSuccess)
            {
                var random = new System.Random ();
                // Next(10000) returns 0 to 9999, so ids range from fake_id_0 to fake_id_9999.
                var randomOrderId = random.Next (10000);

                var orderIds = new[] { "fake_id_" + randomOrderId }; // mock orderIds
                // The sku travels as the single params element, pairing it with the one fake order
                // id.
                Consume(orderIds, sku);
            }
            else
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Purchase failed: Simulated Failure");

          			System.Timers.Timer _delayTimer = new System.Timers.Timer();
							_delayTimer.Interval = 5000;
							_delayTimer.Elapsed += (sender, e) => {
								UIThreadDispatcher.Instance.EnqueueOnMainThread(() => RaisePurchaseFailed ());
								// Stopping inside the handler makes the timer fire once instead of
								// every 5000 ms.
								_delayTimer.Stop ();
							};
							_delayTimer.Start ();
            }
        }

        public override void Consume(String[] orderIds, params String[] skus)
        {
            if (!Available)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, "Consume aborted: IAP is NOT available.");
                return;
            }


			System.Timers.Timer _delayTimer = new System.Timers.Timer();
			_delayTimer.Interval = 5000;
			_delayTimer.Elapsed += (sender, e) => {
				UIThreadDispatcher.Instance.EnqueueOnMainThread(() => RaisePurchaseSucceeded(orderIds, skus));
				// The timer is stopped after its first tick, so each Consume call reports success
				// exactly once.
				_delayTimer.Stop ();
			};
			_delayTimer.Start ();
        }
    }
}
