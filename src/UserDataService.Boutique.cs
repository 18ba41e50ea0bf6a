/*
 * Gives the user-data service cached, lazily loaded access to boutique data in a SQLite database:
 * furniture and their colors, wallpapers, boutiques, display slots, inventory counts, first-order
 * records and the user row. Each list or dictionary property reads its table once on first access
 * and then keeps it in a private field, and the mutating methods persist a row through Create,
 * Save, Update or Remove while also changing the cached collection. Slots carry a derived
 * SlotState that is recomputed by UpdateSlotState after every change to ReceiveTime, ProductId or
 * RequiresPurchasing. Some actions also bump counters on UserStatLogger.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SQLite;
using UnityEngine;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using EvdaFen.Data;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityExtensions;
public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{

	#region Furnitures
	/// <summary>
	/// Loads all furniture once and attaches each item's colors from the cached FurnitureColorList.
	/// </summary>
	public IList<Furniture> FurnitureList
	{
		get
		{
			if (_FurnitureList == null)
			{
				_FurnitureList = new List<Furniture>(GetFurnitureTable());
				foreach (Furniture f in _FurnitureList)
				{
					f.FurnitureColorList = GetFurnitureColorList(f).ToList();
				}
			}
			return _FurnitureList;
		}
	}
	/// <summary>
	/// Builds its own collection from the table, separately from FurnitureList, and attaches color
	/// lists to the objects it got. ToDictionary throws if two rows share a FurnitureId.
	/// </summary>
	public IDictionary<int, Furniture> FurnitureDict
	{
		get
		{
			if (_FurnitureDict == null)
			{
				_FurnitureDict = GetFurnitureTable().ToDictionary(x => x.FurnitureId);
				foreach (Furniture f in _FurnitureDict.Values)
				{
					f.FurnitureColorList = GetFurnitureColorList(f).ToList();
				}
			}
			return _FurnitureDict;
		}
	}
	/// <summary>
	/// Queries the table directly each call, and this method doesn't set FurnitureColorList on the
	/// results.
	/// </summary>
	public  ITableQuery<Furniture> GetFurnitureByType(int furnitureTypeId)
	{
		return GetFurnitureTable().Where(x => x.FurnitureTypeId == furnitureTypeId);
	}

	/// <summary>
	/// Searches the cached UserFurnitureList, so it returns null for an id that is not loaded or
	/// added.
	/// </summary>
	public UserFurniture GetUserFurniture(int userFurnitureId)
	{
		return UserFurnitureList.FirstOrDefault(x => x.UserFurnitureId == userFurnitureId);
	}

	ITableQuery<UserFurniture> GetUserFurnitureTable()
	{
		return Connection.Table<UserFurniture>();
	}

	public List<UserFurniture> UserFurnitureList
	{
		get
		{
			if (_UserFurnitureList == null)
			{
				using (new UnityAutoProfiler("DB-UserFurnitureList",true))
				{
					// The lambda given to Do links each stored row to its Furniture and Product
					// definitions by id.
					_UserFurnitureList = new List<UserFurniture>(   GetUserFurnitureTable().Do(x =>
					   {
   						   x.Furniture = GetFurniture(x.FurnitureId);
						   x.Product = GetProduct(x.ProductId);
					  }));
				}
			}
			return _UserFurnitureList;
		}
	}

	public List<UserFurniture> GetUserFurnitureListByBoutiqueId(int BoutiqueId)
	{
		var result=UserFurnitureList.Where(x=> x.UserBoutiqueId==BoutiqueId).ToList();
		return result ;
	}

	/// <summary>
	/// Puts the whole price in one currency: a price of 50 with costsGems false gives coin cost 50
	/// and gem cost 0, and with costsGems true it gives gem cost 50 and coin cost 0.
	/// </summary>
	public Reward GetFurnitureReward(Furniture furniture)
	{
		bool costsGems;
		var price = GetFurniturePrice(furniture.FurnitureId, out costsGems);
		return new Reward
		{			
			BuyFurnitureCoinCost = !costsGems ? price : 0,
			BuyFurnitureGemCost = !costsGems ? 0 : price,
			BuyFurnitureXpGain = furniture.XpGain
		};
	}

	/// <summary>
	/// Raises the owned count for the furniture type before persisting and caching the placed
	/// instance. userFurniture.Furniture must already be set.
	/// </summary>
	public void BuyFurniture(UserFurniture userFurniture)
	{
		Furniture furniture = userFurniture.Furniture;
		
		IncrementUserFurnitureInventory(furniture.FurnitureId);
			
		AddFurniture(userFurniture);
	}

	public void AddFurniture(UserFurniture userFurniture)
	{
		// Persists the row first, and the Contains check keeps the same instance out of the cached
		// list twice.
		userFurniture.Create();
		if (!UserFurnitureList.Contains(userFurniture))
		{
			UserFurnitureList.Add(userFurniture);
		}
	}

	public void RemoveFurniture(UserFurniture userFurniture)
	{
		// Both ids are read before Remove, so the mannequin cleanup below can still use them after
		// the row is deleted.
		int userFurnitureId = userFurniture.UserFurnitureId;
		int furnitureId = userFurniture.FurnitureId;

		UserFurnitureList.Remove(userFurniture);
		userFurniture.Remove();

		Furniture furniture = GetFurniture(furnitureId);
		if (furniture != null)
		{
			// A mannequin's worn items are keyed by its UserFurnitureId and are deleted together
			// with it.
			if (furniture.FurnitureTypeId == (int)FurnitureTypeBdd.Mannequin)
			{
				List<UserMannequinWornItem> lstWornItem = GetUserMannequinWornItemList(userFurnitureId).ToList();
				foreach (UserMannequinWornItem e in lstWornItem)
				{
					e.Remove();
				}
			}
		}
	}
	#endregion

	#region Wallpapers

	public Wallpaper GetWallpaper(int wallpaperId)
	{
		return WallpaperList.FirstOrDefault (x => x.WallpaperId == wallpaperId);
	}

	public IList<Wallpaper> WallpaperList
	{
		get
		{
			if (_WallpaperList == null)
			{
				_WallpaperList = new List<Wallpaper>(GetWallpaperTable ());
			}
			return _WallpaperList;
		}
	}
		
	public ITableQuery<Wallpaper> GetWallpaperTable()
	{
		return Connection.Table<Wallpaper>();
	}

	/// <summary>
	/// Rows with BoutiqueId 0 are returned for every boutique, along with rows for the given
	/// boutique.
	/// </summary>
	public List<Wallpaper> GetWallpaperTableByBoutiqueId(int boutiqueId)
	{
		return GetWallpaperTable().Where(x=>x.BoutiqueId==0||x.BoutiqueId==boutiqueId).ToList();
	}

	/// <summary>
	/// Reads the table on every call, with no cache.
	/// </summary>
	public UserWallpaperInventory GetUserWallpaperInventory(int wallpaperId)
	{
		return GetUserWallpaperInventoryTable().FirstOrDefault(x => x.WallpaperId == wallpaperId);
	}

	public ITableQuery<UserWallpaperInventory> GetUserWallpaperInventoryTable()
	{
		return Connection.Table<UserWallpaperInventory>();
	}

	#endregion



	public Boutique GetBoutique(int boutiqueId)
	{
		return BoutiqueList.FirstOrDefault (x => x.BoutiqueId == boutiqueId);
	}

	public UserBoutique GetUserBoutiqueByBoutiqueId(int boutiqueId)
	{
		var userBoutique=UserBoutiqueList.FirstOrDefault (x => x.BoutiqueId == boutiqueId);
		return userBoutique;
	}

	/// <summary>
	/// Running this more than once for the same boutique does nothing after the first call. The new
	/// record starts at level 1 with the boutique's default floor and wallpaper grids.
	/// </summary>
	public void CreateUserBoutique(int boutiqueId)
	{
		if (GetUserBoutiqueByBoutiqueId (boutiqueId) != null) {
			return;
		}

		var boutique = GetBoutique (boutiqueId);
		var userBoutique = new UserBoutique {
			BoutiqueId = boutiqueId,
			BoutiqueLevel = 1,
			FloorTileIdGrid = boutique.DefaultFloorTileIdGrid,
			WallpaperIdGrid = boutique.DefaultWallpaperIdGrid,
			RackCapacity = boutique.StartingCapacity,
			TableCapacity = boutique.StartingCapacity
		};

		userBoutique.Create ();
		UserBoutiqueList.Add (userBoutique);
		// Adds both starting capacities to the total: a StartingCapacity of 3 adds 6.
		UserStatLogger.TotalRackTablesCapacity += userBoutique.RackCapacity + userBoutique.TableCapacity;
	}

	/// <summary>
	/// With to equal to 0 the level goes up by one, and any other value sets it directly.
	/// CreateUserBoutique must have run for this id, because the lookup result is used without a
	/// null check.
	/// </summary>
	public void BoutiqueLevelUp(int boutiqueId,int to=0)
	{
		var ub = GetUserBoutiqueByBoutiqueId(boutiqueId);
		//從save 讀進來的.
		if (to==0) {
			ub.BoutiqueLevel += 1;	
		} else {
			ub.BoutiqueLevel = to;
		}

		ub.Save();
	}



	public IList<Boutique> BoutiqueList
	{
		get
		{
			if (_BoutiqueList == null)
			{
				_BoutiqueList = new List<Boutique>(GetBoutiqueTable ());
			}
			return _BoutiqueList;
		}
	}

	public IList<UserBoutique> UserBoutiqueList
	{
		get
		{
			if (_UserBoutiqueList == null)
			{
				_UserBoutiqueList = new List<UserBoutique>(GetUserBoutiqueTable ());
			}
			return _UserBoutiqueList;
		}
	}

	public ITableQuery<Boutique> GetBoutiqueTable()
	{
		return Connection.Table<Boutique>();
	}

	public ITableQuery<UserBoutique> GetUserBoutiqueTable()
	{
		return Connection.Table<UserBoutique>();
	}

	#region FurnitureInventory
	/// <summary>
	/// Creates, persists and caches a zero-quantity row the first time an id is asked for, so later
	/// calls return that same object.
	/// </summary>
	public UserFurnitureInventory GetUserFurnitureInventory(int furnitureId)
	{
		if (!UserInventoryDictionary.ContainsKey(furnitureId))
		{
			UserFurnitureInventory userFurnitureInventory = new UserFurnitureInventory
			{
				FurnitureId = furnitureId,
				Quantity = 0
			};
			userFurnitureInventory.Create();

			UserInventoryDictionary.Add(furnitureId, userFurnitureInventory);
		}
		return UserInventoryDictionary[furnitureId];
	}

	public void IncrementUserFurnitureInventory(int furnitureId)
	{
		UserFurnitureInventory userFurnitureInventory = GetUserFurnitureInventory(furnitureId);
		// The quantity changes on the cached object and is written back at once with Save.
		userFurnitureInventory.Quantity++;
		userFurnitureInventory.Save();
	}

	ITableQuery<UserFurnitureInventory> GetUserFurnitureInventoryTable()
	{
		return Connection.Table<UserFurnitureInventory>();
	}

	Dictionary<int, UserFurnitureInventory> UserInventoryDictionary
	{
		get
		{
			if (_userInventoryDictionary == null)
			{
				// ToDictionary throws on a duplicate FurnitureId.
				_userInventoryDictionary = GetUserFurnitureInventoryTable().ToDictionary(x => x.FurnitureId);
			}
			return _userInventoryDictionary;
		}
	}
	#endregion

	#region Furnitures
	public IEnumerable<FurnitureColor> GetFurnitureColorList(Furniture furniture)
	{
		return FurnitureColorList.Where(x => x.FurnitureId == furniture.FurnitureId);
	}

	public ITableQuery<FurnitureColor> GetFurnitureColorTable()
	{
		return Connection.Table<FurnitureColor>();
	}

	public IList<FurnitureColor> FurnitureColorList
	{
		get
		{
			if (_FurnitureColorList == null)
			{
				_FurnitureColorList = new List<FurnitureColor>(GetFurnitureColorTable());
			}
			return _FurnitureColorList;
		}
	}

	public FurnitureColor GetFurnitureColor(int furnitureColorId)
	{
		return FurnitureColorList.FirstOrDefault(x => x.FurnitureColorId == furnitureColorId);
	}

	/// <summary>
	/// The default is the first color row for the furniture, in table order, or null if there is
	/// none.
	/// </summary>
	public FurnitureColor GetDefaultFurnitureColor(int furnitureId)
	{
		return FurnitureColorList.FirstOrDefault(x => x.FurnitureId == furnitureId);
	}
	#endregion

	#region Slot


	public Slot GetSlot(int slotId)
	{
		return SlotList.FirstOrDefault(x => x.SlotId == slotId);
	}

	public ITableQuery<Slot> GetSlotTable()
	{
		return Connection.Table<Slot>();
	}

	public IList<Slot> SlotList
	{
		get
		{
			if (_SlotList == null)
			{
				_SlotList = new List<Slot>(GetSlotTable());
			}
			return _SlotList;
		}
	}

	/// <summary>
	/// Selects slots by the user's current level from UserData.UserLevel.
	/// </summary>
	public void CreateUserSlotsByLevel(int level)
	{
		var ToSupplyList=SlotList.Where(x=>x.UnlockLevel<=UserData.UserLevel).ToList();
		foreach(var slot in ToSupplyList)
		{
			// A slot is locked if either cost is nonzero: gem 0 and coin 100 gives locked.
			bool isLocked=!(slot.UnlockGemCost==0&&slot.UnlockCoinCost==0);
			CreateUserSlot(slot.SlotId,isLocked);
		}
	}

	void CreateUserSlot(int slotId, bool isLocked)
	{
		// Slots that already exist are skipped, so repeated calls only add newly reachable slots.
		if (GetUserSlot(slotId) != null)
		{
			return;
		}

		Slot slot = GetSlot(slotId);
		if (slot != null)
		{
			UserSlot userSlot = new UserSlot()
			{
				SlotId = slotId,
				ProductId = 0,
				ReceiveTime = 0f,
				RequiresPurchasing = isLocked,
				Slot = slot
			};
			// Added to the observable list before Create, and its state is computed after it is
			// persisted.
			UserSlotList.Add(userSlot);
			userSlot.Create();
			UpdateSlotState(userSlot);
		}
	}

	public UserSlot GetUserSlot(int slotId)
	{
		var r=UserSlotList.FirstOrDefault(x => x.SlotId == slotId);
		return r;
	}

	ITableQuery<UserSlot> GetUserSlotTable()
	{
		return Connection.Table<UserSlot>();
	}


	public ObservableCollection<UserSlot> UserSlotList
	{
		get
		{
			if (_UserSlotList == null)
			{
				using (new UnityAutoProfiler("DB-UserSlotList", true))
				{
					// Each loaded row goes through three passes in order: link its Slot
					// definition, compute its state, then clear it if its product no longer
					// exists. Clearing calls RemoveAsset, which saves the row and recomputes the
					// state.
					_UserSlotList = new ObservableCollection<UserSlot>(
					                	GetUserSlotTable().Do(x => 
					                            	{
							                            x.Slot = GetSlot(x.SlotId);
					                        		}).Do(x=>
					                            	{
					                           			 UpdateSlotState(x);
					                   				}).Do(x => 
	                            					{
		                            					CheckSlotProduct(x);
				                            		}));
				}
			}
			return _UserSlotList;
		}
	}	

	// 用slotid找到他所屬的boutique
	public Boutique GetBoutiqueBySlotId(int slotId)
	{
		// Expects slotId to exist in SlotList.
		var boutiqueId = SlotList.Where(x => x.SlotId == slotId).FirstOrDefault().BoutiqueId;
		return GetBoutique(boutiqueId);
	}

	public List<UserSlot> GetSlotListByBoutiqueId(int boutiqueId)
	{
		if (UserSlotList == null) {
			Debug.Log ("why null");
			return new List<UserSlot>();
		}
		// Relies on each UserSlot's Slot link, which is set on load and on creation.
		var result = UserSlotList.Where (x => x.Slot.BoutiqueId == boutiqueId).ToList ();
		return result;
	}

	void CheckSlotProduct(UserSlot userSlot)
	{
		// Only a slot holding a product id whose Product cannot be found is reset to empty.
		if (userSlot.ProductId > 0)
		{
			Product product = GetProduct(userSlot.ProductId);
			if (product == null)
			{
				RemoveAsset(userSlot);
				return;
			}
		}

	}

	public void UpdateSlotState(UserSlot userSlot)
	{
		var ss=GetSlotState(userSlot);
		userSlot.SlotState=ss;
	}

	public void AddAsset(UserSlot userSlot, Product asset)
	{
		// The ready time is the game time plus an order time adjusted for the current VIP level.
		userSlot.ReceiveTime = GameTime + + getVipOrderTime (CurrentVIPLevelConfig.VipLevel, asset.OrderTime);
		userSlot.ProductId = asset.ProductId;
		userSlot.Save();
		UpdateSlotState(userSlot);
		//記錄統計值
		UserStatLogger.TotalOrderCount+=1;
		// The first order of a product creates its UserProduct record with FirstOrderTime set to
		// the current game time.
		if(GetUserAsset(asset.ProductId)==null)
		{
			CreateUserAsset(asset.ProductId,GameTime);
		}

	}

	public void RemoveAsset(UserSlot userSlot)
	{
		userSlot.ReceiveTime = 0;
		userSlot.ProductId = 0;
		userSlot.Save();
		UpdateSlotState(userSlot);
	}

	/// <summary>
	/// Checks run in priority order. With ProductId 7, ReceiveTime 100 and GameTime 120 the result
	/// is IsReady, or stays IsStocking if the slot already had that state. With GameTime 80 it is
	/// IsFilled. With ProductId 0 it is Empty.
	/// </summary>
	SlotState GetSlotState(UserSlot userSlot)
	{
		if (userSlot.RequiresPurchasing)
		{
			return SlotState.RequiresPurchasing;
		}
		if (userSlot.ProductId > 0 && userSlot.ReceiveTime <= GameTime)
		{
			if (userSlot.SlotState == SlotState.IsStocking) {
				return SlotState.IsStocking ;		
			}
			return SlotState.IsReady;
		}
		if (userSlot.ProductId > 0)
		{
			return SlotState.IsFilled;
		}
		return SlotState.Empty;
	}

	public float GetSlotRemainingTime(UserSlot userSlot)
	{
		// Clamped at zero: ReceiveTime 100 at GameTime 70 gives 30, and at GameTime 130 gives 0.
		return Math.Max(0, userSlot.ReceiveTime - GameTime);
	}

	public int RushSlotGemCost(UserSlot userSlot)
	{
		// The remaining time is truncated to whole seconds before pricing.
		return GetRushSlotCost((int)GetSlotRemainingTime(userSlot));
	}

	public void RushSlot(UserSlot userSlot)
	{
		// Setting ReceiveTime to now makes GetSlotState return IsReady, unless the slot is
		// IsStocking.
		userSlot.ReceiveTime = GameTime;
		userSlot.Save();
		UpdateSlotState(userSlot);
	}

	public void SpeedUpSlot(UserSlot userSlot,int Second)
	{
		// Moves the ready time earlier by the given seconds, so it can pass the current time and
		// the slot becomes ready.
		userSlot.ReceiveTime -= Second;
		userSlot.Save();
		UpdateSlotState(userSlot);
	}

	public void UnlockSlot(UserSlot userSlot)
	{
		userSlot.RequiresPurchasing = false;
		userSlot.Save();
		UpdateSlotState(userSlot);
		//記錄統計值
		UserStatLogger.TotalBoughtSlot+=1;
		// Only boutiques 1 to 6 have their own counters. Slots in other boutiques only raise
		// TotalBoughtSlot.
		if(userSlot.Slot.BoutiqueId==1)
		{
			UserStatLogger.SlotsBoutique1++;
		}
		if(userSlot.Slot.BoutiqueId==2)
		{
			UserStatLogger.SlotsBoutique2++;
		}
		if(userSlot.Slot.BoutiqueId==3)
		{
			UserStatLogger.SlotsBoutique3++;
		}
		
		if(userSlot.Slot.BoutiqueId==4)
		{
			UserStatLogger.SlotsBoutique4++;
		}
		
		if(userSlot.Slot.BoutiqueId==5)
		{
			UserStatLogger.SlotsBoutique5++;
		}
		
		if(userSlot.Slot.BoutiqueId==6)
		{
			UserStatLogger.SlotsBoutique6++;
		}
		OmgGoogleAnalyticsService.Instance.LogRetentionModel("UnlockSlot");
	}
	
	#endregion

	#region UserAsset
	public void CreateUserAsset(int AssetId,float firstOrderTime)
	{
		UserProduct userAsset = new UserProduct()
			{
				ProductId = AssetId,
				FirstOrderTime = firstOrderTime,
				FirstRackTime = 0
		
			};
		userAsset.Create();
		// Dictionary.Add throws if the product already has a record, which is why AddAsset checks
		// GetUserAsset first.
		UserAssetDict.Add(AssetId, userAsset);
	}

	public UserProduct GetUserAsset(int assetId)
	{
		UserProduct userAsset;
		UserAssetDict.TryGetValue(assetId, out userAsset);
		return userAsset;
	}

	ITableQuery<UserProduct> GetUserAssetTable()
	{
		return Connection.Table<UserProduct>();
	}

	public IDictionary<int, UserProduct> UserAssetDict
	{
		get
		{
			if (_UserAssetDict == null)
			{
				using (new UnityAutoProfiler("DB-UserAssetDict", true))
				{
					// CheckUserProduct runs on each row as it is read and deletes stored rows
					// whose ProductId no longer resolves to a Product.
					_UserAssetDict = GetUserAssetTable().Do(x => CheckUserProduct(x)).ToDictionary(x => x.ProductId);
				}
			}
			return _UserAssetDict;
		}
	}

	void CheckUserProduct(UserProduct userProduct)
	{

		if (userProduct.ProductId > 0)
		{
			Product product = GetProduct(userProduct.ProductId);
			if (product == null)
			{
				userProduct.Remove();
				return;
			}
		}

	}

	public void UpdateFirstStockTime(int assetId)
	{
		UserProduct userAsset = GetUserAsset(assetId);
		if (userAsset == null) {
			Debug.LogError("userAsset is null. Should not happen.");
			return;
		}
		// A FirstRackTime of 0 means the product has not been stocked yet, so only the first
		// stocking time is recorded.
		if (userAsset.FirstRackTime == 0)
		{
			userAsset.FirstRackTime = GameTime;
			userAsset.Update();
		}
	}

	/// <summary>
	/// Returns false when the product was never ordered or never stocked.
	/// </summary>
	public bool HasStockedBefore(int assetId)
	{
		UserProduct userAsset = GetUserAsset(assetId);
		if (userAsset == null)
		{
			return false;
		}
		if (userAsset.FirstRackTime == 0)
		{
			return false;
		}
		return true;
	}

	#endregion

	#region UserData

	UserData GetUserData()
	{
		// Expects the table to hold at least one row and uses the first one.
		return Connection.Table<UserData>().First();
	}

	public UserData UserData
	{

		get
		{
			if (_UserData == null)
			{
				_UserData = GetUserData();
			}
			return _UserData;
		}
	}

	public bool IsAssetTagInfoUnlocked
	{
		get
		{
			return UserData.UserLevel >= 4;
		}
	}
	public bool IsContestUnlocked
	{
		get
		{
			return UserData.UserLevel >= ContestUnlockLevel;
		}
	}
	
	#endregion

	/// <summary>
	/// Applies the XP through the single-argument overload, then logs an xp_in transaction using
	/// the StatisticsService resolved from the Mvx container.
	/// </summary>
	public void EarnXp(int xpGainAmount,
	                   StatisticsService.TransactionSubType subType,
	                   StatisticsService.TransactionSubSubType subSubType,
	                   int assetId = 0, string assetName = "", int qty = 0, string location = "")
	{
		EarnXp(xpGainAmount);
		Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.xp_in, subType, subSubType, xpGainAmount, assetId, assetName, qty, location);
	}
}
