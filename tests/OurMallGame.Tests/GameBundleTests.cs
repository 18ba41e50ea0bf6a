/*
 * Runs the game against a local GameServer serving a bundle catalogue, then checks how
 * OmgBundleUpdateService fetches bundles: by tag, by one missing file, in the prefetch order on
 * entry, and for items the player owns. Each test enters through EnterGame, which writes the
 * server content, points the game at the server through an environment variable and waits for the
 * main menu. The returned server is disposed by the test's using block.
 */
using System.IO;
using System.Linq;
using EvdaFen.IO;
using OurMallGame.Services;
using Xunit;

namespace OurMallGame.Tests
{
	public class GameBundleTests : TestScene
	{
		/// <summary>
		/// The game entered against a server whose bundles are the initial one, the seasonal one, the
		/// first contest's background, levels 1 and 5, item 101's files and an extra file.
		/// </summary>
		private GameServer EnterGame()
		{
			// Each bundle's files sit under bundles/ and the bundle name, at the same relative
			// path they take in streaming assets, which Downloaded checks.
			string content = Path.Combine(RunFolder, "server");
			ServerContent.Write(content, "bundles/initial-1/Animations/idle.txt", "idle");
			ServerContent.Write(content, "bundles/seasonal/Seasonal/banner.txt", "banner");
			ServerContent.Write(content, "bundles/contest-bg-1/Contests/1/background.txt", "background");
			ServerContent.Write(content, "bundles/level-1/Levels/1.txt", "level 1");
			ServerContent.Write(content, "bundles/level-5/Levels/5.txt", "level 5");
			ServerContent.Write(content, "bundles/item-101/3DPackages/Items/item.101.efa", "efa");
			ServerContent.Write(content, "bundles/item-101/Images/2x/Items/101.png", "png");
			ServerContent.Write(content, "bundles/extras/Extras/extra.txt", "extra");
			// bundles.json maps each bundle name to its tag and type: level-1 and level-5 are of
			// type level, initial-1 is initial, and the rest are common.
			ServerContent.Write(content, "bundles.json", "{\"initial-1\": {\"tags\": \"initial-bundle\", \"types\": \"initial\"},"
				+ "\"seasonal\": {\"tags\": \"seasonal\", \"types\": \"common\"}, \"contest-bg-1\": {\"tags\": \"contest-bg-1\", \"types\": \"common\"},"
				+ "\"level-1\": {\"tags\": \"level-1\", \"types\": \"level\"}, \"level-5\": {\"tags\": \"level-5\", \"types\": \"level\"},"
				+ "\"item-101\": {\"tags\": \"item-101\", \"types\": \"common\"}, \"extras\": {\"tags\": \"extras\", \"types\": \"common\"}}");
			ServerContent.Avatars(content);
			ServerContent.Write(content, "configuration.json", "{\"general_setting\": {\"FurnitureDownloadPath\": \"Furniture\"}}");
			var server = GameServer.Start(content);
			// The address goes into the ServerAddress.Variable environment variable before
			// StartGame, so the game reaches this server.
			System.Environment.SetEnvironmentVariable(ServerAddress.Variable, server.BaseAddress);
			StartGame();
			Until(Program.MainMenuShown);
			return server;
		}

		private static bool Downloaded(string file)
		{
			// A file counts as downloaded once it exists at its streaming-assets path.
			return File.Exists(StoragePath.Instance.GetStreamingAssetsPath(file));
		}

		[Fact]
		public void BundlesComeByTagAndByMissingFileAndTheLevelQueriesFollowThem()
		{
			using (EnterGame())
			{
				var bundles = GameController.Instance.OmgBundleUpdateService;
				// Level 3, which has no bundle in the catalogue, reports downloaded, while level 5
				// reports not downloaded until its tagged bundle arrives.
				Assert.True(bundles.IsLevelBundleDownloaded(3));
				Assert.False(bundles.IsLevelBundleDownloaded(5));
				bool done = false;
				bundles.DownloadBundleByTag("level-5", new NewBundleProgress { OnComplete = () => done = true });
				Until(() => done);
				Assert.True(Downloaded("Levels/5.txt"));
				Assert.True(bundles.IsLevelBundleDownloaded(5));

				// A single file can be fetched on its own; the call takes no completion callback,
				// so the test waits for the file to appear.
				bundles.DownloadMissingFile("Extras/extra.txt");
				Until(() => Downloaded("Extras/extra.txt"));
			}
		}

		[Fact]
		public void EnteringTheGamePrefetchesSeasonalThenContestThenLevelBundlesUpToThePlayersLevel()
		{
			using (EnterGame())
			{
				// The keys are bundle names ending in .bun, and the test reads their order as the
				// order in which the downloads were queued.
				var queued = GameController.Instance.OmgBundleUpdateService.NewBundleDownloadProgressDict;
				Until(() => Downloaded("Levels/1.txt") && Downloaded("Seasonal/banner.txt") && Downloaded("Contests/1/background.txt"));
				var order = queued.Keys.ToList();
				Assert.True(order.IndexOf("seasonal.bun") < order.IndexOf("contest-bg-1.bun"));
				Assert.True(order.IndexOf("contest-bg-1.bun") < order.IndexOf("level-1.bun"));
				// Prefetch stops at the player's level: level-5 is never queued, and its file
				// stays absent.
				Assert.DoesNotContain("level-5.bun", order);
				Assert.False(Downloaded("Levels/5.txt"));
			}
		}

		[Fact]
		public void OwnedItemsHaveTheirBundlesDownloadedAndThenExist()
		{
			using (EnterGame())
			{
				var userData = GameController.Instance.UserDataService;
				var item = userData.GetItem(101);
				var bundles = GameController.Instance.OmgBundleUpdateService;
				Assert.False(bundles.IsItemExist(item));
				// Unlocking item 101 makes it owned; CheckAndDownloadBundles_Threaded with 1 then
				// fetches its bundle and calls back when done, after which IsItemExist holds.
				userData.AddUserUnlockItem("item", item.ItemId);
				bool done = false;
				bundles.CheckAndDownloadBundles_Threaded(1, () => done = true);
				Until(() => done);
				Assert.True(bundles.IsItemExist(item));
			}
		}
	}
}
