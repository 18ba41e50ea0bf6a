/*
 * Each test starts a ServerContent server in the run folder, lets the scene start the game, waits
 * for the main menu and then drives the GameController's UserDataService through one area: save
 * repair, catalogue, characters, unlocks, currencies, furniture, boutiques, the game clock,
 * rewards, deals, quests, the mystery box and daily specials. The server is disposed by each
 * test's using block. Entering the game stores the service in a field. After a relaunch it must be
 * fetched again from GameController.
 */
using System;
using System.Linq;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>
	/// The one UserDataService as the game uses it: the game is entered on the catalogue made from
	/// app.sql and the save the first launch creates, then the service's jobs are run.
	/// </summary>
	public class UserDataTests : TestScene
	{
		/// <summary>
		/// Set by EnterGame. It must be fetched again after Relaunch, because the relaunched
		/// scene's GameController supplies the service.
		/// </summary>
		private UserDataService data;

		/// <summary>
		/// The server starts before StartGame so the launch can reach it. Until then waits for the
		/// main menu before the service is read. The caller owns the returned server and must
		/// dispose it.
		/// </summary>
		private GameServer EnterGame()
		{
			var server = ServerContent.Start(RunFolder);
			StartGame();
			Until(Program.MainMenuShown);
			data = GameController.Instance.UserDataService;
			return server;
		}

		[Fact]
		public void TheFirstLaunchFillsTheSaveAndALaterOneRepairsItsQuestsSlotsUnlocksAndTasks()
		{
			using (EnterGame())
			{
				Assert.True(data.IsInited);
				var user = data.UserData;
				// Starting wallet: 1000 coins, 20 gems, and 5 of 5 keys.
				Assert.Equal(new[] { 1000, 20, 5, 5 }, new[] { user.UserCoin, user.UserGem, user.UserKey, user.UserMaxKey });
				// Of the three starting slots, only slot 3 must be bought.
				Assert.Equal(new[] { false, false, true }, data.UserSlotList.OrderBy(x => x.SlotId).Select(x => x.RequiresPurchasing));
				Assert.Equal(3, data.GetUserFurnitureListByBoutiqueId(1).Count);
				Assert.Equal(2, data.GetUserFurnitureInventory(1).Quantity);
				var you = data.GetUserCharacterByCharacterId(1);
				Assert.Equal(new[] { 101, 102, 201 }, data.GetUserCharacterWornItemList(you).Select(x => x.ItemId).OrderBy(x => x));
				// The customers of the player's level come unlocked, Leo deactivated as the catalogue says.
				Assert.Equal(new[] { 2, 3 }, data.UserUnlockCharacterDict.Keys.OrderBy(x => x));
				Assert.Equal((int)CharacterUnlockState.Deactivated, data.getUserUnlockCharacterByUnlockId(3).State);

				var eventQuest = data.GetUserQuestTable().First(x => x.QuestId == 2301);
				// Marking the event quest outdated, adding an outdated quest 6225 and clearing the
				// event-23 flag lets the next launch run those quest repairs again.
				eventQuest.State = "outdated";
				eventQuest.Save();
				new UserQuest { QuestId = 6225, State = "outdated" }.Save();
				UserConfigService.Instance.SetBool("restarted_quest_event_first_included_finish23", false);
				// A slot holding a product gone from the catalogue, an unlock stamped in the future,
				// and no task left without assists.
				var slot = data.GetUserSlot(2);
				slot.ProductId = 999;
				slot.Save();
				data.AddUserUnlockItem("item", 101);
				var unlock = data.getUserUnlockItemByUnlockId("item", 101);
				// An unlock stamped five days in the future, which the launch should pull back.
				unlock.DressupLastUpdateGameTime = DateTime.UtcNow.AddDays(5);
				unlock.Save();
				foreach (var task in data.GetUserTaskTable().ToList())
				{
					task.SuccessAssistTaskCount = 3;
					task.Save();
				}
				// Kept to check that the relaunch does not change the device id.
				string device = user.DeviceId;
				Relaunch();
				Until(Program.MainMenuShown);
				data = GameController.Instance.UserDataService;
				// The repairs are checked only after WaitThreadInit3 returns.
				data.WaitThreadInit3();
				// The product gone from the catalogue is cleared to 0, and the future stamp is
				// brought back to now or earlier.
				Assert.Equal(0, data.GetUserSlot(2).ProductId);
				Assert.True(data.getUserUnlockItemByUnlockId("item", 101).DressupLastUpdateGameTime <= DateTime.UtcNow);
				Assert.All(data.GetUserTaskTable().ToList(), x => Assert.Equal(0, x.SuccessAssistTaskCount));
				Assert.Equal(device, data.UserData.DeviceId);
				// Both run their full length again from now (the event quest, having no task, is done at once).
				var quests = data.GetUserQuestTable().ToDictionary(x => x.QuestId);
				Assert.Equal("new_quest", quests[6225].State);
				foreach (int id in new[] { 2301, 6225 })
					Assert.InRange((quests[id].EndTime - DateTime.UtcNow).TotalHours, 47, 49);
			}
		}

		[Fact]
		public void TheCatalogueListsProductsByBrandAndCategoryWithTheirItemsTagsThumbnailsAndNames()
		{
			using (EnterGame())
			{
				// A brand's products: by their items' brand, its shop products (category 70) and its beauty ones.
				Assert.Equal(new[] { 1, 3, 6, 7 }, data.GetProductListByBrand(1).Select(x => x.ProductId).OrderBy(x => x));
				Assert.Equal(new[] { 1, 3 }, data.GetProductListByCategory(1).Select(x => x.ProductId));
				// Customizations of category 13 are listed by their own ids.
				Assert.Equal(new[] { 1, 3 }, data.GetYouCustomizationListByCategory(13).Select(x => x.YouCustomizationId));
				Assert.Equal(4, data.GetProductByItemId(104).ProductId);
				Assert.Equal(2, data.GetYouCustomizationByItemId(202).YouCustomizationId);
				Assert.Equal(new[] { 5 }, data.VipShopProductList.Values.Select(x => x.ProductId));
				Assert.True(data.IsAccessory(6) && data.IsBagOrPurse(9) && data.IsPurse(9) && !data.IsPurse(6));
				// The keys are compared without sorting, so the order is part of what is checked.
				Assert.Equal(new[] { 1, 2, 20, 6, 9, 13, 19, 30, 48, 49 }, data.CategoryList.Keys);
				Assert.Equal("VIP Atelier", data.GetBrand(3).DisplayName);
				Assert.Equal("elegant", data.GetAssetTagList(StyleTag.ObjectTypeEnum.Product, 3).Single().DisplayName);
				// Each tag is followed by a space, including the last one.
				Assert.Equal("#White #Blue ", data.GetColorTagNames(1, 9, 2));
				Assert.Equal("#Light_Blue #Elegant #New ", data.GenerateFullTagMessage(data.GetItem(103)));
				Assert.Equal(3, data.GetItemUiDisplayTag(data.GetProduct(3), false));
				Assert.Equal("Images/2x/Props/1.png", data.GetThumbnail(UnlockTypeEnum.Prop, 1));
				// Product 4 holds item 104, as GetProductByItemId showed, so its thumbnail is the
				// item's image.
				Assert.Equal("Images/2x/Items/104.png", data.GetDressupObjectThumbnail(data.GetProduct(4), false));
				// Not downloaded yet: no thumbnail.
				Assert.Null(data.GetProductThumbnail(4));
				Assert.Equal(new[] { "Rose Lipstick", "Leather Bag", "Marble", "Wink" }, new[] {
					data.DisplayName(UnlockTypeEnum.Item, 202), data.DisplayName(UnlockTypeEnum.Item, 104),
					data.DisplayName(UnlockTypeEnum.FloorTile, 2), data.DisplayName(UnlockTypeEnum.Expression, 2) });
			}
		}

		[Fact]
		public void CharactersWearTheirItemsAndThePlayersOutfitPoseExpressionAndMannequinsAreSaved()
		{
			using (EnterGame())
			{
				// A customer never carries a face shape.
				Assert.Equal(new[] { 101 }, data.GetItemListForCharacter(2).Select(x => x.ItemId));
				// An unknown character gives an empty list, not null.
				Assert.Empty(data.GetItemListForCharacter(99));
				Assert.Equal(2, data.GetCharacterByName("mia").CharacterId);
				Assert.Contains(data.GetRandomCustomerName(), new[] { "Mia", "Leo", "Ava" });
				Assert.Equal(4, data.GetMaxCharacter());

				var you = data.GetUserCharacterByCharacterId(1);
				Assert.Equal("You", you.Character.DisplayName);
				// Saving replaces the outfit: the starting 101, 102 and 201 become 101 and 103.
				data.SaveUserCharacterWornItems(you, new[] { data.GetItem(101), data.GetItem(103) });
				Assert.Equal(new[] { 101, 103 }, data.GetUserCharacterWornItemList(you).Select(x => x.ItemId).OrderBy(x => x));
				Assert.True(data.RemoveUserWornItem(103));
				// A second removal finds nothing and returns false.
				Assert.False(data.RemoveUserWornItem(103));

				// Pose 2 and then pose 1 leave only pose 1 equipped.
				data.SaveUserCharacterPose(you, data.GetPose(2));
				data.SaveUserCharacterPose(you, data.GetPose(1));
				data.SaveUserCharacterExpression(you, data.GetExpression(2));
				Assert.Equal(1, data.GetUserCharacterEquippedPose(you).PoseId);
				Assert.Single(data.GetUserCharacterEquipped(you, UnlockTypeEnum.Pose));
				Assert.Equal(2, data.GetUserCharacterEquippedExpression(you).ExpressionId);

				var mannequin = new UserFurniture { FurnitureId = 3, UserBoutiqueId = 1, Furniture = data.GetFurniture(3) };
				// Buying mannequin furniture 3 gives it two mannequin settings.
				data.BuyFurniture(mannequin);
				Assert.Equal(2, data.GetMannequinSettingList(3).Count);
				data.SaveUserMannequinWornItems(mannequin, new[] { data.GetItem(101), data.GetItem(102) });
				// The second save replaces the first set; the two are not merged.
				data.SaveUserMannequinWornItems(mannequin, new[] { data.GetItem(102), data.GetItem(103) });
				Assert.Equal(new[] { 102, 103 }, data.GetUserMannequinWornItemList(mannequin.UserFurnitureId).Select(x => x.ItemId).OrderBy(x => x));
				data.RemoveFurniture(mannequin);
				// Removing the mannequin also clears its worn items.
				Assert.Empty(data.GetUserMannequinWornItemList(mannequin.UserFurnitureId));
			}
		}

		[Fact]
		public void ItemsAndCharactersAreUnlockedCheckedAndRemovedWithTheirCostsAndTheShopsLockLevels()
		{
			using (EnterGame())
			{
				var blouse = data.GetProduct(3);
				Assert.True(data.IsLocked(blouse));
				Assert.False(data.IsLocked(data.GetProduct(1)));
				// Product 5 is the VIP shop product, so it starts locked.
				Assert.True(data.IsLocked(data.GetProduct(5)));
				data.AddUserUnlockItem(blouse);
				Assert.False(data.IsLocked(blouse));
				Assert.NotNull(data.getUserUnlockItemByUnlockId(blouse));
				// Removing item 103 locks product 3 again, so the product is unlocked through its
				// item id.
				data.RemoveUserUnlockedItem("item", 103);
				Assert.True(data.IsLocked(blouse));
				// "sticker" is not an unlock type this accepts, so nothing is added.
				Assert.False(data.AddUserUnlockItem("sticker", 1));

				Assert.True(data.AddUserUnlockCharacter(4));
				Assert.Equal((int)CharacterUnlockState.Active, data.getUserUnlockCharacterByUnlockId(4).State);
				data.RemoveUserUnlockedCharacter(4);
				Assert.False(data.HasUserUnlockCharacter(4));

				// Two levels early: 15 + ceil(200 * 2 / 60) + the product's 5 design gems.
				bool gems;
				// ceil(400 / 60) is 7, so 15 + 7 + 5 gives 27, paid in gems.
				Assert.Equal(27, data.GetUnlockItemCost(blouse, out gems));
				Assert.True(gems);
				// Customization 2 costs 150 coins, not gems.
				Assert.Equal(150, data.GetUnlockItemCost(data.GetYouCustomization(2), out gems));
				Assert.False(gems);
				Assert.Equal(35, data.GetUnlockItemCost(data.GetYouCustomization(3), out gems));
				Assert.Equal(19, data.GetUnlockItemCost(data.GetPose(2), out gems));
				Assert.Equal(3, data.GetUnlockItemCost(data.GetExpression(2), out gems));
				Assert.Equal(27, data.GetUnlockItemCost(GameController.Instance.WallpaperService.GetOmgWallpaper(2), out gems));

				// In key order, only the third furniture type needs level 2.
				Assert.Equal(new[] { 1, 1, 2, 1, 1 }, data.GetFurnitureTypeMinLevelRequirementDict().OrderBy(x => x.Key).Select(x => x.Value));
				var categories = data.GetProductCategoryMinLevelRequirementDict();
				Assert.Equal(new[] { 1, 2, 6, 9, 13, 19, 20, 30 }, categories.Keys.OrderBy(x => x));
				// Category 6 needs level 2.
				Assert.Equal(2, categories[6]);
			}
		}

		[Fact]
		public void CurrenciesKeysTicketsXpLevelUpsAndVipPointsWithTheirRewardsPerksAndGifts()
		{
			using (EnterGame())
			{
				var user = data.UserData;
				int profit = data.UserStatLogger.TotalProfitCoins;
				data.EarnCoin(100);
				data.BuyCoin(50);
				// 1000 + 100 + 50 coins, yet profit grows by 100 only, so bought coins do not
				// count as profit.
				Assert.Equal(1150, user.UserCoin);
				Assert.Equal(profit + 100, data.UserStatLogger.TotalProfitCoins);
				data.SpendGem(20);
				// All 20 starting gems are spent.
				Assert.False(data.CanSpendGem(1));
				data.EarnKey(3);
				// Earning 3 keys from 5 stays capped at the maximum of 5, and spending 7 stops at
				// 0.
				Assert.Equal(5, user.UserKey);
				data.SpendKey(7);
				Assert.Equal(0, user.UserKey);
				data.EarnTicket(2);
				data.SpendTicket(5);
				// Spending 5 tickets after earning 2 ends at 0.
				Assert.Equal(0, user.UserTicket);

				int reached = 0;
				data.OnLevelUpAction += level => reached = level;
				data.EarnXp(120);
				// 120 XP reaches level 2 with 20 XP left. The level-up pays 200 coins (1150 to
				// 1350) and 2 gems, fires OnLevelUpAction and opens slot 4.
				Assert.Equal(new[] { 2, 20, 1350, 2 }, new[] { user.UserLevel, user.UserXp, user.UserCoin, user.UserGem });
				Assert.Equal(2, reached);
				Assert.NotNull(data.GetUserSlot(4));
				// Past the last configured level the XP stays at its requirement.
				data.EarnXp(10000);
				// Level 5 keeps 1500 XP, and coins reach 2550.
				Assert.Equal(new[] { 5, 1500, 2550 }, new[] { user.UserLevel, user.UserXp, user.UserCoin });

				// Two VIP levels at once: the first level's gifts come too, once.
				data.EarnVIP_Pt(400);
				// The VIP gifts raise the key maximum from 5 to 7, unlock item 105 and add one
				// mannequin.
				Assert.Equal(2, user.UserVIP_Level);
				Assert.Equal(7, user.UserMaxKey);
				Assert.True(data.HasUserUnlockItem("item", 105));
				Assert.Equal(1, data.GetUserFurnitureInventory(3).Quantity);
				Assert.Equal(2, UserConfigService.Instance.GetInt(UserConfigKey.VIPContentLevel));
				// Negative points neither lower the VIP level nor take back its gifts.
				data.EarnVIP_Pt(-400);
				Assert.Equal(2, user.UserVIP_Level);
				Assert.Equal(1, data.GetUserFurnitureInventory(3).Quantity);
				// At VIP 1, an order time of 60 becomes 54, an IAP bonus of 100 becomes 110, and
				// an assist cap of 5 becomes 6.
				Assert.Equal(new[] { 54, 110, 6 }, new[] { data.getVipOrderTime(1, 60), data.getVipIapBonus(1, 100), data.getVipAssistCap(1, 5) });
				// 5000 points still map to level 2, the highest configured here.
				Assert.Equal(2, data.GetVIP_LevelConfigByPoint(5000).VipLevel);
			}
		}

		[Fact]
		public void FurnitureWallpapersAndFloorTilesAreOwnedPlacedCountedAndPriced()
		{
			using (EnterGame())
			{
				bool gems;
				// Two racks owned: 100 coins raised by 1.5 for each, and once more for the next.
				Assert.Equal(337, data.GetFurniturePrice(1, out gems));
				Assert.False(gems);
				// Furniture 4 is priced in gems.
				Assert.Equal(10, data.GetFurniturePrice(4, out gems));
				Assert.True(gems);
				Assert.Equal(337, data.GetFurnitureReward(data.GetFurniture(1)).TotalCoinCost);

				var table = new UserFurniture { FurnitureId = 2, UserBoutiqueId = 1, Furniture = data.GetFurniture(2) };
				// Buying the table raises its inventory and its count on the map to 2, and caches
				// the same object by its new id.
				data.BuyFurniture(table);
				Assert.Equal(2, data.GetUserFurnitureInventory(2).Quantity);
				Assert.Equal(2, data.GetFurnitureCountOnMap(2));
				Assert.Same(table, data.GetUserFurniture(table.UserFurnitureId));
				// Taken back, it stays owned.
				data.RemoveFurniture(table);
				// The list is back to its three starting pieces.
				Assert.Equal(3, data.GetUserFurnitureListByBoutiqueId(1).Count);
				Assert.Equal(2, data.GetUserFurnitureInventory(2).Quantity);

				// At its cap of two the mannequin sells for gems.
				Assert.Equal(200, data.GetFurniturePrice(3, out gems));
				data.IncrementUserFurnitureInventory(3);
				data.IncrementUserFurnitureInventory(3);
				// Two increments bring the inventory to its cap, and the price switches to 20
				// gems.
				Assert.Equal(20, data.GetFurniturePrice(3, out gems));
				Assert.True(gems);
				// The rack's limit at this level is two.
				Assert.Equal(2, data.GetFurnitureLevelLimit(data.GetFurniture(1)).MaxQty);
				Assert.Equal(new[] { "Oak", "White" }, data.GetFurniture(1).FurnitureColorList.Select(x => x.DisplayName));

				Assert.Equal(new[] { 1, 2 }, data.GetWallpaperTableByBoutiqueId(1).Select(x => x.WallpaperId));
				Assert.Equal(new[] { 1, 2 }, data.GetFloorTileListByBoutiqueId(1).Select(x => x.FloorTileId));
				Assert.Equal(0, data.GetUserFloorTileInventory(2).Quantity);
				Assert.False(data.HasUserUnlockItem(data.GetWallpaper(2)));
				// Wallpaper is unlocked by its type string and id, and then shows as unlocked by
				// its object.
				data.AddUserUnlockItem("wallpaper", 2);
				Assert.True(data.HasUserUnlockItem(data.GetWallpaper(2)));
			}
		}

		[Fact]
		public void BoutiquesOpenAndExpandAndSlotsTakeOrdersThatAreRushedAndSold()
		{
			using (EnterGame())
			{
				int capacity = data.UserStatLogger.TotalRackTablesCapacity;
				data.CreateUserBoutique(2);
				// The second call adds nothing: capacity grows by 3 racks and 3 tables once, not
				// twice.
				data.CreateUserBoutique(2);
				var seaside = data.GetUserBoutiqueByBoutiqueId(2);
				Assert.Equal(new[] { 3, 3 }, new[] { seaside.RackCapacity, seaside.TableCapacity });
				// The new boutique's four wallpaper cells all hold wallpaper 3.
				Assert.Equal("3,3,3,3", seaside.WallpaperIdGrid);
				Assert.Equal(capacity + 6, data.UserStatLogger.TotalRackTablesCapacity);

				// One level-up makes level 3 the next level. The explicit call to level 3 leaves
				// no further level.
				data.BoutiqueLevelUp(1);
				Assert.Equal(3, data.GetNextLevelBoutiqueByBoutiqueId(1).BoutiqueLevel);
				Assert.False(data.HasExpandBoutiqueUnlocked(data.GetNextLevelBoutiqueByBoutiqueId(1)));
				data.BoutiqueLevelUp(1, 3);
				Assert.False(data.HasNextExpandBoutiqueLevel(1));
				Assert.Null(data.GetExpandBoutique(2, 2));
				// Slot 5 belongs to the boutique created above.
				Assert.Equal(2, data.GetBoutiqueBySlotId(5).BoutiqueId);

				var slot = data.GetUserSlot(1);
				data.AddAsset(slot, data.GetProduct(1));
				Assert.Equal(SlotState.IsFilled, slot.SlotState);
				// Product 1 takes 60 s and costs 3 gems to rush. After 30 s are taken off, it
				// costs 1.
				Assert.Equal(60f, data.GetSlotRemainingTime(slot));
				Assert.Equal(3, data.RushSlotGemCost(slot));
				data.SpeedUpSlot(slot, 30);
				Assert.Equal(1, data.RushSlotGemCost(slot));
				data.RushSlot(slot);
				Assert.Equal(SlotState.IsReady, slot.SlotState);
				Assert.False(data.HasStockedBefore(1));
				// Recording the first stock time marks product 1 as both stocked and designed.
				data.UpdateFirstStockTime(1);
				Assert.True(data.HasStockedBefore(1) && data.HasUserDesignedProduct(1));
				data.RemoveAsset(slot);
				Assert.Equal(SlotState.Empty, slot.SlotState);

				var locked = data.GetUserSlot(3);
				Assert.Equal(SlotState.RequiresPurchasing, locked.SlotState);
				int bought = data.UserStatLogger.SlotsBoutique1;
				data.UnlockSlot(locked);
				Assert.Equal(SlotState.Empty, locked.SlotState);
				// Unlocking slot 3 adds to boutique 1's slot count.
				Assert.Equal(bought + 1, data.UserStatLogger.SlotsBoutique1);
				// 30 s costs 1, 60 s costs 5, and a huge time is capped at 999.
				Assert.Equal(new[] { 1, 5, 999 }, new[] { data.GetQuickSellCost(30), data.GetQuickSellCost(60), data.GetQuickSellCost(100000) });
			}
		}

		[Fact]
		public void TheGameClockSpawnsCustomersSellsOnlineRunsBoostersAndCatchesUpOffline()
		{
			using (EnterGame())
			{
				var game = GameController.Instance;
				// With the automatic tick off, only these explicit GameTick calls move the clock.
				game.EnableGameTick(false);
				// Whole seconds give exact tick times to compare against.
				float now = (float)Math.Ceiling(data.GameTime);
				// A customer each 15 s at level 1 (4 a minute).
				data.GameTick(now + 20);
				int customers = game.CharacterService.CustomerCount;
				// The count from the tick at 20 s holds at 34 s and grows by one at 36 s, so the
				// next spawn falls between them.
				data.GameTick(now + 34);
				Assert.Equal(customers, game.CharacterService.CustomerCount);
				data.GameTick(now + 36);
				Assert.Equal(customers + 1, game.CharacterService.CustomerCount);

				// A rack stocked with 40 sales an hour sells two pieces in the 180 s of an online sale.
				var rack = data.GetUserFurnitureListByBoutiqueId(1).First();
				rack.ProductId = 1;
				rack.StockQuantity = 10;
				data.GetProduct(1).CustomersPerHour = 40;
				int coins = data.UserData.UserCoin;
				data.GameTick(now + 200);
				// 40 sales an hour over 180 s is 2 pieces, and coins grow by 40, or 20 a piece.
				Assert.Equal(8, rack.StockQuantity);
				Assert.Equal(coins + 40, data.UserData.UserCoin);

				data.AddTipsBoosterTime(60);
				data.AddTipsBoosterTime(30);
				data.AddSoldOutBoosterTime(20);
				data.GameTick(now + 210);
				// Tips time adds up to 90 s and sold-out time to 20 s. After 10 s they stand at 80
				// and 10.
				Assert.Equal(new[] { 80, 10 }, new[] { data.TipsBoosterRemainTime, data.SoldOutBoosterRemainTime });
				// The tips booster's stored end is the tick at 200 s plus 90 s.
				Assert.Equal(now + 290, UserConfigService.Instance.GetFloat(UserConfigKey.TipsBoosterTime), 3);

				var slot = data.GetUserSlot(1);
				data.AddAsset(slot, data.GetProduct(2));
				// A 500 s offline catch-up finishes the stocked slot and records 500 as the
				// offline time.
				data.OfflineGameCalculations(now + 1000, 500);
				Assert.Equal(SlotState.IsReady, slot.SlotState);
				Assert.Equal(500f, UserConfigService.Instance.GetFloat(UserConfigKey.user_boutique_offline));
				data.SaveGameTime();
				// SaveGameTime writes the clock into the UserData row.
				Assert.Equal(now + 1000, data.Connection.Table<UserData>().First().GameTime, 3);
			}
		}

		[Fact]
		public void AssistsRewardMysteryPicksRefillTicketsCoolDownAndDailySpecialsAreDiscounted()
		{
			using (EnterGame())
			{
				var shopper = new OurMallGame.Services.OmgCharacter(data, data.GetCharacter(2), 1, Root.transform) { AssistMode = data.GetOccasion(1) };
				// At level 1 a shopper's coins run up to 10 + 80 / 60; the other rewards round to their floor of 1.
				Assert.InRange(data.assistCoinsBonus(shopper), 1, 11);
				Assert.Equal(new[] { 1, 1 }, new[] { data.assistGemBonus(shopper), data.GetTicketFromAssist(shopper) });
				shopper.AssistTask = true;
				// A shopper on an assist task gets only 1 coin.
				Assert.Equal(1, data.assistCoinsBonus(shopper));

				// The server start time must be ready before picks are refilled against it.
				Until(() => EvdaFen.GameTime.IsStartGameServerTimeReady);
				var today = EvdaFen.GameTime.StartGameServerTime;
				data.RefillMysteryPicks(true);
				bool weekend = today.DayOfWeek == DayOfWeek.Saturday || today.DayOfWeek == DayOfWeek.Sunday;
				// Refilling gives 3 picks on a weekday and 5 on a weekend.
				Assert.Equal(weekend ? 5 : 3, data.UserData.MysteryBoxPick);
				var now = today.AddSeconds(EvdaFen.GameTime.TimeSinceReturn);
				// The next box is due four hours after the current server time.
				Assert.InRange((data.UserData.NextMysteryBoxDate - now).TotalHours, 3.99, 4.01);

				Assert.Equal(1, data.GetTicketFromCleanup());
				// The cleanup ticket is given once, then withheld until its next date, 48 to 120
				// hours away.
				Assert.Equal(0, data.GetTicketFromCleanup());
				Assert.InRange((data.UserData.NextCleanupTicketDate - DateTime.UtcNow).TotalHours, 47.9, 120);
				Assert.InRange(data.GetTicketFromSpendGem(), 1, 2);
				// The gem-spending ticket gives 1 or 2 once, then 0.
				Assert.Equal(0, data.GetTicketFromSpendGem());
				GameController.Instance.IsMysteryLocked = true;
				// With the mystery box locked, voting gives no ticket.
				Assert.Equal(0, data.GetTicketFromVote());

				// The four items a level-1 player could buy and does not own are today's specials.
				data.DailySpecialItems = null;
				// Reading after the null assignment draws again and stores today's date under
				// LastSaleItemDate.
				Assert.Equal(new[] { 101, 102, 201, 202 }, data.DailySpecialItems.Keys.OrderBy(x => x));
				Assert.True(data.IsDailyOnSaleItem(data.GetProduct(2)));
				Assert.Equal(today.ToString("yyyyMMdd"), UserConfigService.Instance.GetString(UserConfigKey.LastSaleItemDate));
				Assert.InRange(data.DailySpecialTimeRemaining.TotalHours, 0, 24);
				float discount = data.GetDiscountPercent(data.GetProduct(2));
				Assert.InRange(discount, 0.1f, 0.7f);
				// The cost is 100 reduced by the discount and rounded. A product that is not on
				// sale costs 0.
				Assert.Equal((int)Math.Round(100 * (1 - discount)), data.GetDailySpecialCost(data.GetProduct(2), 100));
				Assert.Equal(0, data.GetDailySpecialCost(data.GetProduct(1), 100));
			}
		}

		[Fact]
		public void SpecialDealsAndRewardDealSetsAreLookedUpAndUnlockTheirContents()
		{
			using (EnterGame())
			{
				// Deal 1 holds an item and then furniture, in that order.
				Assert.Equal(new[] { "item", "furniture" }, data.GetSpecialDealContent(1).Select(x => x.UnlockType));
				Assert.Equal(2, data.GetSpecialDealContentBySku("deal.summer_sale").Single().UnlockId);
				// An unknown SKU gives null, not an empty list.
				Assert.Null(data.GetSpecialDealContentBySku("deal.none"));
				Assert.True(data.IsSpecialDealOrVIPItem(UnlockTypeEnum.Item, 105));
				Assert.False(data.IsSpecialDealOrVIPItem(UnlockTypeEnum.Item, 101));

				data.UnlockSpecialDealContents("deal.starter_pack");
				data.UnlockSpecialDealContents(1);
				// Both deals together bring coins to 11000 and gems to 120.
				Assert.Equal(new[] { 11000, 120 }, new[] { data.UserData.UserCoin, data.UserData.UserGem });
				Assert.True(data.HasUserUnlockItem("item", 106));
				Assert.Equal(4, data.GetUserFurnitureInventory(4).Quantity);
				// Deal 1 counts two purchases after these calls.
				Assert.Equal(2, data.GetUserSpecialDeal(1).BoughtQty);
				// A bought deal's missing contents come back.
				data.RemoveUserUnlockedItem("item", 106);
				data.CheckAndUnlockSpecialDealItems();
				Assert.True(data.HasUserUnlockItem("item", 106));

				Assert.Equal(20, data.GetRewardDealSet(UnlockTypeEnum.FloorTile, 2).RewardDealSetId);
				var first = data.GetNextRewardDeal();
				// Reward deal sets come in order: 10 first, then 20, then none.
				Assert.Equal(10, first.RewardDealSetId);
				data.UnlockRewardDealContents(first);
				Assert.True(data.HasUserUnlockItem("item", 103));
				Assert.Equal(2, data.GetUserFurnitureInventory(2).Quantity);
				data.UnlockRewardDealContents(data.GetNextRewardDeal());
				Assert.True(data.HasUserUnlockItem("floor_tile", 2));
				Assert.Null(data.GetNextRewardDeal());
			}
		}

		[Fact]
		public void QuestsTasksEventsContestsConfigsAndTheDatabaseAccessLog()
		{
			using (EnterGame())
			{
				Assert.Equal("First Order", data.GetQuest(1).Title);
				Assert.False(data.HasQuest(99));
				Assert.Equal(2, data.GetTask(2).QuestId);
				Assert.Equal(new[] { 801 }, data.GetQuestsByQuestEvent(8).Select(x => x.QuestId));
				Assert.Equal("Summer Event", data.GetQuestEvent(23).DisplayName);
				Assert.Equal("Summer Garden Party", data.GetContest(1).Title);
				// General config values are returned as strings.
				Assert.Equal("3", data.GetGeneralConfigValue(GeneralConfigType.MysteryBoxPickPerPeriodBase));

				var config = UserConfigService.Instance;
				config.SetInt("count", 7);
				config.SetFloat("ratio", 0.25f);
				config.SetBool("seen", true);
				config.SetArrayList("ids", new System.Collections.ArrayList { 4, 5 });
				Assert.Equal(7, config.GetInt("count"));
				Assert.Equal(0.25f, config.GetFloat("ratio"));
				Assert.True(config.GetBool("seen"));
				// Array list values come back as strings, and the raw user config value of "count"
				// is "7".
				Assert.Equal(new object[] { "4", "5" }, config.GetArrayList("ids").ToArray());
				Assert.Equal("7", data.GetUserConfigValue("count"));

				// While logging, table accesses are recorded and transactions wait for StopLog.
				data.StartLog();
				data.GetContestTable().Count();
				data.Connection.RunInTransaction(() => data.SetUserConfig("logged", "yes"));
				// Before StopLog the transaction's write is not visible yet.
				Assert.Equal(string.Empty, data.GetUserConfigValue("logged"));
				data.StopLog();
				Assert.Equal("yes", data.GetUserConfigValue("logged"));
				data.ListAccess();
				// ListAccess writes TableAccess.txt relative to the current directory.
				Assert.Contains("GetContestTable", System.IO.File.ReadAllText("TableAccess.txt"));
			}
		}

		[Fact]
		public void TheQuestRepairsRunOncePerEventOrQuestUnlessForced()
		{
			using (EnterGame())
			{
				var spring = data.GetUserQuestTable().First(x => x.QuestId == 801);
				spring.EndTime = DateTime.UtcNow.AddDays(-3);
				spring.Save();
				// The launch repaired event 8 already; forced, its finished quest runs 72 hours from now.
				Assert.False(data.UDS_HackRestartQuestEvent(8));
				Assert.True(data.UDS_HackRestartQuestEvent(8, true));
				spring = data.GetUserQuestTable().First(x => x.QuestId == 801);
				Assert.Equal("finished", spring.State);
				Assert.InRange((spring.EndTime - DateTime.UtcNow).TotalHours, 71, 73);

				// A duration quest not yet given is left for later; one given and running is only marked repaired.
				Assert.True(data.UDS_HackRestartQuestDuration(6364));
				var daily = new UserQuest { QuestId = 6364, State = "new_quest" };
				daily.Save();
				Assert.True(data.UDS_HackRestartQuestDuration(6364));
				daily.State = "outdated";
				daily.Save();
				// Once outdated, the quest is not repaired without force. Forcing makes it new
				// again for 24 hours.
				Assert.False(data.UDS_HackRestartQuestDuration(6364));
				Assert.True(data.UDS_HackRestartQuestDuration(6364, true));
				daily = data.GetUserQuestTable().First(x => x.QuestId == 6364);
				Assert.Equal("new_quest", daily.State);
				Assert.InRange((daily.EndTime - DateTime.UtcNow).TotalHours, 23, 25);
			}
		}

		[Fact]
		public void TheMysteryBoxStartsItsTimerThenRefillsAtThePeriodBoundaryAfterItsDate()
		{
			using (EnterGame())
			{
				bool checkedDate = false;
				data.CheckAndUpdateNextGachaDate(x => checkedDate = true);
				// The callback arrives during frames, so the test waits for it.
				Until(() => checkedDate);
				var now = EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn);
				Assert.InRange((data.UserData.NextMysteryBoxDate - now).TotalHours, 3.99, 4.01);
				int picks = data.UserData.MysteryBoxPick;
				Assert.True(picks >= 3);

				// Not due yet: nothing changes.
				data.UserData.MysteryBoxPick = 0;
				checkedDate = false;
				data.CheckAndUpdateNextGachaDate(x => checkedDate = true);
				Until(() => checkedDate);
				Assert.Equal(0, data.UserData.MysteryBoxPick);

				// Due 9.5 hours ago in 4-hour periods: the next boundary is 2.5 hours away.
				data.UserData.NextMysteryBoxDate = now.AddHours(-9.5);
				checkedDate = false;
				data.CheckAndUpdateNextGachaDate(x => checkedDate = true);
				Until(() => checkedDate);
				Assert.InRange((data.UserData.NextMysteryBoxDate - now).TotalHours, 2.49, 2.51);
				// 9.5 hours past due with 4-hour periods puts the next boundary at 12 - 9.5 = 2.5
				// hours, and the picks are refilled to the first amount.
				Assert.Equal(picks, data.UserData.MysteryBoxPick);
			}
		}

		[Fact]
		public void ADrawOfNewDailyItemsDatesTheExtraOnesAndTheDaysListIsKeptAndDatesExpire()
		{
			using (EnterGame())
			{
				Until(() => EvdaFen.GameTime.IsStartGameServerTimeReady);
				// At level 3 six items qualify: four are drawn, the two left are dated today.
				data.UserData.UserLevel = 3;
				// Clearing the saved list forces a fresh draw.
				UserConfigService.Instance.SetArrayList(UserConfigKey.LastSaleItemList, new System.Collections.ArrayList());
				data.RandomDailyNewItemIfNoItemToday = true;
				data.DailySpecialItems = null;
				var specials = data.DailySpecialItems.Values.ToList();
				Assert.Equal(new[] { 101, 102, 103, 104, 201, 202 }, specials.Select(x => x.GetItemId()).OrderBy(x => x));
				Assert.Equal(4, specials.Count(x => data.IsDailyOnSaleItem(x)));
				var dated = specials.Where(x => !data.IsDailyOnSaleItem(x)).ToList();
				Assert.All(dated, x => Assert.True(data.IsDailyItemForToday(x) && !data.IsOutDatedDailyTItem(x)));

				data.RandomDailyNewItemIfNoItemToday = false;
				data.DailySpecialItems = null;
				// Without the random flag, the same six items are rebuilt from what was saved.
				Assert.Equal(specials.Select(x => x.GetItemId()).OrderBy(x => x), data.DailySpecialItems.Keys.OrderBy(x => x));
				var product = data.GetProduct(1);
				product.DailyLimitedDate = DateTime.UtcNow.AddDays(-1);
				// A DailyLimitedDate of yesterday counts as outdated.
				Assert.True(data.IsOutDatedDailyTItem(product));
			}
		}

		[Fact]
		public void OwnedItemsAreOpenAndOthersWaitForTheirQuestEventMysterySetVipAndLevel()
		{
			using (EnterGame())
			{
				var shirt = data.GetProduct(1);
				// Quest 1 is done, quest 77 unknown.
				shirt.UnlockQuestId = 1;
				Assert.False(data.IsLocked(shirt));
				shirt.UnlockQuestId = 77;
				Assert.True(data.IsLocked(shirt));
				shirt.UnlockQuestId = 0;
				// Event 8 is running, event 9 is not.
				shirt.QuestEventId = 8;
				Assert.False(data.IsLocked(shirt));
				shirt.QuestEventId = 9;
				Assert.True(data.IsLocked(shirt));
				shirt.QuestEventId = 0;

				data.UserData.UserLevel = 5;
				var wavyHair = data.GetYouCustomization(3);
				// Level 5 alone does not open this customization; the unlock does.
				Assert.True(data.IsLocked(wavyHair));
				data.AddUserUnlockItem(wavyHair);
				Assert.False(data.IsLocked(wavyHair));
				shirt.MinVipLevel = 1;
				// A minimum VIP level locks the shirt until 100 VIP points raise the player's
				// level.
				Assert.True(data.IsLocked(shirt));
				data.EarnVIP_Pt(100);
				Assert.False(data.IsLocked(shirt));
			}
		}
	}
}
