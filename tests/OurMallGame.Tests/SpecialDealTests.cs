/*
 * Buys the Starter Pack through the in-app purchase path and checks what is delivered. OpenDeal
 * enters a new save, counts failed purchases, collects the first quest's reward from the popup
 * state, and waits for the deal popup and the purchase service. Coins are read after the reward,
 * so later checks measure only what the deal adds. GoogleIAB.LetPurchaseSucceed decides whether
 * the next purchase is paid and with which order id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvdaFen.Services.Iap;
using OurMallGame.Services;
using Prime31;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>
	/// The special-deal popup as a new save first sees it: the first quest's reward, collected from the
	/// main menu, starts the Starter Pack (5000 coins, 100 VIP points, item 106, two of furniture 4).
	/// </summary>
	public class SpecialDealTests : GameScene
	{
		private int failed;
		private int coins;

		public SpecialDealTests()
		{
			// Resetting clears any succeeding purchase left by an earlier test, so a purchase that
			// was not set up fails.
			GoogleIAB.Reset();
		}

		private SpecialDealViewModel OpenDeal()
		{
			Enter();
			IapService.Instance.PurchaseFailed += (s, e) => failed++;
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestReward);
			StateService.Instance.GoToPopupState();
			Shown<QuestRewardViewModel>().CloseCommand.Execute(null);
			Until(() => IapService.Instance.Available);
			coins = User.UserCoin;
			var popup = Shown<SpecialDealViewModel>();
			Assert.Equal("deal.starter_pack", popup.ActiveDeals.Single().SpecialDealInfo.Sku);
			return popup;
		}

		private void AssertNothingDelivered(SpecialDealViewModel popup)
		{
			// Five frames give a late delivery time to show up before the test asserts nothing
			// bought, no item, unchanged coins and no VIP points.
			Frames(5);
			Assert.Equal(0, popup.ActiveDeals.Single().UserSpecialDeal.BoughtQty);
			Assert.False(Game.UserDataService.HasUserUnlockItem("item", 106));
			Assert.Equal(new[] { coins, 0 }, new[] { User.UserCoin, User.UserVIP_Pt });
		}

		[Fact]
		public void ThePopupListsTheActiveDealsAndAnUnpaidPurchaseChangesNothing()
		{
			var popup = OpenDeal();
			popup.BuyCommand.Execute(popup.ActiveDeals.Single());
			// With no paid order set up, the purchase fails exactly once.
			Until(() => failed == 1);
			AssertNothingDelivered(popup);
			popup.CloseCommand.Execute(null);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
		}

		[Fact]
		public void APaidOrderHoldingTheKeyIsDeliveredAndTheDealLeavesTheActiveOnes()
		{
			var popup = OpenDeal();
			GoogleIAB.LetPurchaseSucceed("deal.starter_pack", "GPA.3312-0000-1111-22222");
			popup.BuyCommand.Execute(popup.ActiveDeals.Single());
			Until(() => popup.ActiveDeals.Count == 0);
			Assert.True(Game.UserDataService.HasUserUnlockItem("item", 106));
			Assert.Equal(2, Game.UserDataService.GetUserFurnitureInventory(4).Quantity);
			// Delivery adds 5000 coins and 100 VIP points and raises no failure.
			Assert.Equal(new[] { coins + 5000, 100, 0 }, new[] { User.UserCoin, User.UserVIP_Pt, failed });
		}

		[Fact]
		public void APaidOrderWithoutTheKeyIsRefusedByTheValidatorAndNothingIsDelivered()
		{
			var log = new List<string>();
			Application.LogCallback onLog = (text, stack, type) => { lock (log) log.Add(text); };
			Application.logMessageReceived += onLog;
			var popup = OpenDeal();
			GoogleIAB.LetPurchaseSucceed("deal.starter_pack", "12999763169054705758.1371079406387615");
			popup.BuyCommand.Execute(popup.ActiveDeals.Single());
			Until(() => failed == 1);
			Application.logMessageReceived -= onLog;
			lock (log)
				Assert.Contains("is_valid: False", log);
			AssertNothingDelivered(popup);
		}

		[Fact]
		public void ADealWhoseStopTimePassesWhileTheGameRunsLeavesTheActiveDeals()
		{
			using (var catalogue = new SQLite.SQLiteConnection(Path.Combine(Application.streamingAssetsPath, "app.db")))
				catalogue.Execute("UPDATE special_deal SET total_countdown_seconds = 2 WHERE special_deal_id = 1");
			var popup = OpenDeal();
			Until(() => popup.ActiveDeals.Count == 0);
			Assert.Equal(0, Game.SpecialDealService.ActiveDealCount);
		}
	}
}
