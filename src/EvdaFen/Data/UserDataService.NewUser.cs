/*
 * Seeds the local database for a player starting fresh. PrepopulateDataForNewUser sets starting
 * coins, gems and keys from the level 1 config, with extras for test group B, and saves them
 * before building level slots. It then creates user boutique 1 from boutique 1's defaults, places
 * that boutique's default furniture while counting each piece into the furniture inventory, and
 * gives character 1 with its default worn items.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Data;
using System.ComponentModel;

using UnityEngine;
using EvdaFen;
using EvdaFen.Data;
using SQLite;
using OurMallGame.Models.DB;
	public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
	{
		private bool filterByLevel(Character x)
		{
			// With UserLevel 3, a customer with SpawnLevel 3 passes and one with SpawnLevel 4 does
			// not; any other CharacterType fails whatever the level.
			return UserData.UserLevel >= x.SpawnLevel && (x.CharacterType == "customer" || x.CharacterType == "unique customer");
		}
		
		private void PrepopulateDataForNewUser()
		{
			Expression<Func<BoutiqueDefaultFurniture, bool>> boutiqueWhereExpression = x 
				=> (x.BoutiqueId == 1);
			
			// Create the initial userdata and initial level of 1 with starting gems & coins
			var firstLevelConfig = GetLevelConfig(1);
			
			//if use user test group B
			if(GameController.Instance.ABTestService.IsABTestEnable(ABTestGroup.NUXInitCoin)
			   && GameController.Instance.ABTestService.GetUserTestGroup(ABTestGroup.NUXInitCoin).Equals("B"))
			{
				// Group B starts with the level reward plus 7000, e.g. a RewardCoin of 500 gives
				// 7500; everyone else gets the reward alone.
				UserData.UserCoin = firstLevelConfig.RewardCoin+7000;
			}
			else
			{
				UserData.UserCoin = firstLevelConfig.RewardCoin;	
			}
			
			if(GameController.Instance.ABTestService.IsABTestEnable(ABTestGroup.NuxInitGem)
			   && GameController.Instance.ABTestService.GetUserTestGroup(ABTestGroup.NuxInitGem).Equals("B"))
			{
				// Same rule for gems: group B adds 95 to RewardGem.
				UserData.UserGem = firstLevelConfig.RewardGem+95;
			}
			else
			{
				UserData.UserGem = firstLevelConfig.RewardGem;
			}
			
			// Set the starting keys
			UserData.UserKey = INIT_KEY;
			UserData.UserMaxKey = BASE_MAX_KEY;
			
			// Save changes
			UserData.Save();
			
			// Create user slots for the first level
			CreateUserSlotsByLevel(UserData.UserLevel);
			
			// Setup the initial user slots
			SetupInitialUserSlots();
			
			// Create the first boutique
			var boutiqueId = 1;
			var firstBoutique = GetBoutique(boutiqueId);
			if(firstBoutique == null)
				Debug.Log("firstBoutique");
			var firstUserBoutique = new UserBoutique()
			{
				UserBoutiqueId		=	1, // Since we only expect one user - set the userboutiqueid to 1 to make it easy
				BoutiqueId			=	boutiqueId,
				BoutiqueLevel		=	1,
				FloorTileIdGrid		=	firstBoutique.DefaultFloorTileIdGrid,
				WallpaperIdGrid		=	firstBoutique.DefaultWallpaperIdGrid,
				RackCapacity		=	firstBoutique.StartingCapacity,
				TableCapacity		=	firstBoutique.StartingCapacity
				
			};
			firstUserBoutique.Create();
			// Racks and tables both start at StartingCapacity, so a StartingCapacity of 4 records
			// a total of 8.
			UserStatLogger.TotalRackTablesCapacity = firstUserBoutique.RackCapacity + firstUserBoutique.TableCapacity;
			
			var boutiqueDefaultFurnitures = Connection.Table<BoutiqueDefaultFurniture>()
				.Where(boutiqueWhereExpression).ToList();
			
			// Each default piece is placed in the boutique and also counted in inventory; if two
			// defaults share a FurnitureId, the first creates an inventory row with Quantity 1 and
			// the second finds it and raises it to 2.
			foreach(var df in boutiqueDefaultFurnitures) {
				Expression<Func<UserFurnitureInventory, bool>> userFurnitureInventoryWhereExpression = x 
					=> (x.FurnitureId == df.FurnitureId);

				var uf = new UserFurniture()
				{
					FurnitureId			=	df.FurnitureId,
					PositionX			=	df.PositionX,
					PositionZ			=	df.PositionZ,
					RotationY			=	df.RotationY,
					FurnitureColorId	=	df.FurnitureColorId,	
					UserBoutiqueId		=	df.BoutiqueId,
				};
				uf.Create();
				
				var userFurnitureInventory = Connection.Table<UserFurnitureInventory>()
					.Where(userFurnitureInventoryWhereExpression).FirstOrDefault();
				if (userFurnitureInventory == null) {
					var ufi = new UserFurnitureInventory()
					{
						FurnitureId		=	df.FurnitureId,
						Quantity		=	1
					};
					ufi.Create();	
				}
				else {
					userFurnitureInventory.Quantity++;
					userFurnitureInventory.Save();	
				}
			}
			
			// Give the first character
			var character = GetCharacter(1);
			// Set the user character
			var userCharacter = new UserCharacter()
				{
					CharacterId		=	character.CharacterId
				};
			userCharacter.Create();
			
			// Apply the deault items to the character/avatar
			var itemList = GetItemListForCharacter(character.CharacterId);
			// Each worn item points at userCharacter.UserCharacterId as it stands after Create, so
			// these saves must come after that call.
			foreach(Item item in itemList)
			{
                #pragma warning disable 0219
                (new UserCharacterWornItem() {
					UserCharacterId		=	userCharacter.UserCharacterId,
					ItemId				=	item.ItemId
				}).Save();
                #pragma warning restore 0219
			}
		}
	}
