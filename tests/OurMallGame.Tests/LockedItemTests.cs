/*
 * Drives a started game through the alerts shown when a locked product, piece of furniture,
 * wallpaper, expression or pose is picked, and through loading boutique bundles and their
 * environment. EnterGame seeds extra catalogue rows, starts the content server and the game, and
 * waits for the main menu before the tests read GameController.Instance. LastAlert and Shown read
 * the MvvmCross user-interaction and view-dispatcher registrations to see what the game put on
 * screen. The shop test starts no game: it writes bundle descriptions into streaming assets and
 * loads them directly.
 */
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.IO;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class LockedItemTests : TestScene
	{
		/// <summary>
		/// Set by EnterGame or by the shop test; each test reads it only after one of those has
		/// run.
		/// </summary>
		private GameController game;

		/// <summary>
		/// The game entered; here item 106, in a deal, is also a reward of the second reward deal set,
		/// pose 2, the first collection's reward, is among its contents too, and expression 2 comes
		/// with the first deal.
		/// </summary>
		private GameServer EnterGame()
		{
			// The rows go into app.db before the game starts, so the game's catalogue load already
			// sees them, and the connection is closed before the game opens the file.
			using (var catalogue = new SQLite.SQLiteConnection(Path.Combine(Application.streamingAssetsPath, "app.db")))
			{
				catalogue.Execute("INSERT INTO reward_deal_set_content (reward_deal_set_content_id, reward_deal_set_id, content_type_name, content_id, quantity) VALUES (9, 20, 'item', 106, 1)");
				catalogue.Execute("INSERT INTO mystery_set_content (mystery_set_content_id, mystery_set_id, content_type_name, content_id) VALUES (9, 1, 'pose', 2)");
				catalogue.Execute("INSERT INTO special_deal_content (special_deal_content_id, content_type, content_deal_id, special_deal_id, unlock_type, unlock_id, quantity) VALUES (9, 0, 1, 1, 'expression', 2, 1)");
			}
			// The server is returned to the caller's using block, which disposes it when the test
			// ends.
			var server = ServerContent.Start(RunFolder);
			StartGame();
			// Waiting for the main menu lets GameController.Instance and its services settle
			// before the test reads them.
			Until(Program.MainMenuShown);
			game = GameController.Instance;
			return server;
		}

		private static Alert LastAlert()
		{
			// Returns the most recently opened alert, or null when none is open. Each assertion on
			// alert text relies on the newest alert being the one just triggered.
			return ((MvxUserInteraction)Mvx.Resolve<IMvxUserInteraction>()).OpenAlerts.LastOrDefault();
		}

		private static bool Shown<T>()
		{
			// True when any view model of type T is among those the dispatcher has shown.
			return ((MvxViewDispatcher)Mvx.Resolve<IMvxViewDispatcher>()).ShownViewModels.OfType<T>().Any();
		}

		[Fact]
		public void AHiddenItemTellsItsFirstUnlockSourceAndLeadsThere()
		{
			using (EnterGame())
			{
				var data = game.UserDataService;
				// Product 1 is not hidden, so the call returns false and opens no alert.
				Assert.False(game.ShowPopupWhenItemIsHidden(data.GetProduct(1)));

				// In a reward deal set and in a deal: the reward deal comes first.
				Assert.True(game.ShowPopupWhenItemIsHidden(data.GetProduct(6)));
				Assert.Equal("Star Hat is a reward of Loyalty Gifts. See the deal?", LastAlert().Message);
				// Confirming takes the player to the named source, which for a reward deal set is
				// the deal collector panel.
				LastAlert().Confirm();
				Until(() => Shown<DealCollectorPanelViewModel>());

				// Only a VIP level's: the VIP panel opens on that level, then its alert.
				Assert.True(game.ShowPopupWhenItemIsHidden(data.GetProduct(5)));
				// The VIP panel opens before the alert, so the test waits for it and then checks
				// that it opened on level 1, the level that unlocks product 5.
				Until(() => game.StatusBarViewModel.IsOpenVIPPanel);
				Assert.Equal(1, game.StatusBarViewModel.VIPPanelLevelConfig.VipLevel);
				Assert.Equal("Pearl Purse is part of VIP Bronze, unlocked at VIP level 1.", LastAlert().Message);
				LastAlert().Confirm();

				// This alert is titled VIP and leaves the panel with no level config, so the panel
				// no longer points at the level opened above.
				game.ShowPopupWhenNoItemInVIP();
				Assert.Equal("VIP", LastAlert().Title);
				Assert.Null(game.StatusBarViewModel.VIPPanelLevelConfig);
			}
		}

		[Fact]
		public void HiddenFurnitureAndPosesTellTheirDealOrCollection()
		{
			using (EnterGame())
			{
				var data = game.UserDataService;
				// Furniture 4 belongs to the Starter Pack deal. Cancel closes each alert without
				// navigating, so the next alert becomes the last one.
				Assert.True(game.ShowPopupWhenFurnitureIsHidden(data.GetFurniture(4)));
				Assert.Equal("Golden Rack comes with the Starter Pack deal. See the deal?", LastAlert().Message);
				LastAlert().Cancel();
				Assert.True(game.ShowPopupWhenWallpaperIsHidden(data.GetWallpaper(3)));
				Assert.Equal("Blue Tiles is part of the Starry Night collection. See the collection?", LastAlert().Message);
				LastAlert().Cancel();
				// The expression comes with a deal, and one alert tells it.
				Assert.True(game.ShowPopupWhenExpressionIsHidden(data.GetExpression(2)));
				// EnterGame seeded expression 2 as content of deal 1. A single open alert shows
				// that Cancel closed the earlier alerts and that the expression raises only one.
				Assert.Single(((MvxUserInteraction)Mvx.Resolve<IMvxUserInteraction>()).OpenAlerts);
				LastAlert().Cancel();

				// The pose is the reward of a collection the player has not opened.
				Assert.True(game.ShowPopupWhenPoseIsHidden(data.GetPose(2)));
				// EnterGame seeded pose 2 as mystery set content, and the alert reports it as the
				// collection's completion reward. Confirming opens the mystery panel.
				Assert.Equal("Wave is the reward for completing the Starry Night collection. See the collection?", LastAlert().Message);
				LastAlert().Confirm();
				Until(() => game.IsMysteryPanelShowing);
				// A null wallpaper returns false instead of showing an alert.
				Assert.False(game.ShowPopupWhenWallpaperIsHidden(null));
			}
		}

		private static void WriteShop(string name, string json)
		{
			// Writes the JSON into streaming assets under the bundle's file name, which is where
			// LoadShop finds it by name.
			ServerContent.Write(StoragePath.Instance.StreamingAssetsPath, name + ".assetbundle", json);
		}

		[Fact]
		public void ShopsLoadTheirLevelOrElseTheirBaseBundleAndTheEnvironmentShowsSnowOnlyForTheXmasBoutique()
		{
			// StoragePath must be instantiated before WriteShop, because WriteShop reads
			// StoragePath.Instance.
			StoragePath.Instantiate(EvdaFen.ApplicationDetails.CurrentDetails);
			WriteShop("Shop01", "{\"assets\":[{\"name\":\"Shop01\"}]}");
			WriteShop("Shop01_L02", "{\"assets\":[{\"name\":\"Shop01_L02\",\"components\":[\"ShopController\",\"ShopLight\"]}]}");
			WriteShop("Shop01_Environment", "{\"assets\":[{\"name\":\"Shop01_Environment\",\"children\":[{\"name\":\"EventEnvironment\"}]}]}");
			game = GameController.Instance;
			game.ExpandBoutiqueFeature = true;

			// Shop 1 at level 2 loads the Shop01_L02 bundle. The game records that bundle's
			// ShopController as its own and enables its ShopLight.
			GameObject shop = game.LoadShop(1, 2);
			Assert.Equal("Shop01_L02", shop.name);
			Assert.Same(shop.GetComponent<ShopController>(), game.ShopController);
			Assert.True(shop.GetComponent<ShopLight>().enabled);
			// There is no Shop01_L03 bundle, so level 3 falls back to the base Shop01 bundle.
			Assert.Equal("Shop01", game.LoadShop(1, 3).name);

			// The environment's EventEnvironment child is found. Snow stays off until
			// Boutique2018XmasId equals the shop id, 1, and the environment is loaded again.
			game.LoadShopEnvironment(1);
			Assert.NotNull(game.EventEnvironment);
			Assert.False(game.SnowEffect.gameObject.activeSelf);
			game.Boutique2018XmasId = 1;
			game.LoadShopEnvironment(1);
			Assert.True(game.SnowEffect.gameObject.activeSelf);
		}

		/// <summary>
		/// An empty behaviour named in the Shop01_L02 components list, so the test can check that
		/// loading enables it.
		/// </summary>
		public class ShopLight : MonoBehaviour
		{
		}
	}
}
