/*
 * Runs the started game's services against a new save and checks their state after calls a player
 * would cause. Enter, Relaunch, Shown and the Game, Menu and User accessors are inherited from
 * GameScene. ChangeSave ends the app and edits user.db directly so that the next Relaunch reads
 * the altered save, which is how offline time and stock are set up. A few tests call static
 * helpers such as ContestService.GetScore and GameTime.Calculate with chosen numbers instead of
 * going through a session.
 */
using System;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>The game's services as the started game uses them, in the boutique of a new save.</summary>
	public class ServiceTests : GameScene
	{
		/// <summary>The app ends and the test changes its save as the next launch will find it.</summary>
		private void ChangeSave(Action<SQLite.SQLiteConnection> change)
		{
			// Quit ends the player loop. The forced collection, followed by waiting for
			// finalizers, lets objects of the ended app that still refer to the save be finalized
			// before the test opens the same file.
			PlayerLoop.Quit();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			using (var save = new SQLite.SQLiteConnection(Path.Combine(RunFolder, "LocalData", "SecureDocuments", "user.db")))
				change(save);
		}

		[Fact]
		public void TheQueueTellsItsLevelUpAndQuestStartsAndTheOrderStateOpensOnTheProductAskedFor()
		{
			Enter();
			var queue = Game.QueuePopupService;
			// The queue is first in, first out: the level-up comes out before the quest start, and
			// a drained queue yields Empty instead of throwing.
			queue.EnqueuePopupState(QueuePopupService.QueuePopupState.Levelup);
			queue.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestAutoStartBTest);
			Assert.True(queue.HaveLevelUpPopupInQueue() && queue.HavQuestAutoStartPopupInQueue());
			Assert.Equal(QueuePopupService.QueuePopupState.Levelup, queue.DequeuePopupState());
			Assert.False(queue.HaveLevelUpPopupInQueue());
			Assert.Equal(QueuePopupService.QueuePopupState.QuestAutoStartBTest, queue.DequeuePopupState());
			Assert.Equal(QueuePopupService.QueuePopupState.Empty, queue.DequeuePopupState());

			// Product 4 opens the order state with that product selected and the Brand tab chosen.
			StateService.Instance.GoToOrderState(4, 0, 2);
			Assert.Equal(MainState.Order, Menu.CurrentState);
			Assert.Equal(4, Menu.OrderViewModel.SelectedProduct.ProductId);
			Assert.Equal(OrderViewModel.OrderTab.Brand, Menu.OrderViewModel.SelectedTab);
			int calls = 0;
			// The callback runs on every call, even when the menu is already in the normal state.
			StateService.Instance.GoToNormalState(() => calls++);
			StateService.Instance.GoToNormalState(() => calls++);
			Assert.True(calls == 2 && Menu.CurrentState == MainState.Normal);
		}

		[Fact]
		public void LevelsGiveTheQuestsTheyUnlockAndReachingATaskLevelFinishesTheQuestForItsReward()
		{
			Enter();
			var quests = Game.QuestService;
			// 100 xp unlocks quest 6225 and queues its auto-start popup. Its single task already
			// shows progress 2, and its end time is more than 47 hours away.
			Game.UserDataService.EarnXp(100);
			Assert.Contains(6225, quests.AvailQuestIdList);
			Assert.True(Game.QueuePopupService.HavQuestAutoStartPopupInQueue());
			Assert.Equal(2, quests.GetQuest(6225).UserTasks.Single().Progress);
			Assert.True(quests.GetQuest(6225).UserQuest.EndTime > DateTime.UtcNow.AddHours(47));

			// 1650 more xp, 1750 in all, takes the player to level 5. The task's level is then
			// reached, so the quest is finished, listed among the finished quests and dropped from
			// the available ones.
			Game.UserDataService.EarnXp(250 + 500 + 900);
			Assert.Equal(5, Game.UserDataService.UserData.UserLevel);
			Assert.True(quests.GetQuest(6225).IsFinished());
			Assert.Contains(6225, quests.FinishedQuests.Select(x => x.QuestId));
			Assert.DoesNotContain(6225, quests.AvailQuestIdList);
		}

		[Fact]
		public void ADealStartsWithItsRewardedQuestIsKeptOverARelaunchAndEndsWithItsCountdown()
		{
			Enter();
			// Quest 1 is finished on a new save. The expected balance adds each finished quest's
			// reward coins to the current coins.
			Assert.True(Game.QuestService.GetQuest(1).IsFinished());
			int coins = User.UserCoin + Game.QuestService.FinishedQuests.Sum(x => x.Quest.RewardCoin);
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestReward);
			// With QuestReward queued, the popup state shows the reward popup. The asserts that
			// follow expect quest 1 rewarded, quest 2 unlocked, deal 1 started with a 24-hour
			// countdown and its popup queued.
			StateService.Instance.GoToPopupState();
			Assert.NotNull(Shown<QuestRewardViewModel>());
			Assert.True(Game.QuestService.GetQuest(1).IsRewarded());
			Assert.Equal(coins, User.UserCoin);
			Assert.False(Game.QuestService.HaveFinishedQuest);
			Assert.Contains(2, Game.QuestService.AvailQuestIdList);
			var deal = Game.SpecialDealService.ActiveDeals.Single();
			Assert.Equal(1, deal.SpecialDealId);
			Assert.InRange((deal.UserSpecialDeal.StopDateTime - DateTime.UtcNow).TotalHours, 23.9, 24);
			Assert.Equal(QueuePopupService.QueuePopupState.SpecialDeal, Game.QueuePopupService.DequeuePopupState());
			// With only one active deal, the next deal after it is the deal itself.
			Assert.Same(deal, Game.SpecialDealService.GetNextDeal(deal, true));

			// The deal survives a relaunch. Pushing its stop time into the past and updating
			// removes it.
			Relaunch();
			deal = Game.SpecialDealService.ActiveDeals.Single();
			Assert.Equal(1, deal.SpecialDealId);
			deal.UserSpecialDeal.StopDateTime = DateTime.UtcNow.AddSeconds(-1);
			Game.SpecialDealService.UpdateActiveDeals();
			Assert.Empty(Game.SpecialDealService.ActiveDeals);
		}

		[Fact]
		public void AnOverrideFileSetsTheABGroupAndTheSavedGroupStaysWhenTheFileChanges()
		{
			string overrides = Path.Combine(RunFolder, "LocalData", "SecureDocuments", "override_user_group.txt");
			// The override file holds one valid entry followed by a malformed line. Group C is
			// chosen regardless of the configuration written next.
			ServerContent.Write(Path.GetDirectoryName(overrides), "override_user_group.txt", "NUXInitCoin:C,\r\nbroken");
			ServerContent.Write(Path.Combine(RunFolder, "server"), "configuration.json",
				"{\"NUXInitCoin_setting\": {\"enabled\": true, \"group_a\": 100, \"group_b\": 0}}");
			Enter();
			Assert.Equal("C", Game.ABTestService.GetUserTestGroup(ABTestGroup.NUXInitCoin));

			// Changing the file after the group was saved does not change the group: C stays after
			// the relaunch.
			File.WriteAllText(overrides, "NUXInitCoin:B");
			Relaunch();
			Assert.Equal("C", Game.ABTestService.GetUserTestGroup(ABTestGroup.NUXInitCoin));
		}

		[Fact]
		public void DecorationItemsCostGemsBeforeCoinsByTheBuyQuantityAndAreDownloadedOnceTheirFilesAre()
		{
			Enter();
			var rose = Game.WallpaperService.GetOmgWallpaper(2);
			// The gem cost scales with the buy quantity: 5 gems times 3 is 15, and for marble
			// below 2 times 4 is 8.
			Assert.True(rose.IsGemItem && rose.Cost == 5);
			rose.ChangeBuyQuantity(3);
			Assert.Equal(15, rose.DisplayGemCost);
			var cream = Game.WallpaperService.GetOmgWallpaper(1);
			// The service returns the same object on every lookup of an id.
			Assert.Same(cream, Game.WallpaperService.GetOmgWallpaper(1));
			Assert.True(!cream.IsGemItem && cream.Cost == 50 && cream.StockAvailable == 0);
			Assert.False(cream.IsObjectDownloaded);
			string streamingAssets = EvdaFen.IO.StoragePath.Instance.StreamingAssetsPath;
			// Cream counts as downloaded only once both its icon and its asset bundle exist in
			// streaming assets.
			ServerContent.Write(streamingAssets, "Images/2x/Wallpaper/icon/1.png", "png");
			ServerContent.Write(streamingAssets, "wallpaper_1.ggl.assetbundle", "bundle");
			Assert.True(cream.IsObjectDownloaded);

			var marble = Game.FloorTileService.GetOmgFloorTile(2);
			marble.ChangeBuyQuantity(4);
			Assert.True(marble.IsGemItem && marble.DisplayGemCost == 8 && marble.Cost == 2);
			var oak = Game.FloorTileService.GetOmgFloorTile(1);
			Assert.True(!oak.IsGemItem && oak.Cost == 20 && oak.DisplayCoinCost == 20);
			// An unknown id gives null.
			Assert.Null(Game.FloorTileService.GetOmgFloorTile(99));
		}

		[Fact]
		public void TheMysteryBoxIsFirstFilledWithNineBoxesOfTheUnlockedSetContentsNotOwnedFirst()
		{
			Enter();
			var mystery = Game.MysteryService;
			var userData = Game.UserDataService.UserData;
			// Levelling up unlocks the first mystery set. The next-gacha check then fills the
			// boxes asynchronously, so the test waits for all nine.
			Game.UserDataService.EarnXp(100);
			mystery.UpdateAvailableMysterySet(false);
			Assert.True(mystery.IsUnlockFirstItem);
			Game.UserDataService.CheckAndUpdateNextGachaDate();
			Until(() => mystery.Boxes.Count == 9);
			Assert.False(mystery.WaitingToInitialize);
			// Filling the boxes resets the player's picks to the maximum.
			Assert.Equal(Game.UserDataService.MaxMysteryPick, userData.MysteryBoxPick);
			// Contents the player does not own come first.
			Assert.Equal(new[] { 1, 2 }, mystery.Boxes.Take(2).Select(x => x.MysterySetContentId).OrderBy(x => x));
		}

		[Fact]
		public void AContestEntryIsRankedByTheServerAndItsFinishedResultIsQueuedWithBothImages()
		{
			Enter();
			var contests = Game.ContestService;
			var contest = contests.GetEnterList().Single();
			Assert.Equal(1, contests.GetCanEnterCount());
			bool? sent = null;
			// The snapshot is a 4x4 PNG, and the callback's flag says whether the server accepted
			// it.
			contests.CheatSubmitSnapshot(contest, new Texture2D(4, 4).EncodeToPNG(), (ok, code) => sent = ok);
			Until(() => sent != null);
			Assert.True(sent.Value);
			var entry = contests.GetUserContest(1);
			// As the only entrant the player ranks 1 of 1, and the single contest can no longer be
			// entered.
			Assert.True(entry.Ranking == 1 && entry.TotalUser == 1);
			Assert.Equal(0, contests.GetCanEnterCount());

			// Marking contest 1 finished makes it uncollected. The check then fetches the result
			// and both images asynchronously.
			contests.AddFakeinishedContest(1);
			Assert.Equal(new[] { 1 }, contests.GetUncollectedContestList().Select(x => x.ContestId));
			contests.CheckContestFinishedAndNotRewardYet();
			Until(() => contests.ContestResultPopupDataQueue.Count == 1);
			var result = contests.ContestResultPopupDataQueue[0];
			// Rank 1 scores 100 and wins item 401, and the result popup is queued.
			Assert.Equal(100, result.Score);
			Assert.True(result.IsItemRewarded && result.RewardItem.ItemId == 401);
			Assert.NotNull(result.UserSubmittedImageRaw);
			Assert.NotNull(result.WinnerImageRaw);
			Assert.Equal(QueuePopupService.QueuePopupState.ContestResult, Game.QueuePopupService.DequeuePopupState());
		}

		[Fact]
		public void ContestScoresFallEvenlyFromAHundredForTheFirstToTheBasePercentForTheLast()
		{
			// Scores fall linearly from 100 at rank 1 to the base percent at the last rank. With 5
			// entrants and a base of 50, each rank costs 12.5, so rank 3 gets 100 - 25 = 75.
			Assert.Equal(100, ContestService.GetScore(1, 5, 50));
			Assert.Equal(75, ContestService.GetScore(3, 5, 50));
			Assert.Equal(50, ContestService.GetScore(5, 5, 50));
			// A rank past the last keeps the base percent, a single entrant gets 100, and rank 0
			// gets 0.
			Assert.Equal(50, ContestService.GetScore(9, 5, 50));
			Assert.Equal(100, ContestService.GetScore(1, 1, 50));
			Assert.Equal(0, ContestService.GetScore(0, 5, 50));
		}

		[Fact]
		public void AShopperComesInAtTheStartAndAnAssistForAQuestsTaskPaysXpAndMovesTheTaskOn()
		{
			Enter();
			// Exactly one character is a customer at the start, and it comes for occasion 1.
			var shopper = Game.CharacterService.CharacterList.Single(x => x.IsCustomer());
			Assert.Equal(1, shopper.AssistMode.OccasionId);
			// The assist quest follows the first quest once that one is rewarded.
			var quests = Game.QuestService;
			Assert.Null(quests.GetQuest(2));
			var first = quests.GetQuest(1).UserQuest;
			// Quest 2 appears only after quest 1 is rewarded. The test saves that state and
			// reaches level 1 again so that the unlock check runs.
			first.State = OmgQuest.StateRewarded;
			first.Save();
			quests.ReachLevel(1, false);
			var task = quests.GetQuest(2).UserTasks.Single();

			shopper.NeedAssist = true;
			shopper.AssistTask = true;
			var bubble = Shown<CharacterListViewModel>().List.Single(x => x.Character == shopper);
			// UpdateButton makes the bubble reflect NeedAssist and AssistTask before its action
			// runs.
			bubble.UpdateButton();
			int xp = User.UserXp;
			bubble.ActionCommand.Execute(null);
			Until(() => shopper.Assisted);
			Assert.True(Game.CharacterService.LastAssistTaskSuccessful);
			// An assist for a quest task moves the task on and pays xp, but it does not count
			// toward SuccessfulAssistCount.
			Assert.Equal(0, User.SuccessfulAssistCount);
			Assert.True(bubble.ShowRewardRequest.TotalXpGain > 0 && User.UserXp == xp + bubble.ShowRewardRequest.TotalXpGain);
			Assert.True(task.Progress == 1 && task.SuccessAssistTaskCount == 1);
		}

		[Fact]
		public void TheBoutiqueShowsItsFurnitureAndStockSellsWhileTheGameIsAwayForTheSalesReport()
		{
			Enter();
			var furniture = Game.FurnitureService;
			// A new boutique has three pieces of furniture, each with a view.
			Assert.Equal(3, furniture.FurnitureList.Count);
			Assert.Equal(3, furniture.FurnitureViewList.Count);
			int rack = furniture.FurnitureList[0].UserFurnitureId;
			int coins = Game.UserDataService.UserData.UserCoin;

			// Two hours away, with ten T-shirts (12 an hour, 20 coins each) on a rack.
			ChangeSave(save =>
			{
				// The save is edited while the app is ended. Two hours at 12 an hour could sell
				// 24, so the stock of 10 limits the sale, and 10 times 20 coins is 200.
				var userData = save.Table<UserData>().First();
				userData.SignOutTime = DateTime.UtcNow.AddHours(-2);
				save.Update(userData);
				var stocked = save.Table<UserFurniture>().First(x => x.UserFurnitureId == rack);
				stocked.ProductId = 1;
				stocked.StockQuantity = 10;
				save.Update(stocked);
			});
			Relaunch();
			furniture = Game.FurnitureService;
			// The offline coins are held under key 1 until the sales report is closed. Closing the
			// report pays them and empties the map.
			Assert.Equal(200, furniture.OfflineSellBoutiqueCoins[1]);
			Assert.True(furniture.FurnitureList.Single(x => x.UserFurnitureId == rack).IsSoldOut);
			Until(() => Shown<ReturningSalesReportPanelViewModel>() != null);
			Shown<ReturningSalesReportPanelViewModel>().CloseCommand.Execute(null);
			Assert.Equal(coins + 200, Game.UserDataService.UserData.UserCoin);
			Assert.Empty(furniture.OfflineSellBoutiqueCoins);
		}

		[Fact]
		public void TheGameClockAddsTheTimeAwayAndKeepsTheServersTime()
		{
			Enter();
			ChangeSave(save =>
			{
				var userData = save.Table<UserData>().First();
				// With game time 1000 and a sign-out an hour ago, the relaunch adds about 3600
				// seconds away. The clock then reads about 4600, with some room for launch time.
				userData.GameTime = 1000;
				userData.SignOutTime = DateTime.UtcNow.AddHours(-1);
				save.Update(userData);
			});
			Relaunch();
			Assert.InRange(EvdaFen.GameTime.ElapsedOfflineGameTime, 3590, 3610);
			Assert.InRange(EvdaFen.GameTime.CurrentGameTime, 4590, 4700);

			// Clearing the start server time forces a request. Once it returns, a second request
			// is answered at once from the stored time, since it is checked without waiting.
			EvdaFen.GameTime.StartGameServerTime = DateTime.MinValue;
			DateTime? serverTime = null;
			EvdaFen.GameTime.GetServerTime("test", time => serverTime = time);
			Until(() => serverTime != null);
			Assert.True(EvdaFen.GameTime.IsStartGameServerTimeReady);
			Assert.InRange((serverTime.Value - DateTime.UtcNow).TotalSeconds, -5, 1);
			// The unbiased clock's offset against the server stays within a few seconds.
			Assert.InRange(UnbiasedTime.Instance.timeOffset, -5, 1);
			EvdaFen.GameTime.GetServerTime("again", time => serverTime = time);
			Assert.InRange((serverTime.Value - EvdaFen.GameTime.StartGameServerTime).TotalSeconds, 0, 1);
		}

		[Fact]
		public void ATimedQuestPastItsEndIsOutdated()
		{
			Enter();
			var quests = Game.QuestService;
			Game.UserDataService.EarnXp(100);
			quests.ReachLevel(2, false);
			var timed = quests.GetQuest(6225).UserQuest;
			// Moving the timed quest's end into the past and checking makes the quest outdated,
			// and the available list is left empty.
			timed.EndTime = DateTime.UtcNow.AddSeconds(-1);
			quests.CheckExistingQuestComplete();
			Assert.True(quests.GetQuest(6225).IsOutdated());
			Assert.Empty(quests.AvailQuestIdList);
		}

		[Fact]
		public void TheClockCountsNoTimeAwayWithoutASignOutOrWhenTheDeviceClockWentBack()
		{
			Enter();
			DateTime now = DateTime.UtcNow;
			// No sign-out (MinValue) and a sign-out later than now both count no time away, so the
			// game time stays at 500. A sign-out 30 seconds ago adds 30.
			EvdaFen.GameTime.Calculate(500, DateTime.MinValue, now);
			Assert.Equal(0, EvdaFen.GameTime.ElapsedOfflineGameTime);
			EvdaFen.GameTime.Calculate(500, now.AddHours(1), now);
			Assert.Equal(0, EvdaFen.GameTime.ElapsedOfflineGameTime);
			Assert.InRange(EvdaFen.GameTime.CurrentGameTime, 500, 501);
			EvdaFen.GameTime.Calculate(500, now.AddSeconds(-30), now);
			Assert.Equal(30, EvdaFen.GameTime.ElapsedOfflineGameTime);
		}

		[Fact]
		public void ASeasonalDealStopsAtTheSeasonsEndAndABoughtDealLeavesTheActiveDeals()
		{
			Enter();
			var deals = Game.SpecialDealService;
			// Deals 1 and 2 are already bought or seen on a new save.
			var summer = deals.GetBoughtOrSeenSepcialDeals();
			Assert.Equal(new[] { 1, 2 }, summer);
			DateTime seasonEnd = DateTime.UtcNow.AddHours(1);
			Game.UserDataService.GetSpecialDeals().Single(x => x.SpecialDealId == 2).SeasonalEndTime = seasonEnd;
			// When deal 2 is unlocked with a seasonal end, its stop time is that end instead of
			// its countdown.
			deals.CheatUnlockAllDeal(false, new[] { 2 });
			var deal = deals.ActiveDeals.Single();
			Assert.Equal(seasonEnd, deal.UserSpecialDeal.StopDateTime);
			deal.UserSpecialDeal.BoughtQty = 1;
			// A bought deal leaves the active deals on the next update.
			deals.UpdateActiveDeals();
			Assert.Equal(0, deals.ActiveDealCount);
		}
	}
}
