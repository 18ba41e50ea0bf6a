/*
 * Runs the game from start-up against a content server started on the run folder, then waits until
 * the main menu shows or an alert opens, and checks the files, the save, the remote settings and
 * the statistics log. Each test sets up what it needs before StartGame: a packing list, an old
 * user.db, a configuration file or a changed bundle file. Most tests wrap the run in a using block
 * so the server is disposed when the test ends. LoggedCount and OpenAlert read services that are
 * resolved through MvvmCross.
 */
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using EvdaFen.Data;
using EvdaFen.IO;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class LaunchTests : TestScene
	{
		/// <summary>
		/// Matches by prefix, not by whole line, so "bundle_launch_stage stage=CheckForUpdate"
		/// counts that stage in any state. The disk-space test relies on this to show the stage
		/// never began.
		/// </summary>
		private static int LoggedCount(string line)
		{
			return Mvx.Resolve<StatisticsService>().LoggedEvents.Count(x => x.StartsWith(line));
		}

		[Fact]
		public void FirstLaunchReachesTheMainMenuAndTheNextReusesTheSaveAndChecksForUpdateAgain()
		{
			// The server must be running before StartGame, because the first launch fetches its
			// content from it.
			using (ServerContent.Start(RunFolder))
			{
				StartGame();
				Until(Program.MainMenuShown);
				Assert.True(File.Exists(StoragePath.Instance.GetStreamingAssetsPath("app.db")));
				Assert.True(File.Exists(StoragePath.Instance.GetStreamingAssetsPath("Animations/idle.txt")));
				var userData = GameController.Instance.UserDataService.UserData;
				Assert.Equal(1, userData.UserLevel);
				Assert.False(userData.IsFirstLaunch);
				// The coins are changed and saved, so the relaunch can show that it loaded this
				// save and did not create a new one.
				userData.UserCoin += 123;
				userData.Save();
				int coins = userData.UserCoin;
				// The first launch logs exactly one completed update check.
				Assert.Equal(1, LoggedCount("bundle_launch_stage stage=CheckForUpdate state=Complete"));
				// A catalogue left in the temporary folder replaces the working one on the next launch.
				File.Copy(StoragePath.Instance.GetStreamingAssetsPath("app.db"), StoragePath.Instance.GetTemporaryPath("app.db"));

				Relaunch();
				Until(Program.MainMenuShown);
				Assert.Equal(coins, GameController.Instance.UserDataService.UserData.UserCoin);
				Assert.Equal(1, LoggedCount("bundle_launch_stage stage=CheckForUpdate state=Complete"));
				// No InitialBundle stage entry is logged on the second launch, so the initial
				// bundle is not set up again.
				Assert.Equal(0, LoggedCount("bundle_launch_stage stage=InitialBundle"));
			}
		}

		private static Alert OpenAlert()
		{
			IMvxUserInteraction alerts;
			// TryResolve returns null instead of failing when the interaction service is not
			// registered yet. The cast to MvxUserInteraction is needed to read OpenAlerts, and the
			// first open alert is returned.
			return Mvx.TryResolve(out alerts) ? ((MvxUserInteraction)alerts).OpenAlerts.FirstOrDefault() : null;
		}

		[Fact]
		public void WithoutTheServerTheCheckForUpdateAlertsItsCodeAndRetriesUntilTheServerAnswers()
		{
			// The server-address setting points where nothing answers any more.
			ServerContent.Start(RunFolder).Dispose();
			StartGame();
			Until(() => OpenAlert() != null);
			Assert.Equal("Connection Failed", OpenAlert().Title);
			Assert.EndsWith("(Error 4001)", OpenAlert().Message);
			OpenAlert().Confirm();
			// Confirming the first alert brings back another alert with the same code, so the
			// check is retried instead of being dropped.
			Until(() => OpenAlert() != null);
			Assert.EndsWith("(Error 4001)", OpenAlert().Message);

			using (ServerContent.Start(RunFolder))
			{
				// The confirm goes through to the main menu only after a server answers again.
				OpenAlert().Confirm();
				Until(Program.MainMenuShown);
			}
		}

		[Fact]
		public void InitialBundlesShippedLargerThanTheFreeSpaceStopTheSetupWithTheDiskSpaceAlert()
		{
			// The app ships an initial bundle whose list says it needs far more than any disk holds.
			ServerContent.Write(Application.streamingAssetsPath, "initial-1.bun", "zip");
			// The size of 10^18 bytes in the list is what fails the free-space check; the bundle
			// file itself holds only the text "zip".
			ServerContent.Write(Application.streamingAssetsPath, ServerContent.PackingListFile, "{\"version_hash\": \"v1\", \"base_url\": \"\", "
				+ "\"files\": {\"initial-1.bun\": {\"size\": 1000000000000000000, \"md5\": \"m\", \"tags\": \"initial-bundle\", \"types\": \"initial\"}}}");
			using (ServerContent.Start(RunFolder))
			{
				StartGame();
				Until(() => OpenAlert() != null);
				Assert.Equal("Not Enough Space", OpenAlert().Title);
				Assert.EndsWith("(Error 3002)", OpenAlert().Message);
				// No CheckForUpdate entry in any state is logged, so the space check stops setup
				// before the update check starts.
				Assert.Equal(0, LoggedCount("bundle_launch_stage stage=CheckForUpdate"));
			}
		}

		[Fact]
		public void AnOldSaveIsRepairedByTheUpgradeOnEnteringTheGame()
		{
			// The old save is written where the game reads user.db (LocalData/SecureDocuments
			// under RunFolder), before the game starts.
			string userDb = Path.Combine(RunFolder, "LocalData", "SecureDocuments", "user.db");
			Directory.CreateDirectory(Path.GetDirectoryName(userDb));
			using (var save = new SQLite.SQLiteConnection(userDb))
			{
				save.CreateTable<UserData>();
				save.CreateTable<UserFurniture>();
				save.CreateTable<UserCharacterWornItem>();
				// These rows hold the old values the upgrade must rewrite: 1200 VIP points, a game
				// time of 12000000, a clean-up time 600 seconds after that, and worn item 1583.
				save.Insert(new UserData { IsFirstLaunch = false, UserVIP_Pt = 1200, GameTime = 12000000 });
				save.Insert(new UserFurniture { FurnitureId = 1, UserBoutiqueId = 99, NextCleanUpTime = 12000600 });
				save.Insert(new UserCharacterWornItem { UserCharacterId = 99, ItemId = 1583 });
			}
			using (ServerContent.Start(RunFolder))
			{
				StartGame();
				Until(Program.MainMenuShown);
			}
			var connection = GameController.Instance.UserDataService.Connection;
			// The expected values after the upgrade are 1500 points, a game time below 1000, a
			// clean-up time of 600 (12000600 − 12000000) and item 2885.
			Assert.Equal(1500, connection.Table<UserData>().First().UserVIP_Pt);
			Assert.True(connection.Table<UserData>().First().GameTime < 1000);
			Assert.Equal(600f, connection.Table<UserFurniture>().First().NextCleanUpTime);
			Assert.Equal(2885, connection.Table<UserCharacterWornItem>().First().ItemId);
		}

		[Fact]
		public void TheRemoteConfigurationSetsTheGameSwitchesAndTheABGroups()
		{
			// The configuration is written into the served folder before the start, so it is read
			// during launch.
			ServerContent.Write(Path.Combine(RunFolder, "server"), "configuration.json", "{"
				+ "\"general_setting\": {\"enable_contest_winner_item\": true, \"CustomerSpawnLimit\": 4},"
				+ "\"bundle_download_setting\": {\"enabled\": true, \"rollout\": 100, \"bundle_download_level\": 3},"
				+ "\"NUXInitCoin_setting\": {\"enabled\": true, \"group_a\": 0, \"group_b\": 100},"
				+ "\"daily_limited_config\": {\"enabled\": true, \"rollout_control\": 0},"
				+ "\"social\": {\"enabled\": true, \"is_maintain\": true, \"social_msg\": \"back soon\"}}");
			using (ServerContent.Start(RunFolder))
			{
				StartGame();
				Until(Program.MainMenuShown);
			}
			var game = GameController.Instance;
			Assert.True(game.EnableContestWinnerItem);
			Assert.True(game.UseCustomerSpawnLimit && game.CustomerSpawnLimit == 4);
			Assert.Equal(3, game.BundleDownloadLevel);
			// A rollout of 0 leaves every device out, so the daily special stays off.
			Assert.False(game.DailySpecialFeature);
			// With is_maintain true in the social block, both maintenance flags are expected to be
			// set.
			Assert.True(game.IsMaintain && game.IsChallengeMaintain);
			Assert.Equal("back soon", game.SocialMsg);
			// With group_a 0 and group_b 100, the device is expected to be in group B.
			Assert.Equal("B", game.ABTestService.GetUserTestGroup(ABTestGroup.NUXInitCoin));
			Assert.True(game.ABTestService.IsABTestEnable(ABTestGroup.NUXInitCoin));
			// NUXNewYou has no block in the configuration, so it stays disabled.
			Assert.False(game.ABTestService.IsABTestEnable(ABTestGroup.NUXNewYou));
		}

		/// <summary>
		/// Saves straight away, so the level is stored before the next launch.
		/// </summary>
		private static void SetLevel(int level)
		{
			var userData = GameController.Instance.UserDataService.UserData;
			userData.UserLevel = level;
			userData.Save();
		}

		[Fact]
		public void AHigherCloudBackupIsOfferedAndItsRestoreRedownloadsInRecoveryModeBeforeEnteringTheGame()
		{
			using (ServerContent.Start(RunFolder))
			{
				StartGame();
				Until(Program.MainMenuShown);
				SetLevel(5);
				// The next start zips the level-5 save and backs it up.
				Relaunch();
				// Showing the menu alone does not prove the backup is done, so the wait also
				// requires that latestData reports user_level 5.
				Until(() => Program.MainMenuShown() && StandardCloudBackupManager.latestData != null
					&& StandardCloudBackupManager.latestData["user_level"].ToString() == "5");
				// Lowering the local level to 2 makes the backed-up level 5 the higher one, which
				// brings up the restore offer on the next launch.
				SetLevel(2);

				Relaunch();
				Until(() => OpenAlert() != null);
				Assert.Equal("Restore Saved Game?", OpenAlert().Title);
				OpenAlert().Confirm();
				Until(Program.MainMenuShown);
				Assert.Equal(5, GameController.Instance.UserDataService.UserData.UserLevel);
				// RecoveryMode is off again once the restore is done and the menu shows.
				Assert.False(Preferences.Instance.GetBool("RecoveryMode"));
				Assert.Equal(1, LoggedCount("transfer_player_preferences"));
			}
		}

		[Fact]
		public void ALaterLaunchDownloadsTheOneInitialFileTheServerChangedAndEntersTheGame()
		{
			using (ServerContent.Start(RunFolder))
			{
				StartGame();
				Until(Program.MainMenuShown);
			}
			string content = Path.Combine(RunFolder, "server");
			// Only this one file under bundles/initial-1 changes in the served content.
			ServerContent.Write(content, "bundles/initial-1/Animations/run.txt", "sprint");
			using (var server = GameServer.Start(content))
			{
				// The new server's address goes in through the environment variable, so the
				// relaunch talks to this server.
				System.Environment.SetEnvironmentVariable(ServerAddress.Variable, server.BaseAddress);
				Relaunch();
				Until(Program.MainMenuShown);
				Assert.Equal("sprint", File.ReadAllText(StoragePath.Instance.GetStreamingAssetsPath("Animations/run.txt")));
			}
		}
	}
}
