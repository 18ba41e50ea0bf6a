/*
 * Runs the dress-up room through the game's own commands and checks both the view model and the
 * player's save. OpenStaff enters the game, unlocks any products passed in, switches to You's
 * dress-up state and waits for the grid before the test starts. Cell finds a grid cell by its
 * item's name, and Worn reads You's saved item ids sorted and comma-joined, so "101,102,201" is
 * her starting outfit. Gem and coin figures in the asserts follow from the player's 20 starting
 * gems and the catalogue's prices.
 */
using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>
	/// The dress-up room as the main menu opens it, on the catalogue's staff "You" (wearing her own
	/// white T-shirt, denim skirt and black hair), with the daily specials locked so prices stay plain.
	/// </summary>
	public class DressupTests : GameScene
	{
		private DressupViewModel Dressup
		{
			get { return Menu.DressupViewModel; }
		}

		private static StaffCharacter You
		{
			get { return Game.CharacterService.GetStaffByCharacterId(1); }
		}

		/// <summary>
		/// Each product id given is unlocked before the room opens, so its cell is built as owned.
		/// </summary>
		private DressupViewModel OpenStaff(params int[] ownedProducts)
		{
			Enter(game => game.IsDailySpecialLocked = true);
			foreach (int id in ownedProducts)
				Game.UserDataService.AddUserUnlockItem(Game.UserDataService.GetProduct(id));
			StateService.Instance.GoToFashionDressUpStaffState(You);
			Settle();
			return Dressup;
		}

		/// <summary>Waits for the grid's cells to show their worn and locked state.</summary>
		private void Settle()
		{
			Until(() => Dressup.DressupObjectList.All(x => !x.IsRefreshing));
		}

		private DressupElementViewModel Cell(string name)
		{
			// First throws when no cell has that name, so a wrong name fails the test at once.
			return Dressup.DressupObjectList.First(x => x.DressupObject.GetName() == name);
		}

		private static string Names(IEnumerable<IDressupObject> objects)
		{
			// Joined with commas and no spaces, matching the expected strings.
			return string.Join(",", objects.Select(x => x.GetName()));
		}

		/// <summary>The item ids You's save says she wears.</summary>
		private static string Worn()
		{
			var data = Game.UserDataService;
			// Sorted, so the expected strings do not depend on the order in which the save lists
			// items.
			return string.Join(",", data.GetUserCharacterWornItemList(data.GetUserCharacterByCharacterId(1)).Select(x => x.ItemId).OrderBy(x => x));
		}

		private static ContestRequirement Requirement(string label, int value)
		{
			// A FashionDressStaff requirement with one condition; for example,
			// Requirement("SpecificItem", 103) names the Silk Blouse's item id.
			return new ContestRequirement { RequirementType = "FashionDressStaff", Conditions = new List<ContestRequirementContent> { new ContestRequirementContent { Label = label, IntValue = value } } };
		}

		[Fact]
		public void TheRoomOpensForAStaffMemberAMannequinAndAContest()
		{
			var d = OpenStaff();
			Assert.Equal(DressupViewModel.DressupModeEnum.Staff, d.DressupMode);
			Assert.Equal("You", d.TitleBarText);
			Assert.Equal("DressupBg_Downtown", d.DressupBg);
			Assert.Equal("White T-shirt,Denim Skirt,Star Hat,Silk Blouse", Names(d.DressupObjects));
			Assert.True(Cell("White T-shirt").IsWearing && Cell("Star Hat").IsLocked);
			Assert.Equal(StatusBarViewModel.StatusBarType.Half, Game.StatusBarViewModel.CurrentStatusBarType);
			d.DoneCommand.Execute(null);
			Assert.Equal(MainState.Normal, Menu.CurrentState);

			// A mannequin is bought and placed first, so the dress-up event can name it by its
			// user furniture id.
			var mannequin = new UserFurniture { FurnitureId = 3, UserBoutiqueId = 1, Furniture = Game.UserDataService.GetFurniture(3) };
			Game.UserDataService.BuyFurniture(mannequin);
			Game.FurnitureService.PlaceFurniture(mannequin);
			Publish(new ChangeToDressUpStateParameter(ChangeToDressUpStateParameter.DressupSubState.Mannequin) { UserFurnitureId = mannequin.UserFurnitureId });
			Assert.Equal(DressupViewModel.DressupModeEnum.Mannequin, d.DressupMode);
			Assert.True(d.DisplayMannequin);
			Assert.Equal("Mannequin", d.TitleBarText);
			// Its white list allows tops and bottoms only.
			Assert.Equal("All,Tops,Bottoms", string.Join(",", d.CategoryList.Select(x => x.Name)));
			d.DoneCommand.Execute(null);
			Assert.False(d.DisplayMannequin);

			// The contest worked on, as a start takes it up again from the saved config.
			UserConfigService.Instance.SetInt("active_contest_id", 1);
			Game.ContestRequirementService.ResumeActiveBoutiqueContest();
			Publish(new ChangeToDressUpStateParameter(ChangeToDressUpStateParameter.DressupSubState.Contest) { Character = You, ContestId = 1, ShowContestTip = true });
			Assert.True(d.IsContest);
			Assert.Equal("Summer Garden Party", d.TitleBarText);
			Assert.Equal(1, d.ContestSubmissionCost);
			// The tip is waited for with Until, so it need not appear within the Publish call.
			Until(() => Shown<ContestTipViewModel>() != null);
			Assert.Equal("Summer Garden Party", Shown<ContestTipViewModel>().Parameter.Title);
			d.DoneCommand.Execute(null);
			// Leaving a contest dress-up goes back to the contest state rather than Normal.
			Assert.Equal(MainState.Contest, Menu.CurrentState);
		}

		[Fact]
		public void TheListsAreBrowsedByTabCategoryAndBrandFilteredByColourAndSorted()
		{
			var d = OpenStaff();
			// The Tops category narrows the Fashion list to the two tops.
			d.CategoryList.First(x => x.Name == "Tops").SelectCommand.Execute(null);
			Assert.Equal("White T-shirt,Silk Blouse", Names(d.DressupObjects));
			d.FilterButtonCommand.Execute(null);
			var filter = Shown<FilterViewModel>();
			Assert.Equal(FilterListType.Other, filter.ListType);
			// Colour tag 3 leaves only the Silk Blouse among the tops.
			filter.ToggleColorTagCommand.Execute(3);
			filter.ApplyCommand.Execute(null);
			Assert.True(d.FilterEnabled);
			Assert.Equal("Silk Blouse", Names(d.DressupObjects));
			// The saved filter is replaced by a fresh DRESS_UP one before other tabs are checked.
			Game.UserDataService.DressupFilterParm = new FilterParm(FilterParm.FilterTypeEnum.DRESS_UP);

			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.VipShop);
			Assert.Equal("Pearl Purse", Names(d.DressupObjects));
			// The VIP Shop tab sorts by VIP level, and the Brand tab by level.
			Assert.Equal(AssetSortOrder.VipLevelAscending, d.AssetSortOrder);
			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.Brand);
			Assert.Equal(AssetSortOrder.LevelAscending, d.AssetSortOrder);
			d.BrandList.First(x => x.Name == "Urban Thread").SelectCommand.Execute(null);
			Assert.Equal("Denim Skirt,Leather Bag", Names(d.DressupObjects));
			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.Look);
			Assert.Equal("Black Hair,Rose Lipstick,Wavy Hair", Names(d.DressupObjects));
		}

		[Fact]
		public void ALockedItemIsPreviewedOnTheCharacterUntilTheTabChanges()
		{
			var d = OpenStaff();
			var model = Game.CharacterService.DialogCharacters.Single(x => x.CharacterId == 1).EquipmentController;
			// Selecting a locked item puts it on the preview model and opens the locked popup,
			// while the save keeps the old outfit.
			Cell("Star Hat").SelectProductCommand.Execute(null);
			Assert.Contains(model.GetEquippedItems(), x => x.ItemId == 106);
			Assert.True(d.ShowItemLockedPopup && Cell("Star Hat").ShowUnlockButton);
			Assert.Equal("Star Hat", d.LockedItemDressupObject.GetName());
			Assert.Equal("101,102,201", Worn());

			// Changing tab takes the previewed hat off and clears the locked item.
			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.Brand);
			Assert.DoesNotContain(model.GetEquippedItems(), x => x.ItemId == 106);
			Assert.Null(d.LockedItemDressupObject);
		}

		[Fact]
		public void OwnedItemsArePutOnTakenOffRemovedAllAndUndone()
		{
			// Product 3 is the Silk Blouse, owned before the room opens.
			var d = OpenStaff(3);
			Cell("Silk Blouse").SelectProductCommand.Execute(null);
			// The blouse (103) replaces the T-shirt (101).
			Assert.Equal("102,103,201", Worn());
			// Waited on so that the cell shows the blouse as worn before the second select takes
			// it off.
			Settle();
			Cell("Silk Blouse").SelectProductCommand.Execute(null);
			// Her own T-shirt goes back on in place of the blouse.
			Assert.Equal("101,102,201", Worn());
			// PreviousWorn restores the outfit from before the last change.
			d.PreviousWornCommand.Execute(null);
			Assert.Equal("102,103,201", Worn());
			Settle();
			// Remove all goes back to her own clothes (101, 102, 201) rather than to nothing, and
			// undo brings the blouse back again.
			d.RemoveAllButtonCommand.Execute(null);
			Assert.Equal("101,102,201", Worn());
			d.PreviousWornCommand.Execute(null);
			Assert.Equal("102,103,201", Worn());
			Settle();
			Assert.True(Cell("Silk Blouse").IsWearing);
		}

		[Fact]
		public void ThePreviewCharacterShowsTheItemPutOnAndHerOwnAgainWhenItIsTakenOff()
		{
			OpenStaff(3);
			UnityEngine.Transform model = Game.CharacterService.DialogCharacters.Last().CharacterComponent.transform;
			Cell("Silk Blouse").SelectProductCommand.Execute(null);
			// Worn items show as child objects named Item_<id>, and the T-shirt's object is
			// removed once the blouse goes on.
			Assert.NotNull(model.Find("Item_103").GetComponent<EvdaFen.Efa.EfaRootComponent>());
			Assert.Null(model.Find("Item_101"));
			Settle();
			Cell("Silk Blouse").SelectProductCommand.Execute(null);
			Assert.NotNull(model.Find("Item_101").GetComponent<EvdaFen.Efa.EfaRootComponent>());
			Assert.Null(model.Find("Item_103"));
		}

		[Fact]
		public void LeavingSavesTheLookOnTheStaffInTheBoutique()
		{
			var d = OpenStaff(3);
			Cell("Silk Blouse").SelectProductCommand.Execute(null);
			d.DoneCommand.Execute(null);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
			Assert.False(Game.IsDressupTabOpen);
			Assert.Equal(new[] { 102, 103, 201 }, You.EquipmentController.GetEquippedItems().Select(x => x.ItemId).OrderBy(x => x));
			// Closing the room leaves no dialog characters behind.
			Assert.Empty(Game.CharacterService.DialogCharacters);

			// Relaunch gets the same setup as OpenStaff, and the worn list is read back from the
			// save after the restart.
			Relaunch(game => game.IsDailySpecialLocked = true);
			Assert.Equal("102,103,201", Worn());
		}

		[Fact]
		public void ALockedItemIsBoughtWithGemsOnceAShortfallHasOpenedTheStore()
		{
			var d = OpenStaff();
			// The blouse is two levels ahead: 15 + 7 + 5 gems, of the 20 the player has.
			Cell("Silk Blouse").SelectProductCommand.Execute(null);
			Cell("Silk Blouse").UnlockCommand.Execute(null);
			// 27 gems (15 + 7 + 5) is more than the 20 held, so the store opens asking for the
			// full 27 and nothing is spent.
			Assert.Equal(27, Shown<IapPanelViewModel>().Parameter.RequiredAmount);
			Assert.Equal(CurrencyType.CURRENCY_GEM, Shown<IapPanelViewModel>().Parameter.CurrencyType);
			Shown<IapPanelViewModel>().CloseCommand.Execute(null);
			Assert.Equal(20, User.UserGem);

			// With 40 gems the unlock goes through: 40 - 27 = 13.
			Game.UserDataService.EarnGem(20, TransactionPlace.NONE);
			Cell("Silk Blouse").UnlockCommand.Execute(null);
			Assert.Equal(13, User.UserGem);
			Assert.False(d.ShowItemLockedPopup);
			Assert.Equal("Silk Blouse", Shown<UnlockPopupViewModel>().Parameter.Name);
			Shown<UnlockPopupViewModel>().CloseCommand.Execute(null);
			// Put on once it is the player's.
			Assert.Equal("102,103,201", Worn());
		}

		[Fact]
		public void ADailySpecialIsChargedItsSalePriceOnceAheadOfOrWithinItsLevel()
		{
			var d = OpenStaff();
			var data = Game.UserDataService;
			var blouse = data.GetProduct(3);
			var hair = data.GetYouCustomizationByItemId(203);
			// Specials are switched on only after the room is open, and the daily list is set by
			// hand to the blouse and hair 203.
			Game.IsDailySpecialLocked = false;
			data.DailySpecialItems = new Dictionary<int, IDressupObject> { { 103, blouse }, { 203, hair } };
			// Two levels ahead the blouse costs 15 + 7 + 5 gems.
			Cell("Silk Blouse").SelectProductCommand.Execute(null);
			Cell("Silk Blouse").UnlockCommand.Execute(null);
			// The charge is the sale price that GetDailySpecialCost gives for the full 27-gem
			// price.
			Assert.Equal(20 - data.GetDailySpecialCost(blouse, 27), User.UserGem);
			Shown<UnlockPopupViewModel>().CloseCommand.Execute(null);

			// At its level the hair costs its 10 gems.
			User.UserLevel = 4;
			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.Look);
			Settle();
			// Gems are read after the blouse purchase, so only the hair's charge is measured.
			int gems = User.UserGem;
			Cell("Wavy Hair").UnlockCommand.Execute(null);
			Assert.Equal(gems - data.GetDailySpecialCost(hair, 10), User.UserGem);
		}

		[Fact]
		public void ProductsAreDesignedWithCoinsOrGemsAndThenPutOn()
		{
			OpenStaff();
			int coins = User.UserCoin;
			Cell("Denim Skirt").SelectProductCommand.Execute(null);
			Cell("Denim Skirt").UnlockCommand.Execute(null);
			// The skirt is paid in coins, 100 of them, and its popup offers to order the item.
			Assert.Equal(coins - 100, User.UserCoin);
			Assert.True(Game.UserDataService.HasUserUnlockItem(Game.UserDataService.GetProduct(2)));
			var popup = Shown<UnlockPopupViewModel>();
			Assert.True(popup.Parameter.CanOrderItem);
			popup.CloseCommand.Execute(null);

			Cell("Star Hat").SelectProductCommand.Execute(null);
			Cell("Star Hat").UnlockCommand.Execute(null);
			// The hat is paid in gems: 20 - 16 = 4.
			Assert.Equal(16, User.UserGem);
			Shown<UnlockPopupViewModel>().CloseCommand.Execute(null);
			// The hat (106) joins the starting outfit.
			Assert.Equal("101,102,106,201", Worn());
		}

		[Fact]
		public void AClubMemberSharesASnapshotOfTheLookWithTheClub()
		{
			var d = OpenStaff();
			// Without a club id, sharing produces no snapshot.
			d.ShareOutfitCommand.Execute(null);
			Frames(3);
			Assert.Null(d.SnapshotTex);

			// The profile's club id is static state, so finally sets it back to empty for the
			// tests that follow.
			DynamoDBService.MyUserProfile.club_id = "club-1";
			try
			{
				d.ShareOutfitCommand.Execute(null);
				Until(() => d.SnapshotTex != null);
				Assert.True(d.ForShareClub);
				d.ShareSnapshotCommand.Execute(null);
				Assert.True(d.AskForAdvice.Enabled);
				d.AskForAdvice.SendCommand.Execute(null);
				Assert.Null(d.SnapshotTex);
				Until(() => Game.StatusBarViewModel.LastSharedMessage != null);
				// The shared message starts with the look's text and two semicolons, followed by
				// an http address.
				Assert.StartsWith("Like this look?;;http", Game.StatusBarViewModel.LastSharedMessage);
			}
			finally
			{
				DynamoDBService.MyUserProfile.club_id = string.Empty;
			}
		}

		[Fact]
		public void TheContestRequirementShortcutJumpsToTheItemOrBrandInTheRoom()
		{
			Enter(game => game.IsDailySpecialLocked = true);
			Publish(new ChangeToDressUpStateParameter(ChangeToDressUpStateParameter.DressupSubState.Contest) { Character = You, ContestId = 1 });
			var d = Dressup;
			// A SpecificItem requirement for item 103 opens the Fashion tab on the Tops category.
			d.ContestIndicatorViewModel.GoCommand.Execute(Requirement("SpecificItem", 103));
			Assert.Equal(DressupViewModel.DressupTabEnum.Fashion, d.SelectedTab);
			Assert.Equal("Tops", d.SelectedElementViewModel.Name);
			// Not the player's yet: it is tried on with its unlock offered.
			Assert.Equal("Silk Blouse", d.LockedItemDressupObject.GetName());

			// A Brand requirement for brand 2 opens the Brand tab on the same two items that Urban
			// Thread lists.
			d.ContestIndicatorViewModel.GoCommand.Execute(Requirement("Brand", 2));
			Assert.Equal(DressupViewModel.DressupTabEnum.Brand, d.SelectedTab);
			Assert.Equal("Denim Skirt,Leather Bag", Names(d.DressupObjects));
		}
	
		[Fact]
		public void CategoriesAboveThePlayersLevelAreLockedAndTheVipShopWarnsBelowLevelThree()
		{
			var d = OpenStaff();
			d.CategoryList.First(x => x.Name == "Tops").SelectCommand.Execute(null);
			// Choosing the tab already shown keeps its list.
			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.Fashion);
			Assert.Equal("White T-shirt,Silk Blouse", Names(d.DressupObjects));

			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.Look);
			var bags = d.CategoryList.First(x => x.Name == "Bags");
			// Bags is locked behind level 2, and selecting it leaves the Look list unchanged.
			Assert.True(bags.IsLocked);
			Assert.Equal("Lv. 2", bags.LockText);
			Assert.False(d.CategoryList.First(x => x.Name == "Hair").IsLocked);
			bags.SelectCommand.Execute(null);
			Assert.Equal("Black Hair,Rose Lipstick,Wavy Hair", Names(d.DressupObjects));

			d.OnTabSelectedCommand.Execute((int)DressupViewModel.DressupTabEnum.VipShop);
			// Opening the VIP Shop shows an alert titled "VIP Shop", yet the tab is still selected
			// and its background shown.
			Assert.Equal("VIP Shop", OpenAlert().Title);
			Assert.Equal(DressupViewModel.DressupTabEnum.VipShop, d.SelectedTab);
			Assert.True(d.ShowVipShopDressupBg);
		}
	}
}
