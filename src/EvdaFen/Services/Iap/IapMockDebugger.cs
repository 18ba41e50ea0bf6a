/*
 * Inspector-driven switch for the mock IAP service in debug builds. Each frame it compares the
 * public Available and PurchaseWillSuccess fields with the values it last applied. On a change it
 * copies them onto IapService.Instance when that is an IapMockService, and onto the static
 * IapMockService.PurchaseWillSuccess.
 */
using EvdaFen.Threading;
using UnityEngine;

namespace EvdaFen.Services.Iap
{
    public class IapMockDebugger:MonoBehaviour
    {
        private bool _availableChanged = true;

        private bool _available = true;
        public bool Available=true;

        private bool _purchaseWillSuccessChanged = true;

        private bool _purchaseWillSuccess = true;

        public bool PurchaseWillSuccess=true;

        private void Awake()
        {
            if (!Debug.isDebugBuild)
            {
                // Outside debug builds the component removes itself, so the mock settings are
                // never pushed.
                Destroy(this);
                return;
            }

            // set value
            _available= !Available;
            // The private copies start as the opposite of the public fields, so the first Update
            // sees a difference and pushes the initial settings.
            _availableChanged = true;
            
            _purchaseWillSuccess = !PurchaseWillSuccess;
            _purchaseWillSuccessChanged = true;
        }

        // Update is called once per frame
        void Update()
        {
            _availableChanged = !(_available==Available);
            _purchaseWillSuccessChanged = !(_purchaseWillSuccess==PurchaseWillSuccess);

            if (_availableChanged || _purchaseWillSuccessChanged)
                UpdateMockService();
        }

        private void UpdateMockService()
        {
            // Instance throws InvalidOperationException if IapService.Instantiate has not run yet.
            // With a non-mock service nothing is applied, the private copies stay stale, and the
            // change is retried every frame.
            var mockIapService = IapService.Instance as IapMockService;
            if (mockIapService != null)
            {
                if (_availableChanged)
                {
                    _available = Available;
                    mockIapService.Available = Available;
                }

                if (_purchaseWillSuccessChanged)
                {
                    _purchaseWillSuccess = PurchaseWillSuccess;
                    IapMockService.PurchaseWillSuccess = PurchaseWillSuccess;
                }
            }
        }
    }
}
