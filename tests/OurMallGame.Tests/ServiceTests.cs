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
	public class ServiceTests : TestScene
	{
		private GameServer server;

		private static GameController Game
		{
			get { return GameController.Instance; }
		}

		private void Launch()
		{
			if (server == null)
				server = ServerContent.Start(RunFolder);
			StartGame();
			Until(Program.MainMenuShown);
		}

		/// <summary>The app ends; the test changes its save as a later launch finds it; the app starts again.</summary>
		private void Relaunch(Action<SQLite.SQLiteConnection> changeSave)
		{
			PlayerLoop.Quit();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			using (var save = new SQLite.SQLiteConnection(Path.Combine(RunFolder, "LocalData", "SecureDocuments", "user.db")))
				changeSave(save);
			Scene.Create();
			Until(Program.MainMenuShown);
		}

		private static T Shown<T>() where T : class
		{
			return ((MvxViewDispatcher)Mvx.Resolve<IMvxViewDispatcher>()).ShownViewModels.OfType<T>().LastOrDefault();
		}

		private static void Close(IMvxViewModel viewModel)
		{
			Mvx.Resolve<IMvxViewDispatcher>().ChangePresentation(new MvxClosePresentationHint(viewModel));
		}

		public override void Dispose()
		{
			base.Dispose();
			if (server != null)
				server.Dispose();
		}

		[Fact]
		public void ThePopupStateShowsTheQueuedPopupsInTurnThenTheStateMachineReturnsToNormal()
		{
			Launch();
			var menu = Game.MainMenuViewModel;
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestReward);
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestReward);
			StateService.Instance.GoToPopupState();
			Assert.Equal(MainState.Popup, menu.CurrentState);
			var first = Shown<QuestRewardViewModel>();
			Assert.Equal(1, Game.QueuePopupService.QueueCount);
			Close(first);
			Assert.NotSame(first, Shown<QuestRewardViewModel>());
			Close(Shown<QuestRewardViewModel>());
			Assert.Equal(MainState.Normal, menu.CurrentState);
			Assert.Equal(QueuePopupService.QueuePopupState.Empty, Game.QueuePopupService.DequeuePopupState());

			StateService.Instance.GoToMapState();
			Assert.Equal(MainState.Map, menu.CurrentState);
			bool back = false;
			StateService.Instance.GoToNormalState(() => back = true);
			Assert.True(back && menu.CurrentState == MainState.Normal);
		}

		[Fact]
		public void LevelsGiveTheQuestsTheyUnlockAndReachingATaskLevelFinishesTheQuestForItsReward()
		{
			Launch();
			var quests = Game.QuestService;
			Game.UserDataService.EarnXp(100);
			// The level's binding runs the main menu's level-up.
			Game.MainMenuViewModel.UpdateLevel();
			Assert.Contains(6225, quests.AvailQuestIdList);
			Assert.True(Game.QueuePopupService.HavQuestAutoStartPopupInQueue());
			Assert.Equal(2, quests.GetQuest(6225).UserTasks.Single().Progress);
			Assert.True(quests.GetQuest(6225).UserQuest.EndTime > DateTime.UtcNow.AddHours(47));

			Game.UserDataService.EarnXp(250 + 500 + 900);
			Game.MainMenuViewModel.UpdateLevel();
			Assert.Equal(5, Game.UserDataService.UserData.UserLevel);
			Assert.True(quests.GetQuest(6225).IsFinished());
			Assert.Contains(6225, quests.FinishedQuests.Select(x => x.QuestId));
			Assert.DoesNotContain(6225, quests.AvailQuestIdList);
		}

		[Fact]
		public void ADealStartsWithItsRewardedQuestIsKeptOverARelaunchAndEndsWithItsCountdown()
		{
			Launch();
			var quest = Game.QuestService.GetQuest(1).UserQuest;
			quest.State = OmgQuest.StateRewarded;
			quest.Save();
			Game.SpecialDealService.OnQuestComplete(1);
			var deal = Game.SpecialDealService.ActiveDeals.Single();
			Assert.Equal(1, deal.SpecialDealId);
			Assert.InRange((deal.UserSpecialDeal.StopDateTime - DateTime.UtcNow).TotalHours, 23.9, 24);
			Assert.Equal(QueuePopupService.QueuePopupState.SpecialDeal, Game.QueuePopupService.DequeuePopupState());
			Assert.Same(deal, Game.SpecialDealService.GetNextDeal(deal, true));

			Relaunch(save => { });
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
			ServerContent.Write(Path.GetDirectoryName(overrides), "override_user_group.txt", "NUXInitCoin:C,\r\nbroken");
			ServerContent.Write(Path.Combine(RunFolder, "server"), "configuration.json",
				"{\"NUXInitCoin_setting\": {\"enabled\": true, \"group_a\": 100, \"group_b\": 0}}");
			Launch();
			Assert.Equal("C", Game.ABTestService.GetUserTestGroup(ABTestGroup.NUXInitCoin));

			File.WriteAllText(overrides, "NUXInitCoin:B");
			Relaunch(save => { });
			Assert.Equal("C", Game.ABTestService.GetUserTestGroup(ABTestGroup.NUXInitCoin));
		}

		[Fact]
		public void DecorationItemsCostGemsBeforeCoinsByTheBuyQuantityAndAreDownloadedOnceTheirFilesAre()
		{
			Launch();
			var rose = Game.WallpaperService.GetOmgWallpaper(2);
			Assert.True(rose.IsGemItem && rose.Cost == 5);
			rose.ChangeBuyQuantity(3);
			Assert.Equal(15, rose.DisplayGemCost);
			var cream = Game.WallpaperService.GetOmgWallpaper(1);
			Assert.Same(cream, Game.WallpaperService.GetOmgWallpaper(1));
			Assert.True(!cream.IsGemItem && cream.Cost == 50 && cream.StockAvailable == 0);
			Assert.False(cream.IsObjectDownloaded);
			string streamingAssets = EvdaFen.IO.StoragePath.Instance.StreamingAssetsPath;
			ServerContent.Write(streamingAssets, "Images/2x/Wallpaper/icon/1.png", "png");
			ServerContent.Write(streamingAssets, "wallpaper_1.ggl.assetbundle", "bundle");
			Assert.True(cream.IsObjectDownloaded);

			var marble = Game.FloorTileService.GetOmgFloorTile(2);
			marble.ChangeBuyQuantity(4);
			Assert.True(marble.IsGemItem && marble.DisplayGemCost == 8 && marble.Cost == 2);
			var oak = Game.FloorTileService.GetOmgFloorTile(1);
			Assert.True(!oak.IsGemItem && oak.Cost == 20 && oak.DisplayCoinCost == 20);
			Assert.Null(Game.FloorTileService.GetOmgFloorTile(99));
		}

		[Fact]
		public void TheMysteryBoxFillsNineBoxesFromTheUnlockedSetAndRefillsOnTheServerClockWhenDue()
		{
			Launch();
			var mystery = Game.MysteryService;
			var userData = Game.UserDataService.UserData;
			Game.UserDataService.EarnXp(100);
			mystery.UpdateAvailableMysterySet(false);
			Assert.True(mystery.IsUnlockFirstItem);
			Game.UserDataService.CheckAndUpdateNextGachaDate();
			Until(() => mystery.Boxes.Count == 9);
			Assert.False(mystery.WaitingToInitialize);
			Assert.Equal(Game.UserDataService.MaxMysteryPick, userData.MysteryBoxPick);
			Assert.InRange((userData.NextMysteryBoxDate - DateTime.UtcNow).TotalHours, 3.99, 4.01);
			// Contents the player does not own come first.
			Assert.Equal(new[] { 1, 2 }, mystery.Boxes.Take(2).Select(x => x.MysterySetContentId).OrderBy(x => x));

			// 9.5 hours overdue: the next refill is at the end of the running 4-hour period.
			userData.MysteryBoxPick = 0;
			userData.NextMysteryBoxDate = DateTime.UtcNow.AddHours(-9.5);
			Game.UserDataService.CheckAndUpdateNextGachaDate();
			Until(() => userData.MysteryBoxPick > 0);
			Assert.InRange((userData.NextMysteryBoxDate - DateTime.UtcNow).TotalHours, 2.49, 2.51);
			Assert.Equal(9, mystery.Boxes.Count);
		}

		[Fact]
		public void AContestEntryIsRankedByTheServerAndItsFinishedResultIsQueuedWithBothImages()
		{
			Launch();
			var contests = Game.ContestService;
			var contest = contests.GetEnterList().Single();
			Assert.Equal(1, contests.GetCanEnterCount());
			bool? sent = null;
			contests.CheatSubmitSnapshot(contest, new Texture2D(4, 4).EncodeToPNG(), (ok, code) => sent = ok);
			Until(() => sent != null);
			Assert.True(sent.Value);
			var entry = contests.GetUserContest(1);
			Assert.True(entry.Ranking == 1 && entry.TotalUser == 1);
			Assert.Equal(0, contests.GetCanEnterCount());

			contests.AddFakeinishedContest(1);
			Assert.Equal(new[] { 1 }, contests.GetUncollectedContestList().Select(x => x.ContestId));
			contests.CheckContestFinishedAndNotRewardYet();
			Until(() => contests.ContestResultPopupDataQueue.Count == 1);
			var result = contests.ContestResultPopupDataQueue[0];
			Assert.Equal(100, result.Score);
			Assert.True(result.IsItemRewarded && result.RewardItem.ItemId == 401);
			Assert.NotNull(result.UserSubmittedImageRaw);
			Assert.NotNull(result.WinnerImageRaw);
			Assert.Equal(QueuePopupService.QueuePopupState.ContestResult, Game.QueuePopupService.DequeuePopupState());
		}

		[Fact]
		public void ContestScoresFallEvenlyFromAHundredForTheFirstToTheBasePercentForTheLast()
		{
			Assert.Equal(100, ContestService.GetScore(1, 5, 50));
			Assert.Equal(75, ContestService.GetScore(3, 5, 50));
			Assert.Equal(50, ContestService.GetScore(5, 5, 50));
			Assert.Equal(50, ContestService.GetScore(9, 5, 50));
			Assert.Equal(100, ContestService.GetScore(1, 1, 50));
			Assert.Equal(0, ContestService.GetScore(0, 5, 50));
		}

		[Fact]
		public void AShopperAskingForHelpIsReachedByTheStaffAndTheSecondAssistPaysCoins()
		{
			Launch();
			var characters = Shown<CharacterListViewModel>();
			for (int assist = 1; assist <= 2; assist++)
			{
				var shopper = assist == 1 ? Game.CharacterService.CharacterList.First(x => x.IsCustomer()) : Game.CharacterService.AddCustomer();
				shopper.NeedAssist = true;
				var bubble = characters.List.Single(x => x.Character == shopper);
				bubble.UpdateButton();
				Assert.Equal(CharacterViewModel.PopoverState.Assist, bubble.State);
				int coins = Game.UserDataService.UserData.UserCoin;
				bubble.ActionCommand.Execute(null);
				Until(() => shopper.Assisted);
				Assert.Equal(assist, Game.UserDataService.UserData.SuccessfulAssistCount);
				Assert.Equal(assist == 2, Game.UserDataService.UserData.UserCoin > coins);
			}
		}

		[Fact]
		public void TheBoutiqueShowsItsFurnitureAndStockSellsWhileTheGameIsAwayForTheSalesReport()
		{
			Launch();
			var furniture = Game.FurnitureService;
			Assert.Equal(3, furniture.FurnitureList.Count);
			Assert.Equal(3, furniture.FurnitureViewList.Count);
			int rack = furniture.FurnitureList[0].UserFurnitureId;
			int coins = Game.UserDataService.UserData.UserCoin;

			// Two hours away, with ten T-shirts (12 an hour, 20 coins each) on a rack.
			Relaunch(save =>
			{
				var userData = save.Table<UserData>().First();
				userData.SignOutTime = DateTime.UtcNow.AddHours(-2);
				save.Update(userData);
				var stocked = save.Table<UserFurniture>().First(x => x.UserFurnitureId == rack);
				stocked.ProductId = 1;
				stocked.StockQuantity = 10;
				save.Update(stocked);
			});
			furniture = Game.FurnitureService;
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
			Launch();
			Relaunch(save =>
			{
				var userData = save.Table<UserData>().First();
				userData.GameTime = 1000;
				userData.SignOutTime = DateTime.UtcNow.AddHours(-1);
				save.Update(userData);
			});
			Assert.InRange(EvdaFen.GameTime.ElapsedOfflineGameTime, 3590, 3610);
			Assert.InRange(EvdaFen.GameTime.CurrentGameTime, 4590, 4700);

			EvdaFen.GameTime.StartGameServerTime = DateTime.MinValue;
			DateTime? serverTime = null;
			EvdaFen.GameTime.GetServerTime("test", time => serverTime = time);
			Until(() => serverTime != null);
			Assert.True(EvdaFen.GameTime.IsStartGameServerTimeReady);
			Assert.InRange((serverTime.Value - DateTime.UtcNow).TotalSeconds, -5, 1);
			Assert.InRange(UnbiasedTime.Instance.timeOffset, -5, 1);
			EvdaFen.GameTime.GetServerTime("again", time => serverTime = time);
			Assert.InRange((serverTime.Value - EvdaFen.GameTime.StartGameServerTime).TotalSeconds, 0, 1);
		}

		[Fact]
		public void WithoutANetworkTheContestStateAlertsAndTheMenuGoesBackToNormal()
		{
			Launch();
			Application.internetReachability = NetworkReachability.NotReachable;
			try
			{
				StateService.Instance.GoToMapState();
				StateService.Instance.GoToContestState(1);
				Assert.Equal(MainState.Normal, Game.MainMenuViewModel.CurrentState);
				var alerts = (Cirrious.MvvmCross.Plugins.UserInteraction.MvxUserInteraction)Mvx.Resolve<Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction>();
				Until(() => alerts.OpenAlerts.Any(x => x.Title == "Network Problem"));
			}
			finally
			{
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}
		}

		[Fact]
		public void AQuestIsGivenOnceItsPrerequisiteIsRewardedAndATimedQuestPastItsEndIsOutdated()
		{
			Launch();
			var quests = Game.QuestService;
			Assert.True(quests.GetQuest(1).IsFinished());
			Assert.Null(quests.GetQuest(2));
			var first = quests.GetQuest(1).UserQuest;
			first.State = OmgQuest.StateRewarded;
			first.Save();
			quests.ReachLevel(1, false);
			Assert.Contains(2, quests.AvailQuestIdList);

			Game.UserDataService.EarnXp(100);
			quests.ReachLevel(2, false);
			var timed = quests.GetQuest(6225).UserQuest;
			timed.EndTime = DateTime.UtcNow.AddSeconds(-1);
			quests.CheckExistingQuestComplete();
			Assert.True(quests.GetQuest(6225).IsOutdated());
			Assert.Equal(new[] { 2 }, quests.AvailQuestIdList);
		}

		[Fact]
		public void TheClockCountsNoTimeAwayWithoutASignOutOrWhenTheDeviceClockWentBack()
		{
			Launch();
			DateTime now = DateTime.UtcNow;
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
			Launch();
			var deals = Game.SpecialDealService;
			var summer = deals.GetBoughtOrSeenSepcialDeals();
			Assert.Equal(new[] { 1, 2 }, summer);
			DateTime seasonEnd = DateTime.UtcNow.AddHours(1);
			Game.UserDataService.GetSpecialDeals().Single(x => x.SpecialDealId == 2).SeasonalEndTime = seasonEnd;
			deals.CheatUnlockAllDeal(false, new[] { 2 });
			var deal = deals.ActiveDeals.Single();
			Assert.Equal(seasonEnd, deal.UserSpecialDeal.StopDateTime);
			deal.UserSpecialDeal.BoughtQty = 1;
			deals.UpdateActiveDeals();
			Assert.Equal(0, deals.ActiveDealCount);
		}
	}
}
