using System.IO;
using System.Linq;
using EvdaFen.Efa;
using EvdaFen.Efa.Character;
using EvdaFen.IO;
using OurMallGame.Services;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>
	/// The characters' models as the game spawns them from the initial bundle's .efa packages: the
	/// staff "You" (white T-shirt, denim skirt, black hair) and the first shopper, Mia (white
	/// T-shirt, round face), who comes in at the start.
	/// </summary>
	public class CharacterModelTests : GameScene
	{
		private static CharacterComponent Rig(GameObject model)
		{
			return model.GetComponent<CharacterComponent>();
		}

		/// <summary>The name the clip of the animation asset is played under.</summary>
		private static string Clip(int animationAssetId)
		{
			return AssetEfaService.GetAnimationClipNameByPath(AssetEfaService.GetAnimationPath(animationAssetId), AnimLayers.All);
		}

		[Fact]
		public void AShopperComesInWithHerOwnBodyHeadAndItemsAndGivesThemBackWhenSheLeaves()
		{
			Enter();
			CharacterService characters = Game.CharacterService;
			OmgCharacter shopper = characters.CharacterList.Single(x => x.IsCustomer());
			StaffCharacter staff = characters.GetStaffByCharacterId(1);
			CharacterComponent rig = Rig(shopper.Model);
			Assert.Same(shopper.Model.transform, rig.Body.transform.parent);
			Assert.Same(shopper.Model.transform, rig.Head.transform.parent);
			Assert.NotSame(Rig(staff.Model).Body.MaterialComponents[0].Material, rig.Body.MaterialComponents[0].Material);
			EfaRootComponent shirt = shopper.Model.transform.Find("Item_101").GetComponent<EfaRootComponent>();
			Texture shirtTexture = shirt.GetComponent<MaterialPropertyBlockSetter>().TextureOverrides[0].Value;
			Texture2D bodyTexture = rig.Body.Textures[0];
			AnimationClip idle = rig.Animation.GetClip(Clip(30));
			Assert.True(rig.Animation[Clip(30)].enabled);

			// The staff wears the same shirt and plays the same clip: they go once both have left.
			characters.RemoveCharacter(staff);
			Assert.True(shirtTexture != null && idle != null);
			characters.RemoveCharacter(shopper);
			Frames(2);
			Assert.True(rig.Body == null && rig.Head == null && shirt == null);
			Assert.True(shirtTexture == null && bodyTexture == null && idle == null);
		}

		[Fact]
		public void ADressUpCharacterPlaysItsIdleClipAndAnActionGivesTheReplacedClipBack()
		{
			Enter();
			StateService.Instance.GoToFashionDressUpStaffState(Game.CharacterService.GetStaffByCharacterId(1));
			UnityEngine.Animation animation = Game.CharacterService.DialogCharacters.Last().CharacterComponent.Animation;
			AnimationClip idle = animation.GetClip(Clip(30));
			Assert.True(animation[Clip(30)].enabled && animation[Clip(633)].enabled);

			Game.CharacterService.DialogCharacters.Last().DoAction(AssetEfaService.GetAnimationPath(633), AssetEfaService.GetAnimationPath(31));
			Assert.True(animation[Clip(31)].enabled && animation[Clip(633)].enabled);
			Assert.False(animation[Clip(30)].enabled);
			// The boutique's characters play the idle clip too; once they leave, nothing holds it.
			foreach (OmgCharacter character in Game.CharacterService.CharacterList.ToList())
				Game.CharacterService.RemoveCharacter(character);
			Assert.True(idle == null);
		}

		[Fact]
		public void ACharacterWhoseItemIsNotDownloadedShowsWithoutItAndTheGameGoesOn()
		{
			Enter();
			File.Delete(StoragePath.Instance.GetStreamingAssetsPath("3DPackages/Materials/material.102.hd.pvretc1.efa"));
			DialogCharacter you = Game.CharacterService.CreateDialogCharacter(1, DialogCharacter.DialogPosition.Left);
			Transform model = you.CharacterComponent.transform;
			Assert.NotNull(model.Find("Item_101").GetComponent<EfaRootComponent>());
			Assert.Null(model.Find("Item_102"));
			Assert.Equal(2, you.EquipmentController.GetEquippedItems().Count(x => x.IsEfaAsset));
			Frames(5);
			Assert.Equal(MainState.Normal, Menu.CurrentState);
		}
	}
}
