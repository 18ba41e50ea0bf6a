/*
 * Checks the Android billing service and its mock. The constructor resets GoogleIAB and adds two
 * priced products. StartBilling instantiates the service, feeds its events into the succeeded list
 * and the failed count, initialises it and registers three ids, one of them not in the store.
 * Dispose clears Debug.isDebugBuild, which the mock test turns on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EvdaFen.Services;
using EvdaFen.Services.Iap;
using Prime31;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class IapTests : TestScene
	{
		private readonly List<string> succeeded = new List<string>();
		private int failed;

		public IapTests()
		{
			GoogleIAB.Reset();
			GoogleIAB.AddProduct("gems_100", "$0.99", "USD");
			GoogleIAB.AddProduct("coins_500", "$1.99", "USD");
		}

		public override void Dispose()
		{
			UnityEngine.Debug.isDebugBuild = false;
			base.Dispose();
		}

		private IIapService StartBilling(List<string> changes = null)
		{
			var service = IapService.Instantiate();
			// IapService.Instantiate must choose the Android implementation here.
			Assert.IsType<IapAndroidService>(service);
			service.PropertyChanged += (s, e) => changes?.Add(e.PropertyName);
			service.PurchaseSucceeded += (s, e) => succeeded.Add(e.Sku + " " + e.OrderId);
			service.PurchaseFailed += (s, e) => failed++;
			service.Init("public-key");
			Until(() => service.Inited);
			service.RegisterProducts(new[] { "gems_100", "coins_500", "not_in_store" });
			return service;
		}

		[Fact]
		public void BillingStartsAndRestoreListsTheProductsWithPricesCreditingNothing()
		{
			var changes = new List<string>();
			var service = StartBilling(changes);
			Assert.True(service.Available);
			// Init raises Inited, then Available, in that order.
			Assert.Equal(new[] { "Inited", "Available" }, changes);

			service.ReStorePurchase();
			// Restoring fills IapInfoList with only the two store products, and the five extra
			// frames show that no purchase event fires.
			Until(() => service.IapInfoList.Count > 0);
			Frames(5);
			Assert.Equal(new[] { "gems_100 $0.99 USD", "coins_500 $1.99 USD" },
				service.IapInfoList.ConvertAll(x => x.ProductId + " " + x.Price + " " + x.Country));
			Assert.Empty(succeeded);
			Assert.Equal(0, failed);
		}

		[Fact]
		public void APurchaseIsNotPaid()
		{
			var service = StartBilling();
			// A purchase through this service ends in PurchaseFailed and never in
			// PurchaseSucceeded.
			service.Purchase("gems_100");
			Until(() => failed == 1);
			Frames(5);
			Assert.Empty(succeeded);
		}

		[Fact]
		public void TheMockServicePurchaseFollowsPurchaseWillSuccessAlsoThroughTheDebugger()
		{
			var releaseDebugger = new GameObject("IapMock").AddComponent<IapMockDebugger>();
			Frames(1);
			// Without a debug build the debugger destroys itself, so after one frame it compares
			// equal to null under Unity's equality.
			Assert.True(releaseDebugger == null);

			var mock = new IapMockService();
			mock.PurchaseSucceeded += (s, e) => succeeded.Add(e.Sku + " " + e.OrderId);
			mock.PurchaseFailed += (s, e) => failed++;
			mock.Init("public-key");
			mock.RegisterProducts(new[] { "gems_100" });
			// The flag is static: the first purchase succeeds with a fake_id_ order id, and the
			// debugger clears the flag before the second purchase, which fails.
			IapMockService.PurchaseWillSuccess = true;
			mock.Purchase("gems_100");

			// The mock is set as IapService.Instance through reflection, so the debugger acts on
			// it.
			typeof(IapService).GetProperty("Instance").SetValue(null, mock);
			UnityEngine.Debug.isDebugBuild = true;
			var debugger = new GameObject("IapMock").AddComponent<IapMockDebugger>();
			Frames(1);
			debugger.PurchaseWillSuccess = false;
			Frames(1);
			Assert.False(IapMockService.PurchaseWillSuccess);
			mock.Purchase("coins_500");
			Until(() => succeeded.Count == 1 && failed == 1, 20000);
			Assert.StartsWith("gems_100 fake_id_", succeeded[0]);

			debugger.Available = false;
			Frames(1);
			Assert.False(mock.Available);
			// The static flag is restored for later tests.
			IapMockService.PurchaseWillSuccess = true;
		}
	}
}
