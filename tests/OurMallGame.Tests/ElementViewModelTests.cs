/*
 * Drives the boutique's view models in the game scene: a shopper's popover bubble going from
 * asking to waiting to done, the rewards for assists, the bubble when the shopper leaves or the
 * boutique is busy, the furniture list tracking the furniture service, and the mystery panel's
 * tiles. Each test calls Enter first, and Until and Frames advance the scene between steps so the
 * view models catch up.
 */
using System.Collections.Generic;
using System.Linq;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>The view models of the boutique's shoppers, its furniture and the mystery panel's tiles.</summary>
	public class ElementViewModelTests : GameScene
	{
		/// <summary>A shopper comes in asking for assistance; her bubble as the view shows it.</summary>
		private static CharacterViewModel ShopperAskingForAssistance()
		{
			// Character 2 becomes a customer; NeedAssist is set after adding, and UpdateButton is
			// then what moves the bubble into the Assist state the tests start from.
			var shopper = Game.CharacterService.AddCustomer(Game.UserDataService.GetCharacter(2));
			shopper.NeedAssist = true;
			var bubble = Shown<CharacterListViewModel>().List.Single(x => x.Character == shopper);
			bubble.UpdateButton();
			return bubble;
		}

		[Fact]
		public void TheStaffAssistsAShopperWhoseBubbleAskedAndTheAssistsAreRewarded()
		{
			Enter();
			var bubble = ShopperAskingForAssistance();
			Assert.Equal(CharacterViewModel.PopoverState.Assist, bubble.State);
			Assert.Equal(Game.UserDataService.GetOccasionThumbnail(bubble.Character.AssistMode.OccasionId), bubble.AssistIconName);
			int gems = User.UserGem;
			// Tapping sends staff: the state turns Waiting with its text shown, then None once the
			// character is marked Assisted.
			bubble.ActionCommand.Execute(null);
			Assert.Equal(CharacterViewModel.PopoverState.Waiting, bubble.State);
			Assert.True(bubble.ShowText);
			Until(() => bubble.Character.Assisted);
			Assert.Equal(CharacterViewModel.PopoverState.None, bubble.State);
			Assert.True(bubble.Character.Assisted);
			// The first assist of the day offers gems.
			Assert.Equal(1, User.SuccessfulAssistCount);
			Assert.True(User.UserGem > gems);
			// The currency-collection view from the gem reward is closed so the second assist's
			// coin reward can be checked on its own.
			Shown<CollectCurrencyViewModel>().CloseCommand.Execute(null);

			int coins = User.UserCoin;
			bubble = ShopperAskingForAssistance();
			bubble.ActionCommand.Execute(null);
			Until(() => bubble.Character.Assisted);
			// The second assist pays coins: the balance grows by exactly TotalCoinGain, and that
			// gain must be positive so the equality cannot hold with zero.
			Assert.Equal(coins + bubble.ShowRewardRequest.TotalCoinGain, User.UserCoin);
			Assert.True(bubble.ShowRewardRequest.TotalCoinGain > 0);
		}

		[Fact]
		public void AShopperWhoLeftBeforeTheStaffCameCountsAsAssistedWithoutReward()
		{
			Enter();
			var bubble = ShopperAskingForAssistance();
			bubble.ActionCommand.Execute(null);
			// Removing the shopper while staff are on the way leads to an "Oops!" alert; the
			// bubble still ends in None and Assisted, but the successful-assist count stays 0.
			Game.CharacterService.RemoveCharacter(bubble.Character);
			Until(() => OpenAlert() != null);
			Assert.Equal("Oops!", OpenAlert().Title);
			Assert.Equal(CharacterViewModel.PopoverState.None, bubble.State);
			Assert.True(bubble.Character.Assisted);
			Assert.Equal(0, User.SuccessfulAssistCount);
		}

		[Fact]
		public void ABubbleIgnoresTapsWhileTheBoutiqueIsBusyAndAdviceIsGivenWithoutStaff()
		{
			Enter();
			var bubble = ShopperAskingForAssistance();
			// With menu tab 0 open the boutique is busy, so the tap is ignored and the bubble
			// stays in Assist.
			Menu.TabCommand.Execute(0);
			bubble.ActionCommand.Execute(null);
			Assert.Equal(CharacterViewModel.PopoverState.Assist, bubble.State);
			Menu.OnTapScreen();

			var shopper = Game.CharacterService.AddCustomer(Game.UserDataService.GetCharacter(2));
			// With NeedAssist cleared and NeedAdvice set the bubble shows Advice; advice is given
			// on the tap itself, with no waiting state and no text, and it still counts as one
			// successful assist.
			shopper.NeedAssist = false;
			shopper.NeedAdvice = true;
			var advice = Shown<CharacterListViewModel>().List.Single(x => x.Character == shopper);
			advice.UpdateButton();
			Assert.Equal(CharacterViewModel.PopoverState.Advice, advice.State);
			advice.ActionCommand.Execute(null);
			Assert.Equal(CharacterViewModel.PopoverState.None, advice.State);
			Assert.False(advice.ShowText);
			Assert.Equal(1, User.SuccessfulAssistCount);
		}

		[Fact]
		public void TheFurnitureListFollowsTheFurnitureServiceAndItsMode()
		{
			Enter();
			var list = Shown<FurnitureListViewModel>();
			// The list mirrors FurnitureService.FurnitureList item for item and in order.
			Assert.Equal(Game.FurnitureService.FurnitureList, list.List.Select(x => x.FurnitureNew));
			var rack = new UserFurniture { FurnitureId = 1, UserBoutiqueId = 1, Furniture = Game.UserDataService.GetFurniture(1) };
			// Buying and then placing a rack adds one object; after one frame it is the fourth and
			// last item, the same instance PlaceFurniture returned.
			Game.UserDataService.BuyFurniture(rack);
			var placed = Game.FurnitureService.PlaceFurniture(rack);
			Frames(1);
			Assert.Equal(4, list.List.Count);
			Assert.Same(placed, list.List.Last().FurnitureNew);
			Game.FurnitureService.RemoveFurniture(list.List.First().FurnitureNew);
			Frames(1);
			Assert.Equal(Game.FurnitureService.FurnitureList, list.List.Select(x => x.FurnitureNew));

			var changed = new List<string>();
			// Property names are recorded so the mode switch can be checked for a
			// CanDoNormalAction notice.
			list.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			Assert.True(list.CanDoNormalAction);
			// Tab 0 turns CanDoNormalAction off while the service's collection view mode stays
			// Normal.
			Menu.TabCommand.Execute(0);
			Assert.False(list.CanDoNormalAction);
			Assert.Contains("CanDoNormalAction", changed);
			Assert.Equal(FurnitureCollectionViewMode.Normal, Game.FurnitureService.FurnitureCollectionViewMode);
		}

		[Fact]
		public void AMysterySetTileShowsTheThumbnailOfDownloadedContentAndIsSelectedWhenOpened()
		{
			Enter();
			// The wavy hair's thumbnail has been downloaded, the blue tiles' not yet.
			ServerContent.Write(EvdaFen.IO.StoragePath.Instance.StreamingAssetsPath, "Images/2x/Items/203.png", "png");
			Menu.ShowMysteryPanel(1);
			var panel = Shown<MysteryPanelViewModel>();
			// Tile thumbnails follow downloaded files: the first tile's file exists, so it gets
			// its path; the second's does not, so it gets null.
			Assert.Equal(new[] { "Images/2x/Items/203.png", null }, panel.Contents.Select(x => x.Thumbnail));
			// Opening a tile, even one without a thumbnail, makes it the panel's selected content.
			panel.Contents[1].OnOpenCommand.Execute(null);
			Assert.Same(panel.Contents[1], panel.SelectedContent);
		}
	}
}
