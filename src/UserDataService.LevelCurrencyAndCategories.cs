/*
 * Tracks the player's progression and balances (XP, VIP points, coins, gems, keys and tickets) and
 * serves config tables read through the SQLite connection. Earning XP or VIP points moves the
 * player along level configs. A level-up pays its rewards through EarnCoin and EarnGem, creates
 * slots and reports to statistics, analytics and the remote profile. Each balance change saves
 * UserData at once, and coin, gem and VIP changes also append a comma-separated line to a
 * transaction log. Config tables are loaded on first access into backing fields and reused
 * afterwards, so later database changes are not seen through these properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using OurMallGame.Services;
using Cirrious.CrossCore;
using UnityEngine;
using System.Linq.Expressions;
using SQLite;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
	#region Level Up
	/// <summary>
	/// Adds XP, then turns as much of it as the level requirements allow into level-ups, paying
	/// rewards and sending notifications for each level crossed.
	/// </summary>
	public void EarnXp(int amount)
	{
		UserData.UserXp += amount;
		LevelConfig curLV = GetLevelConfig( UserData.UserLevel );
		// Loops so one large award can cross several levels: at a level needing 100 with 30 held,
		// earning 250 gives 280, then 180 at the next level, which is tested against that level's
		// own requirement.
		while (UserData.UserXp >= curLV.RequireXp) {
			int prevLevel = UserData.UserLevel;
			LevelConfig nextLV = GetLevelConfig( UserData.UserLevel + 1);
			// At the last configured level or at CurrentMaxLevelCap, XP is pinned to the current
			// requirement and the loop ends, so the surplus is dropped rather than carried.
			if(nextLV == null || UserData.UserLevel == CurrentMaxLevelCap ){
				UserData.UserXp = curLV.RequireXp;
				break;
			}
			// The leftover above the requirement carries into the new level.
			UserData.UserXp -= curLV.RequireXp;
			int curLevel = ++UserData.UserLevel;

			// On reaching level 71 the carried XP is discarded and set to 1.
			if( curLevel == 71 ){
				UserData.UserXp = 1;
			}
			// Rewards come from the config of the level just reached, and EarnCoin and EarnGem
			// each save UserData mid-loop.
			if(nextLV.RewardCoin > 0){
				EarnCoin(nextLV.RewardCoin, TransactionPlace.LEVEL_UP);
				Mvx.Resolve<StatisticsService>().LogTransaction(
					StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.level_up, StatisticsService.TransactionSubSubType.none, 
					nextLV.RewardCoin);
				OurMallGame.Services.OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("LevelUp", UserData.UserLevel, nextLV.RewardCoin);
			}
			if(nextLV.RewardGem > 0){
				EarnGem(nextLV.RewardGem, TransactionPlace.LEVEL_UP);
				Mvx.Resolve<StatisticsService>().LogTransaction(
					StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.level_up, StatisticsService.TransactionSubSubType.none, 
					nextLV.RewardGem);
				OurMallGame.Services.OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("LevelUp", UserData.UserLevel, nextLV.RewardGem);
			}
			{
				CreateUserSlotsByLevel(this.UserData.UserLevel);
				Mvx.Resolve<StatisticsService>().LogLevelUp();
				
				// Re-reads the config for the new level so the next pass compares against its
				// requirement; without this the old threshold would be reused.
				curLV = GetLevelConfig(UserData.UserLevel);
				
				OmgGoogleAnalyticsService.Instance.FinishTimingInterval(string.Format ("Level_{0}",prevLevel),GameTime,false);
				if(nextLV != null){
					GameController.Instance.OmgGooglePlayGameServices.UnlockLevelUpAchievement(curLevel);
					OmgGoogleAnalyticsService.Instance.StartTimingInterval(string.Format ("Level_{0}",nextLV.UserLevel),GameTime,false);
				}
				DynamoDBService.MyUserProfile.user_level = curLevel.ToString();
				DynamoDBService.UpdateUserLevel();
				OmgGoogleAnalyticsService.Instance.LogTimingInterval("LevelUp", string.Format ("Level_{0}",prevLevel), string.Format ("Level_{0}",prevLevel),false);
				OmgGoogleAnalyticsService.Instance.LogRetentionModel("Level_Reach");
				
				// Subscribers get the new level once per level crossed, so a multi-level award
				// fires several times.
				if(OnLevelUpAction!=null){
					OnLevelUpAction(UserData.UserLevel);
				}
				
			}
		}
		// Persists the final XP and level once after the loop.
		UserData.Save();
	}
	/// <summary>
	/// Adds VIP points and recomputes the tier from the running total, so thresholds are measured
	/// against lifetime points.
	/// </summary>
	public void EarnVIP_Pt(int amount, TransactionPlace transactionPlace = TransactionPlace.IAP){
		UserData.UserVIP_Pt += amount;
		VIPLevelConfig curLV = GetVIP_LevelConfigByPoint(UserData.UserVIP_Pt);
		
		// The stored VIP level only ever rises here, and the VIP analytics events fire only on a
		// rise.
		if(CurrentVIPLevelConfig.VipLevel < curLV.VipLevel ){
			UserData.UserVIP_Level = curLV.VipLevel;
			
			OmgGoogleAnalyticsService.Instance.LogRetentionModel("VIP_Reach");
			OmgGoogleAnalyticsService.Instance.LogEventLevel("VIP_Levelup", "VIP_LEVEL_" + curLV.VipLevel);
			TenjinService.SendEvent("VIP_Levelup", UserData.UserVIP_Level);
		}
		// Runs even without a tier change, so the key cap always matches the current tier.
		UpdateUserMaxKeys();
		
		CheckAndUnlockVIPContents();
		
		UserData.Save();
		
		// Only positive amounts are logged, with amount, source, new total and current tier in
		// that order.
		if(amount > 0)
			AppDelegate.VipPointLog.LogToTransactionFile( string.Join ( ",", new string[]{ amount.ToString(),transactionPlace.ToString(),UserData.UserVIP_Pt.ToString(),CurrentVIPLevelConfig.VipLevel.ToString() } ), true );
	}
	public void UpdateUserMaxKeys(){
		// The key cap is the base plus the current tier's bonus. EarnKey clamps to it, but a
		// balance already above a lower cap is not trimmed here.
		UserData.UserMaxKey = BASE_MAX_KEY + CurrentVIPLevelConfig.UserExtraMaxKeys; 
	}
	#endregion

	#region Currency
	/// <summary>
	/// Unlike BuyCoin, earned coins also count toward TotalProfitCoins.
	/// </summary>
	public void EarnCoin(int amount, TransactionPlace tp = TransactionPlace.NONE )
	{
		UserData.UserCoin += amount;
		// Running total of earned coins kept separately from the balance.
		UserStatLogger.TotalProfitCoins += amount;
		UserData.Save();
		TenjinService.SendEvent("coin_in_"+tp+"_lv" + UserData.UserLevel, amount);
		AppDelegate.CoinLog.LogToTransactionFile( string.Join ( ",", new string[]{ "coin","in",amount.ToString(),tp.ToString(),UserData.UserCoin.ToString() } ), true );
	}

	public void EarnGem(int amount, TransactionPlace tp = TransactionPlace.NONE )
	{
		UserData.UserGem += amount;
		UserStatLogger.TotalProfitGem += amount;
		UserData.Save();
		TenjinService.SendEvent("gem_in_"+tp+"_lv" + UserData.UserLevel, amount);
		AppDelegate.GemLog.LogToTransactionFile( string.Join ( ",", new string[]{ "gem", "in",amount.ToString(),tp.ToString(),UserData.UserGem.ToString() } ), true );
	}

	/// <summary>
	/// Same as EarnCoin except the amount is not added to the profit statistics.
	/// </summary>
	public void BuyCoin(int amount, TransactionPlace tp = TransactionPlace.NONE )
	{
		UserData.UserCoin += amount;
		UserData.Save();
		TenjinService.SendEvent("coin_in_"+tp+"_lv" + UserData.UserLevel, amount);
		AppDelegate.CoinLog.LogToTransactionFile( string.Join ( ",", new string[]{ "coin", "in",amount.ToString(),tp.ToString(),UserData.UserCoin.ToString() } ), true );
	}

	/// <summary>
	/// Same as EarnGem except the amount is not added to TotalProfitGem.
	/// </summary>
	public void BuyGem(int amount, TransactionPlace tp = TransactionPlace.NONE )
	{
		UserData.UserGem += amount;
		UserData.Save();
		TenjinService.SendEvent("gem_in_"+tp+"_lv" + UserData.UserLevel, amount);
		AppDelegate.GemLog.LogToTransactionFile( string.Join ( ",", new string[]{ "gem", "in",amount.ToString(),tp.ToString(),UserData.UserGem.ToString() } ), true );
	}

	/// <summary>
	/// Subtracts without a balance check. CanSpendCoin is the separate test, and without it the
	/// balance can drop below zero.
	/// </summary>
	public void SpendCoin(int amount, TransactionPlace tp = TransactionPlace.NONE, string meta = "" )
	{
		UserData.UserCoin -= amount;
		UserData.Save();
		// A non-empty meta is appended to the event name, giving a finer event per spending
		// context.
		if(meta == string.Empty){
			TenjinService.SendEvent("coin_out_"+tp+"_lv" + UserData.UserLevel, amount);
		} else {
			TenjinService.SendEvent("coin_out_"+tp+"_lv" + UserData.UserLevel + "_" + meta , amount);
		}
		AppDelegate.CoinLog.LogToTransactionFile( string.Join ( ",", new string[]{ "coin", "out",amount.ToString(),tp.ToString(),UserData.UserCoin.ToString() } ), true );
	}

	/// <summary>
	/// Like SpendCoin, this has no balance check; CanSpendGem is the separate test.
	/// </summary>
	public void SpendGem(int amount, TransactionPlace tp = TransactionPlace.NONE, string meta = "" )
	{
		UserData.UserGem -= amount;
		UserData.Save();
		if(meta == string.Empty){
			TenjinService.SendEvent("gem_out_"+tp+"_lv" + UserData.UserLevel, amount);
		} else {
			TenjinService.SendEvent("gem_out_"+tp+"_lv" + UserData.UserLevel + "_" + meta, amount);
		}
		AppDelegate.GemLog.LogToTransactionFile( string.Join ( ",", new string[]{ "gem", "out",amount.ToString(),tp.ToString(),UserData.UserGem.ToString() } ), true);
	}

	/// <summary>
	/// True when the balance covers the amount. Zero or negative amounts always pass.
	/// </summary>
	public bool CanSpendCoin(int amount){
		return amount <= UserData.UserCoin;
	}

	public bool CanSpendGem(int amount){
		return amount <= UserData.UserGem;
	}

	public bool CanSpendKey(int amount){
		return amount <= UserData.UserKey;
	}

	public bool CanSpendTicket(int amount){
		return amount <= UserData.UserTicket;
	}
	
	/// <summary>
	/// Keys are floored at zero rather than going negative.
	/// </summary>
	public void SpendKey(int amount){
		UserData.UserKey -= amount;
		if(UserData.UserKey < 0) 
			UserData.UserKey = 0;
		UserData.Save();
	}
	/// <summary>
	/// Keys above UserMaxKey are lost: with a cap of 5 and 4 held, earning 3 leaves 5.
	/// </summary>
	public void EarnKey(int amount){
		UserData.UserKey += amount;
		if(UserData.UserKey > UserData.UserMaxKey)
			UserData.UserKey = UserData.UserMaxKey;
		UserData.Save();
	}
	/// <summary>
	/// Tickets have no upper cap, unlike keys.
	/// </summary>
	public void EarnTicket(int amount, TransactionPlace tp = TransactionPlace.NONE ){
		UserData.UserTicket += amount;
		UserData.Save();
		TenjinService.SendEvent("ticket_in_"+tp+"_lv" + UserData.UserLevel, amount);
	}
	/// <summary>
	/// Floored at zero like keys, but the event still reports the requested amount.
	/// </summary>
	public void SpendTicket(int amount, TransactionPlace tp = TransactionPlace.NONE ){
		UserData.UserTicket -= amount;
		if (UserData.UserTicket < 0) {
			UserData.UserTicket = 0;
		}
		UserData.Save();
		TenjinService.SendEvent("ticket_out_"+tp+"_lv" + UserData.UserLevel, amount);
	}
	#endregion
	#region UI Profile
	/// <summary>
	/// The setter raises the change notification on every assignment, even when the value is
	/// unchanged.
	/// </summary>
	public SortParm SortingParm {get{ return _SortingParm; } 
		set{
			_SortingParm = value;
			RaisePropertyChanged(() => SortingParm );
		}}
	public FilterParm DressupFilterParm {get{ return _DressupFilterParm; } 
		set{
			_DressupFilterParm = value;
			RaisePropertyChanged(() => DressupFilterParm );
		}}

	public FilterParm OrderFilterParm {get{ return _OrderFilterParm; } 
		set{
			_OrderFilterParm = value;
			RaisePropertyChanged(() => OrderFilterParm );
		}}

	public FilterParm DecoFilterParm {get{ return _DecoFilterParm; } 
		set{
			_DecoFilterParm = value;
			RaisePropertyChanged(() => DecoFilterParm );
		}}

	/// <summary>
	/// Looked up from the list on each access, giving null if the level has no row.
	/// </summary>
	public LevelConfig CurrentLevelConfig { get{ return GetLevelConfig(UserData.UserLevel); } }
	public VIPLevelConfig CurrentVIPLevelConfig { get{ return GetVIPLevelConfig(UserData.UserVIP_Level); } }


	public LevelConfig GetLevelConfig(int userLevel)
	{
		return LevelConfigList.FirstOrDefault(x => x.UserLevel == userLevel);
	}
	/// <summary>
	/// An unknown positive VIP level falls back to the highest tier by VipLevel. A missing level 0,
	/// or an empty table, gives null.
	/// </summary>
	public VIPLevelConfig GetVIPLevelConfig(int userVIPLevel)
	{
		var vro = VIPLevelConfigList.FirstOrDefault(x => x.VipLevel == userVIPLevel);
		if (vro == null && userVIPLevel>0 )
			vro = VIPLevelConfigList.OrderBy(x=>x.VipLevel).LastOrDefault() ;

		return vro;
		
	}
	/// <summary>
	/// Each tier is taken once the previous tier's RequirePoints is met, so a tier's RequirePoints
	/// is what it takes to leave it. For example, with unlocked tiers needing 100, 300 and 1000
	/// points and 150 points held, the result is the tier needing 300. Locked tiers are skipped
	/// entirely.
	/// </summary>
	public VIPLevelConfig GetVIP_LevelConfigByPoint(int userVIPPoint)
	{
		// Tier 0 is kept when the points are below the lowest unlocked requirement.
		VIPLevelConfig curLV = GetVIPLevelConfig( 0 );
		VIPLevelConfig lastVIPLevelConfig = null;
		// Tiers are walked in RequirePoints order, not VipLevel order, so the tier chosen is the
		// last one whose predecessor's requirement is met.
		foreach (var lvl in VIPLevelConfigList.Where(_=>_.Unlocked == true).OrderBy(x=>x.RequirePoints)) {
			if( lastVIPLevelConfig != null && userVIPPoint >= lastVIPLevelConfig.RequirePoints ){
				curLV = lvl;
			}
			lastVIPLevelConfig = lvl;
		}
		
		return curLV;
	}
	ITableQuery<LevelConfig> GetLevelConfigTable ()
	{
		return Connection.Table<LevelConfig>();
	}
	ITableQuery<VIPLevelConfig> GetVIP_LevelConfigTable ()
	{
		return Connection.Table<VIPLevelConfig>();
	}
	/// <summary>
	/// Read once from the table and cached in _LevelConfigList for all later calls.
	/// </summary>
	public IList<LevelConfig> LevelConfigList
	{
		get {
			if( _LevelConfigList == null ){ 
				_LevelConfigList = ( GetLevelConfigTable().ToList() ); 
			} 
			return _LevelConfigList;
		}
	}
	public IList<VIPLevelConfig> VIPLevelConfigList
	{
		get {
			if( _VIP_LevelConfigList == null ){ 
				_VIP_LevelConfigList = ( GetVIP_LevelConfigTable().ToList() ); 
			} 
			return _VIP_LevelConfigList;
		}
	}

	#endregion

	#region MetaCategory
	ITableQuery<MetaCategory> GetMetaCategoryTable ()
	{
		return Connection.Table<MetaCategory>();
	}
	/// <summary>
	/// Returns null for an unknown id instead of throwing.
	/// </summary>
	public MetaCategory GetMetaCategory(int metaCategoryId)
	{ 
		MetaCategory metaCategory;
		return MetaCategoryList.TryGetValue(metaCategoryId, out metaCategory) ? metaCategory : null;
	}

	public IDictionary<int,  MetaCategory> MetaCategoryList {
		get {
			if( _MetaCategoryList == null ){ 
				// ToDictionary throws if two rows share a MetaCategoryId.
				_MetaCategoryList = ( GetMetaCategoryTable().OrderBy(x => x.MetaCategoryId).ToDictionary( x => x.MetaCategoryId ) ); 
			} 
			return _MetaCategoryList;
		}
	}
	#endregion 

	#region Category
	ITableQuery<Category> GetCategoryTable ()
	{
		return Connection.Table<Category>();
	}
	/// <summary>
	/// Returns null for an unknown id instead of throwing.
	/// </summary>
	public Category GetCategory(int categoryId)
	{ 
		Category category;
		return CategoryList.TryGetValue(categoryId, out category) ? category : null;
	}
	
	public IDictionary<int,  Category> CategoryList {
		get {
			if( _CategoryList == null ){ 
				// Profiles only the first load, since later reads return the cached dictionary.
				using(new UnityAutoProfiler("DB-CataegoryList", true)){
					// ToDictionary throws if two rows share a CategoryId.
					_CategoryList = ( GetCategoryTable().OrderBy(x => x.Order).ToDictionary( x => x.CategoryId ) ); 
				}
			} 
			return _CategoryList;
		}
	}
	#endregion

	#region Brand
	ITableQuery<Brand> GetBrandTable ()
	{
		// The ordering is applied in the query, so the cached BrandList is held in Order sequence.
		return Connection.Table<Brand>().OrderBy(x=>x.Order);
	}
	
	public Brand GetBrand( int brandId)
	{
		// Linear scan of the cached list, giving null when no brand matches.
		return BrandList.Where(x=>x.BrandId == brandId).FirstOrDefault();
	}

	public IList<Brand> BrandList
	{
		get {
			if( _BrandList == null ){ _BrandList = ( GetBrandTable().ToList() ); } 
			return _BrandList;
		}
	}
	#endregion 

	#region Manufacturer
	ITableQuery<Manufacturer> GetManufacturerTable ()
	{
		return Connection.Table<Manufacturer>();
	}
	
	/// <summary>
	/// Linear scan of the cached list, giving null when no manufacturer matches.
	/// </summary>
	public Manufacturer GetManufacturer( int manufacturerId)
	{ 
		return ManufacturerList.Where(x=>x.ManufacturerId == manufacturerId).FirstOrDefault();
	}
	
	public IList<Manufacturer> ManufacturerList
	{
		get {
			if( _manufacturerList == null ){ _manufacturerList = ( GetManufacturerTable().ToList() ); } 
			return _manufacturerList;
		}
	}
	#endregion

	#region FurnitureLevelLimit
	public FurnitureLevelLimit GetFurnitureLevelLimit( Furniture furniture  )
	{	
		return GetFurnitureLevelLimit(furniture, UserData.UserLevel);
	}
	
	/// <summary>
	/// Prefers the row matching both furniture and level. Otherwise it takes the row with the
	/// highest UserLevel for that furniture, whether above or below the requested level: with rows
	/// at 5 and 10, asking for 7 gives the row at 10. With no rows for the furniture it returns
	/// null.
	/// </summary>
	public FurnitureLevelLimit GetFurnitureLevelLimit( Furniture furniture, int userLevel  )
	{
		var fro = FurnitureLevelLimitList.Where(x=>x.FurnitureId == furniture.FurnitureId && x.UserLevel == userLevel).FirstOrDefault();
		if( fro == null )
		{
			foreach (var f in FurnitureLevelLimitList) {
				if(f.FurnitureId == furniture.FurnitureId){
					if( fro == null || f.UserLevel > fro.UserLevel ){
						fro = f;
					}
				}
			}
		}

		return fro;
	}
	
	/// <summary>
	/// True when the furniture has at least one limit row at any level.
	/// </summary>
	public bool HasFurnitureLevelLimit( Furniture furniture)
	{
		return FurnitureLevelLimitList.Any(x=>x.FurnitureId == furniture.FurnitureId);
	}
	
	ITableQuery<FurnitureLevelLimit> GetFurnitureLevelLimitTable ()
	{
			return Connection.Table<FurnitureLevelLimit>();
	}
	
	public IList<FurnitureLevelLimit> FurnitureLevelLimitList
	{
		get {
			if( _FurnitureLevelLimitList == null ){ 
				_FurnitureLevelLimitList = ( GetFurnitureLevelLimitTable().ToList() ); 
			} 
			return _FurnitureLevelLimitList;
		}
	}
	#endregion
	
	#region SlideBG
	ITableQuery<SlideBG> GetSlideBGTable ()
	{
		return Connection.Table<SlideBG>();
	}

	/// <summary>
	/// Returns null for an unknown id instead of throwing.
	/// </summary>
	public SlideBG GetSlideBG(int slideBGId){
		SlideBG slideBG = null;
		return SlideBGList.TryGetValue(slideBGId, out slideBG) ? slideBG : null;
	}

	public IDictionary<int, SlideBG> SlideBGList {
		get {
			if( _SlideBGList == null ){ _SlideBGList = ( GetSlideBGTable().ToDictionary( x => x.SlideBGId ) ); } 
			return _SlideBGList;
		}
	}
	#endregion

	#region RushSlot
	ITableQuery<RushSlot> GetRushSlotTable ()
	{
		return Connection.Table<RushSlot>();
	}
	
	public IList<RushSlot> RushSlotList
	{
		get {
			if( _rushSlotList == null ){ _rushSlotList = ( GetRushSlotTable().ToList() ); } 
			return _rushSlotList;
		}
	}

	/// <summary>
	/// Returns the gem cost of the first row whose SecondsLeft is greater than the remaining time,
	/// in table order. With rows 60→1 and 3600→5, 100 seconds costs 5 and 30 seconds costs 1. Times
	/// past every row cost 999.
	/// </summary>
	public int GetRushSlotCost(int remainingSeconds){
		foreach (var rushSlot in RushSlotList) {
			if(remainingSeconds < rushSlot.SecondsLeft)
				return rushSlot.RequiredGem;
		}
		return 999;
	}

	#endregion 

	#region Floor

	public FloorTile GetFloorTile(int floorTileId)
	{
		return FloorTileList.FirstOrDefault(x => x.FloorTileId == floorTileId);
	}

	public ITableQuery<FloorTile> GetFloorTileTable ()
	{
		return Connection.Table<FloorTile>();
	}

	/// <summary>
	/// Not cached: each call runs a fresh query with the id as a bound parameter, with tiles sorted
	/// by tile_order.
	/// </summary>
	public List<FloorTile> GetFloorTileListByBoutiqueId(int boutiqueId)
	{
		string query = "SELECT * FROM floor_tile WHERE boutique_id = ? ORDER BY tile_order ASC";
		
		return Connection.Query<FloorTile>(query, boutiqueId);
	}

	/// <summary>
	/// Cached after the first read. GetFloorTileListByBoutiqueId does not use this cache.
	/// </summary>
	public IList<FloorTile> FloorTileList
	{
		get {
			if( _floorTileList == null ){ _floorTileList = ( GetFloorTileTable().ToList() ); } 
			return _floorTileList;
		}
	}
	#endregion 
}
