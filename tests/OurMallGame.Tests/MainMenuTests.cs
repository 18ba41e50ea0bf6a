/*
 * GameScene is the shared base for the scene tests: Enter starts a content server once per test
 * instance, applies optional settings to the GameController on Root, starts the game and stores
 * the menu view model in Menu. Relaunch quits the player loop, runs garbage collection and pending
 * finalizers, creates a new scene, and refreshes Menu the same way. Shown, OpenAlert and Publish
 * reach MvvmCross's view dispatcher, user interaction and messenger by casting to their concrete
 * types or resolving them. MainMenuTests use the menu's commands and the game's services, then
 * check the state, the HUD text and the panels shown after each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.IO;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>
	/// The game started as the host starts it, with the server stand-in answering, up to the main
	/// menu; the view models the program shows are looked at and answered as a player would.
	/// </summary>
	public class GameScene : TestScene
	{
		/// <summary>
		/// Started on the first Enter and kept through each Relaunch, so one server serves every
		/// launch in a test. Dispose stops it.
		/// </summary>
		private GameServer server;

		protected MainMenuViewModel Menu { get; private set; }

		protected static GameController Game
		{
			get { return GameController.Instance; }
		}

		protected static UserData User
		{
			get { return GameController.Instance.UserDataService.UserData; }
		}

		/// <summary>Starts the game (the scene's settings set first) and waits for the main menu.</summary>
		protected MainMenuViewModel Enter(Action<GameController> sceneSettings = null)
		{
			// The null check makes a second Enter reuse the running server instead of starting
			// another.
			server = server ?? ServerContent.Start(RunFolder);
			if (sceneSettings != null)
				sceneSettings(Root.GetComponent<GameController>());
			StartGame();
			Until(Program.MainMenuShown);
			// Two more frames run after the menu appears, before Menu is read.
			Frames(2);
			return Menu = Game.MainMenuViewModel;
		}

		/// <summary>The app ends and starts again (its files close as the process would close them).</summary>
		protected MainMenuViewModel Relaunch(Action<GameController> sceneSettings = null)
		{
			PlayerLoop.Quit();
			GC.Collect();
			// Waiting for finalizers after the collection lets the old scene's objects finish
			// closing before the new scene is created.
			GC.WaitForPendingFinalizers();
			var controller = Scene.Create();
			// The settings reach the newly created controller right away, before the wait for the
			// menu.
			if (sceneSettings != null)
				sceneSettings(controller);
			Until(Program.MainMenuShown);
			Frames(2);
			return Menu = Game.MainMenuViewModel;
		}

		/// <summary>The newest shown view model of the type, or null.</summary>
		protected static T Shown<T>()
		{
			return ((MvxViewDispatcher)Mvx.Resolve<IMvxViewDispatcher>()).ShownViewModels.OfType<T>().LastOrDefault();
		}

		protected static Alert OpenAlert()
		{
			// Unlike the LaunchTests helper, this resolves without TryResolve and returns the
			// newest open alert rather than the first.
			return ((MvxUserInteraction)Mvx.Resolve<IMvxUserInteraction>()).OpenAlerts.LastOrDefault();
		}

		protected static void Publish(ChangeStateBaseParameter state)
		{
			// The message's sender is the game controller, and its Param is the state passed in.
			Mvx.Resolve<IMvxMessenger>().Publish(new ChangeStateMessage(Game) { Param = state });
		}

		public override void Dispose()
		{
			// The base scene is disposed first; the server is stopped after it.
			base.Dispose();
			if (server != null)
				server.Dispose();
		}
	}

	public class MainMenuTests : GameScene
	{
		/// <summary>
		/// Relaunch creates a new controller, so these limits are passed on every launch in the
		/// test that uses them.
		/// </summary>
		private static void SetVideoLimits(GameController game)
		{
			game.VideoRequestCountLimit = 3;
			game.GlobalVideoLimitFreeMin = 2;
			game.GlobalVideoLimitFreeMax = 3;
		}

		[Fact]
		public void StartUpRunsTheDailyUpdateOnTheFirstStartOfEachDay()
		{
			Enter(SetVideoLimits);
			Assert.True(Menu.IsInitialized);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
			// The count starts at the request limit of 3; today's limit reads 2, the minimum set
			// above.
			Assert.Equal(3, Game.UserDataService.GlobalVideoAdCustomerCount);
			Assert.Equal(2, Game.UserDataService.GlobalVideoLimitToday);
			Game.ReduceGlobalVideoAdCustomerCount();

			Relaunch(SetVideoLimits);
			// A relaunch on the same day keeps the reduced count of 2.
			Assert.Equal(2, Game.UserDataService.GlobalVideoAdCustomerCount);
			// A past last-login date makes the next launch the first of a new day, so the daily
			// update resets the count to 3.
			Preferences.Instance.SetString("user_last_login_date", "1_1_2000");
			Relaunch(SetVideoLimits);
			Assert.Equal(3, Game.UserDataService.GlobalVideoAdCustomerCount);
		}

		[Fact]
		public void TheHudFollowsXpKeysAndVipPoints()
		{
			Enter();
			var changed = new List<string>();
			Menu.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			// From a new save, 40 of the 100 XP needed gives "40/100" and progress 0.4. Spending 2
			// of 5 keys gives "3/5".
			Game.UserDataService.EarnXp(40);
			Game.UserDataService.SpendKey(2);
			Game.UserDataService.EarnVIP_Pt(30);
			Assert.Equal("40/100", Menu.XpBarLabelText);
			Assert.Equal(0.4f, Menu.XpBarProgress);
			Assert.Equal("3/5", Menu.KeyLabelText);
			Assert.Equal("30/100", Menu.VipPtBarLabelText);
			// The handler collects the names of the properties raised, so the labels must send
			// change notifications.
			Assert.Contains("XpBarLabelText", changed);
			Assert.Contains("KeyLabelText", changed);
		}

		[Fact]
		public void ALevelUpShowsItsPanelAndTheHudCountsTowardsTheNextLevel()
		{
			Enter();
			// 130 XP passes level 1's 100, leaving 30 toward level 2's 250, so the bar reads
			// "30/250" and the panel shows level 2.
			Game.UserDataService.EarnXp(130);
			Assert.Equal(MainState.Popup, Menu.CurrentState);
			Assert.Equal(2, Shown<LevelUpPanelViewModel>().LevelConfig.UserLevel);
			Assert.Equal("30/250", Menu.XpBarLabelText);
			Shown<LevelUpPanelViewModel>().CloseCommand.Execute(null);
			// Reaching level 1 is the first quest's task: its reward comes next, then the deal it starts.
			Shown<QuestRewardViewModel>().CloseCommand.Execute(null);
			Shown<SpecialDealViewModel>().CloseCommand.Execute(null);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
		}

		[Fact]
		public void TheTabsWalkTheStateMachine()
		{
			Enter();
			// Tab indexes as used here: 0 Order, 1 Decorate, 4 switches the map, 5 BoostTips, 6
			// BoostSoldOut, 3 Contest.
			Menu.TabCommand.Execute(0);
			Assert.Equal(MainState.Order, Menu.CurrentState);
			Assert.True(Game.IsOrderTabOpen && Menu.OrderViewModel.IsOpen && Menu.SlotPanel.IsShow);
			Menu.TabCommand.Execute(1);
			Assert.Equal(MainState.Decorate, Menu.CurrentState);
			Assert.False(Game.IsOrderTabOpen || Menu.SlotPanel.IsShow);
			Assert.True(Game.IsDecorateTabOpen);
			Menu.TabCommand.Execute(4);
			// Tab 4 is checked through switchingMap and the index, not a state; it also closes the
			// decorate tab.
			Assert.True(Game.switchingMap && Menu.SelectedIndex == 4 && !Game.IsDecorateTabOpen);
			Menu.TabCommand.Execute(5);
			Assert.Equal(MainState.BoostTips, Menu.CurrentState);
			Assert.False(Game.switchingMap);
			Menu.TabCommand.Execute(6);
			Assert.Equal(MainState.BoostSoldOut, Menu.CurrentState);
			Menu.TabCommand.Execute(3);
			Assert.Equal(MainState.Contest, Menu.CurrentState);
			// Tap-to-close is off in Contest and on again in the dress-up state, where a tap on
			// the screen goes back to Normal.
			Assert.False(Game.CanClickToClose);
			StateService.Instance.GoToFashionDressUpStaffState(Game.CharacterService.GetStaffByCharacterId(1));
			Assert.Equal(MainState.DressUpStaff, Menu.CurrentState);
			Assert.True(Game.IsDressupTabOpen && Game.CanClickToClose);
			Menu.OnTapScreen();
			Assert.Equal(MainState.Normal, Menu.CurrentState);
			Assert.False(Game.IsDressupTabOpen);
		}

		[Fact]
		public void ThePopupQueueShowsOnePopupAfterAnotherThenReturnsToNormal()
		{
			Enter();
			// The three popups show in order once GoToPopupState runs. The state stays Popup until
			// the last one closes, and then the queue is empty and the slot bar is back.
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.SalesReport);
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ContestStarted);
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestPanelShow);
			StateService.Instance.GoToPopupState();
			Assert.False(Menu.SlotPanel.IsShow);
			Shown<SalesReportPanelViewModel>().CloseCommand.Execute(null);
			Shown<ContestStartedPanelViewModel>().CloseCommand.Execute(null);
			Assert.Equal(MainState.Popup, Menu.CurrentState);
			Shown<QuestPanelViewModel>().CloseCommand.Execute(null);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
			Assert.Equal(0, Game.QueuePopupService.QueueCount);
			Assert.True(Menu.SlotPanel.IsShow);
		}
	
		[Fact]
		public void TheMysteryAndStorePanelsHideTheCloseUpUntilTheyClose()
		{
			Enter();
			Menu.ShowMysteryPanel(1);
			Assert.Equal("Starry Night", Shown<MysteryPanelViewModel>().MysterySet.DisplayName);
			Assert.True(Game.IsMysteryPanelShowing);
			// While the mystery panel is open the order close-up is hidden; closing the panel
			// shows it again.
			Assert.False(Menu.OrderViewModel.CloseUpAssetVisible);
			Shown<MysteryPanelViewModel>().CloseCommand.Execute(null);
			Assert.False(Game.IsMysteryPanelShowing);
			Assert.True(Menu.OrderViewModel.CloseUpAssetVisible);

			bool closed = false;
			// The callback reads IsIapPanelShowing when it runs, so closed being true means the
			// flag is still set during the callback and is cleared after it.
			Game.ShowIapPanel(CurrencyType.CURRENCY_GEM, 50, () => closed = Game.IsIapPanelShowing);
			var store = Shown<IapPanelViewModel>();
			Assert.Equal(CurrencyType.CURRENCY_GEM, store.Parameter.CurrencyType);
			Assert.Equal(50, store.Parameter.RequiredAmount);
			store.CloseCommand.Execute(null);
			Assert.True(closed);
			Assert.False(Game.IsIapPanelShowing);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
		}

		[Fact]
		public void RewardTicketsAndGemsAreGrantedAndShownInTheCollectPanel()
		{
			Enter();
			int gems = User.UserGem, tickets = User.UserTicket;
			// One ticket is granted at once and shown in the collect panel.
			Menu.TryShowVoteRewardTicketViewModel();
			var panel = Shown<CollectCurrencyViewModel>();
			Assert.Equal("CURRENCY_TICKET 1", panel.Parameters.CurrencyType + " " + panel.Parameters.Amount);
			Assert.Equal(tickets + 1, User.UserTicket);
			Assert.True(Game.IsCollectCurrencyPanelShowing);
			panel.CloseCommand.Execute(null);
			Assert.False(Game.IsCollectCurrencyPanelShowing);
			// The next vote ticket comes two days later at the earliest.
			Menu.TryShowVoteRewardTicketViewModel();
			Assert.Null(Shown<CollectCurrencyViewModel>());

			// The assist reward with these arguments grants 5 gems.
			Menu.TryShowAssistRewardGemViewModel(5, 2, 1);
			Assert.Equal(gems + 5, User.UserGem);
			Assert.Equal("CURRENCY_GEM", Shown<CollectCurrencyViewModel>().Parameters.CurrencyType);
			Shown<CollectCurrencyViewModel>().CloseCommand.Execute(null);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
		}

		[Fact]
		public void TheHudButtonsOpenTheStoreAndGiveCurrencyOnlyInCheatMode()
		{
			Enter();
			int coins = User.UserCoin, gems = User.UserGem;
			// Outside cheat mode the coin button opens the coin store and the XP button only opens
			// the details box; no currency or XP is granted.
			Menu.GainCoinsCommand.Execute(null);
			Assert.Equal(CurrencyType.CURRENCY_COIN, Shown<IapPanelViewModel>().Parameter.CurrencyType);
			Shown<IapPanelViewModel>().CloseCommand.Execute(null);
			Menu.GainXpCommand.Execute(null);
			Assert.True(Menu.ShowXpDetailsBox);
			Assert.Equal(coins, User.UserCoin);
			Assert.Equal(0, User.UserXp);

			Menu.ToggleCheatCommand.Execute(null);
			Assert.True(User.IsCheating);
			// In cheat mode, after 4 keys are spent, the buttons add 100000 coins and 1000 gems,
			// refill the keys to 5 and bring XP from 0 to 99.
			Game.UserDataService.SpendKey(4);
			Menu.GainCoinsCommand.Execute(null);
			Menu.GainGemsCommand.Execute(null);
			Menu.GainXpCommand.Execute(null);
			Assert.Equal(coins + 100000, User.UserCoin);
			Assert.Equal(gems + 1000, User.UserGem);
			Assert.Equal(5, User.UserKey);
			Assert.Equal(99, User.UserXp);
		}

		[Fact]
		public void APauseSavesTheGameTimeStopsTheTickAndClosesTheDatabaseAndAResumeGoesOn()
		{
			Enter();
			// The test waits until game time is past one second, so the saved value is not the
			// starting one.
			Until(() => Game.UserDataService.GameTime > 1f);
			PlayerLoop.Pause(true);
			float gameTime = Game.UserDataService.GameTime;
			Assert.True(Menu.IsPaused);
			// The service has closed its connection during the pause, so a separate SQLite
			// connection reads user.db to find the paused game time there.
			Assert.Null(Game.UserDataService.Connection);
			using (var save = new SQLite.SQLiteConnection(StoragePath.Instance.GetSecureDocumentPath("user.db")))
				Assert.Equal(gameTime, save.Table<UserData>().First().GameTime);
			Frames(20);
			// After twenty frames the time is unchanged, so the tick is stopped.
			Assert.Equal(gameTime, Game.UserDataService.GameTime);
			Game.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.QuestPanelShow);
			// DoPopup during the pause leaves the popup queued; it is shown after the resume,
			// through GoToPopupState.
			Menu.DoPopup();
			Assert.Equal(1, Game.QueuePopupService.QueueCount);

			PlayerLoop.Pause(false);
			Assert.NotNull(Game.UserDataService.Connection);
			Until(() => Game.UserDataService.GameTime > gameTime);
			StateService.Instance.GoToPopupState();
			Assert.NotNull(Shown<QuestPanelViewModel>());

			// A player with a mystery set unlocked comes back, and the server's time, which the daily
			// specials and the mystery box go by, is still known.
			Until(() => EvdaFen.GameTime.IsStartGameServerTimeReady);
			User.UserLevel = 2;
			Game.MysteryService.UpdateAvailableMysterySet(false);
			PlayerLoop.Pause(true);
			PlayerLoop.Pause(false);
			Frames(2);
			Assert.True(EvdaFen.GameTime.IsStartGameServerTimeReady);
		}

		[Fact]
		public void ClosingTheSettingsShowsTheSlotBarAgain()
		{
			Enter();
			Menu.ShowSettingsCommand.Execute(null);
			Assert.False(Menu.SlotPanel.IsShow);
			Shown<SettingsViewModel>().CloseCommand.Execute(null);
			Assert.True(Menu.SlotPanel.IsShow);
		}

		[Fact]
		public void ABoutiqueSnapshotIsTakenSharedToTheClubAndSavedToTheGallery()
		{
			Enter();
			// Snapshot mode hides the menu bar and turns tap-to-close off until the mode ends.
			Menu.EnterBoutiqueSnapshot();
			Assert.True(Menu.ShowTakeBoutiqueSnapShot);
			Assert.False(Menu.ShowMainMenuBar || Game.CanClickToClose);
			Menu.BoutiqueSnapshotCommand.Execute(null);
			// The snapshot texture appears only after some frames, so the test waits for it.
			Until(() => Menu.BoutiqueSnapshotTexture != null);
			Assert.True(Menu.ShowBoutiqueSnapshotPreview);

			Menu.ShareBoutiqueSnapshotCommand.Execute(null);
			Assert.True(Menu.AskForAdvice.Enabled);
			Menu.AskForAdvice.SendCommand.Execute(null);
			Until(() => OpenAlert() != null);
			Assert.Equal("SUBMITTED", OpenAlert().Title);
			OpenAlert().Confirm();
			// The shared message starts with the question, a ";;" separator and then a link.
			Assert.StartsWith("Like this boutique?;;http", Game.StatusBarViewModel.LastSharedMessage);

			Menu.SaveBoutiqueSnapshotCommand.Execute(null);
			Assert.Equal("Saved!", OpenAlert().Title);
			// Exactly one file is written to the gallery folder.
			Assert.Single(System.IO.Directory.GetFiles(EvdaFen.Services.SaveToGallery.SaveToGalleryService.GalleryFolder));
			OpenAlert().Confirm();
			// Confirming the "Saved!" alert ends snapshot mode: the texture is cleared, the mode
			// is Null, and the menu bar, tap-to-close and character selection come back.
			Assert.Null(Menu.BoutiqueSnapshotTexture);
			Assert.Equal(MainMenuViewModel.BoutiqueSnapshotMode.Null, Menu.CurrentBoutiqueSnapshotMode);
			Assert.True(Menu.ShowMainMenuBar && Game.CanClickToClose && Game.CharacterService.CanSelectCharacter);
		}

		private static ContestRequirement Requirement(string type, string label, int value)
		{
			// The requirement has a single condition with the given label and integer value.
			return new ContestRequirement { RequirementType = type, Conditions = new List<ContestRequirementContent> { new ContestRequirementContent { Label = label, IntValue = value } } };
		}

		[Fact]
		public void TheContestRequirementShortcutGoesWhereTheRequirementIsMet()
		{
			Enter();
			var go = Menu.StatusBar.ContestIndicatorViewModel.GoCommand;
			// A stock-item requirement for item 103 opens the order tab with product 3 selected.
			go.Execute(Requirement("BoutiqueStockItem", "SpecificItem", 103));
			Assert.Equal(MainState.Order, Menu.CurrentState);
			Assert.Equal(3, Menu.OrderViewModel.SelectedProduct.ProductId);
			// A mannequin furniture requirement leaves the state at Normal.
			go.Execute(Requirement("BoutiqueMannequin", "Furniture", 3));
			Assert.Equal(MainState.Normal, Menu.CurrentState);
			// The VIP brand's items need a VIP level first.
			go.Execute(Requirement("BoutiqueStockItem", "Brand", 3));
			Assert.Equal(MainState.Normal, Menu.CurrentState);
			Assert.Equal("VIP", OpenAlert().Title);
			Assert.True(Game.StatusBarViewModel.IsOpenVIPPanel);
		}

		[Fact]
		public void CheatModeOpensTheDeveloperPanelsWhoseButtonsAct()
		{
			Enter();
			Menu.ToggleCheatCommand.Execute(null);
			GUILayout.PressButton("Console");
			Frames(1);
			Assert.True(DevSingleTon<DevManager>.Instance.visible);
			GUILayout.PressButton("Game Dev\nTester");
			Frames(1);
			GUILayout.PressButton("Reset Gem");
			// The next mystery box comes the entered number of seconds from now (four hours here).
			typeof(MainMenuViewModel).GetField("_NextBoxTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Menu, "14400");
			GUILayout.PressButton("Update Next Mystery Box Time");
			GUILayout.PressButton("F2: Show ContestWinner Popup");
			GUILayout.PressButton("Toggle Cheat Mode");
			Frames(1);
			Assert.Equal(0, User.UserGem);
			// The box date minus the current server time (start time plus time since return) must
			// be 3.9 to 4 hours, which allows for the time passed since the press.
			Assert.InRange((User.NextMysteryBoxDate - EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn)).TotalHours, 3.9, 4);
			Assert.NotNull(Shown<ContestWinnerPanelViewModel>());
			Assert.False(User.IsCheating);
		}
	
		[Fact]
		public void TheContestTabNeedsTheNetworkAndIsClosedToAConfirmedCheater()
		{
			Enter();
			// Reachability is restored in finally, so the rest of the test has a network even if
			// an assertion fails.
			Application.internetReachability = NetworkReachability.NotReachable;
			try
			{
				Menu.TabCommand.Execute(3);
				Assert.Equal("Network Problem", OpenAlert().Title);
				Assert.Equal(MainState.Normal, Menu.CurrentState);
			}
			finally
			{
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}
			OpenAlert().Confirm();
			Game.IsConfirmedCheat = true;
			// The order tab is opened first, so the test can check that the refused contest tab
			// also closes it.
			Menu.TabCommand.Execute(0);
			Menu.TabCommand.Execute(3);
			Assert.Equal("Not Available", OpenAlert().Title);
			Assert.False(Game.IsOrderTabOpen);
			OpenAlert().Confirm();
			Menu.ShowProfileCommand.Execute(null);
			Assert.Equal("Not Available", OpenAlert().Title);
			// The refusals queue no popup.
			Assert.Equal(0, Game.QueuePopupService.QueueCount);
		}

		[Fact]
		public void ThePopupChainSkipsAResultWithoutDataAndALevelUpAlreadyShown()
		{
			Enter();
			// Two Levelup entries are queued to check that the second is not shown after the first
			// closes; the ContestResult entry has no data and is skipped.
			foreach (var popup in new[] { QueuePopupService.QueuePopupState.ContestResult, QueuePopupService.QueuePopupState.Levelup,
				QueuePopupService.QueuePopupState.Levelup, QueuePopupService.QueuePopupState.SalesReport })
				Game.QueuePopupService.EnqueuePopupState(popup);
			StateService.Instance.GoToPopupState();
			Assert.Null(Shown<ContestResultPanelViewModel>());
			Shown<LevelUpPanelViewModel>().CloseCommand.Execute(null);
			Assert.Null(Shown<LevelUpPanelViewModel>());
			Shown<SalesReportPanelViewModel>().CloseCommand.Execute(null);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
		}

		[Fact]
		public void TheBackButtonLeavesATabThenClosesTheChatThenHidesTheSlotBar()
		{
			Enter();
			Menu.TabCommand.Execute(0);
			// The first back press leaves the order tab and returns to Normal.
			Menu.AndroidBack();
			Assert.Equal(MainState.Normal, Menu.CurrentState);
			Game.StatusBarViewModel.IsOpenChat = true;
			Menu.SlotPanel.IsShow = true;
			// With the chat open, a back press closes only the chat; the next press hides the slot
			// bar.
			Menu.AndroidBack();
			Assert.False(Game.StatusBarViewModel.IsOpenChat);
			Assert.True(Menu.SlotPanel.IsShow);
			Menu.AndroidBack();
			Assert.False(Menu.SlotPanel.IsShow);
		}
	}
}
