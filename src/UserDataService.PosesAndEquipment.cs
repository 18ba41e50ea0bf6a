/*
 * Reads and writes pose, expression and equipment data through the shared SQLite `Connection`, and
 * derives prices, unlock levels, thumbnails and display names for the UI. Pose, expression and
 * special-deal content tables are loaded into cached collections on first access and reused after
 * that, so later table changes are not seen by those caches. Per-character pose and expression
 * choices are rows in the `UserCharacterEquipped` table, told apart by an `EquipType` string. The
 * save methods delete the existing rows of a type before inserting the new one.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.ComponentModel;
using EvdaFen.Data;
using OurMallGame.Models.DB;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
	#region item
	#endregion

	#region pose

	#region UserMannequinWornItem

	#endregion

	public IEnumerable<UserMannequinWornItem> GetUserMannequinWornItemList(int userFurnitureId = 0)
	{
		// An id of 0 means no filter, so every worn-item row is returned.
		if (userFurnitureId == 0)
		{
			return GetUserMannequinWornItemTable();
		}

		return GetUserMannequinWornItemTable().Where(x => x.UserFurnitureId == userFurnitureId);
	}

	#endregion

	#region UserCharacterEquipped

	#endregion

	#region wallpapre

	#endregion

	#region floor tile

	#endregion

	#region properties

	#endregion

	#region home
	#endregion

	#region quest

	#endregion

	#region poses
	public Dictionary<int, Pose> PoseDict
	{
		get{
			// Loaded once from the Pose table and keyed by `PoseId`; `ToDictionary` throws if two
			// rows share an id.
			if (_poseDict == null)
			{

				using(new UnityAutoProfiler("DB-PoseDict", true)) {			
				_poseDict = GetPoseTable().ToDictionary(o => o.PoseId);
				}
			}
			return _poseDict;
		}
	}
	
	public ITableQuery<Pose> GetPoseTable()
	{
		return Connection.Table<Pose>();
	}
	
	public Pose GetPose(int poseId)
	{
		// Unknown ids return null instead of throwing `KeyNotFoundException`.
		return PoseDict.ContainsKey(poseId) ? PoseDict[poseId] : null;
	}

	#endregion

	#region user character equip

	private ITableQuery<UserCharacterEquipped> UserCharacterEquippedTable()
	{
		return Connection.Table<UserCharacterEquipped>();
	}
	
	public IEnumerable<UserCharacterEquipped> GetUserCharacterEquipped(UserCharacter userCharacter, UnlockTypeEnum type)
	{
		string type_str = string.Empty;
		// Maps the enum to the `EquipType` string stored in the table. Every value other than
		// `Pose` and `Expression` maps to "item", including `Furniture` and `Wallpaper`.
		switch (type)
		{
		case UnlockTypeEnum.Pose:
			type_str = "pose";
			break;
		case UnlockTypeEnum.Expression:
			type_str = "expression";
			break;
		default:
			type_str = "item";
			break;
		}

		return UserCharacterEquippedTable().Where(x => x.EquipType == type_str && x.UserCharacterId == userCharacter.UserCharacterId);
	}
	public void SaveUserCharacterPose(UserCharacter userCharacter, Pose pose)
	{
		// Clears earlier pose rows first, so saving through this method leaves one pose row for
		// the character.
		RemoveCharacterPose(userCharacter);

		var item = new UserCharacterEquipped ();
		item.UserCharacterId = userCharacter.UserCharacterId;
		item.EquipType = "pose";
		item.EquipId = pose.PoseId;
		item.Create();
	}
	public void RemoveCharacterPose(UserCharacter userCharacter)
	{
		// `ToList` reads all matching rows before any are removed, so rows are not deleted while
		// the table query is still being read.
		var list = GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Pose).ToList();
		
		foreach (UserCharacterEquipped items in list)
		{
			items.Remove();
		}
	}


	public Pose GetUserCharacterEquippedPose(UserCharacter userCharacter)
	{
		if (userCharacter == null)
		{
			return null;
		}
		// Only the first pose row is used. The result is null when there is no row or when its
		// `EquipId` is not in `PoseDict`.
		var item = GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Pose).FirstOrDefault();
		if (item != null) {
			Pose itemEquipped = GetPose(item.EquipId);
			return itemEquipped;
		}
		return null;
	}
	#endregion

	#region Expression
	public Dictionary<int, Expression> ExpressionDict {
		get{
			if (_expressionDict == null)
			{
				// Cached the same way as `PoseDict`: loaded once and keyed by `ExpressionId`.
				_expressionDict = GetExpressionTable().ToDictionary(o => o.ExpressionId);
			}
			return _expressionDict;
		}
	}
	
	public ITableQuery<Expression> GetExpressionTable()
	{
		return Connection.Table<Expression>();
	}
	
	public Expression GetExpression(int expressionId)
	{
		return ExpressionDict.ContainsKey(expressionId) ? ExpressionDict[expressionId] : null;
	}
	public void SaveUserCharacterExpression(UserCharacter userCharacter, Expression expression)
	{
		// Same replace pattern as poses: remove every expression row, then insert one.
		RemoveCharacterExpression(userCharacter);
		
		var item = new UserCharacterEquipped ();
		item.UserCharacterId = userCharacter.UserCharacterId;
		item.EquipType = "expression";
		item.EquipId = expression.ExpressionId;
		item.Create();
	}
	public void RemoveCharacterExpression(UserCharacter userCharacter)
	{
		var list = GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Expression).ToList();
		
		foreach (UserCharacterEquipped items in list)
		{
			items.Remove();
		}
	}
	
	public Expression GetUserCharacterEquippedExpression(UserCharacter userCharacter)
	{
		if (userCharacter == null)
		{
			return null;
		}
		var item = GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Expression).FirstOrDefault();
		if (item != null) {
			Expression itemEquipped = GetExpression(item.EquipId);
			return itemEquipped;
		}
		return null;
	}
	#endregion

	#region utility methods 
	public int GetFurnitureCountOnMap(int furnitureId)
	{
		// Counts the entries in `UserFurnitureList` that use this furniture definition.
		return UserFurnitureList.Where(x => x.FurnitureId == furnitureId ).Count();
	}
	public bool CanDressup(int categoryId){
		return true;
	}

	#endregion



	#region hide asset
	public int GetFashionHideLevel() {
		// The level is the player's level plus the `HideAssetLevel` offset.
		return UserData.UserLevel + HideAssetLevel;
	}

	public int GetFurnitureHideLevel() {
		return UserData.UserLevel + HideAssetLevel;
	}	
	#endregion

	public int GetTryingFurnitureTypeId(Product product) {
		ProductBehaviour pb = GetProductBehaviour(product);
		// Throws if `GetProductBehaviour` returns null for this product.
		return pb.TryFurnitureTypeId;
	}

	#region Store unlcok dictionary

	public Dictionary<int, int> GetFurnitureTypeMinLevelRequirementDict()
	{
		// Starts from each furniture type's `MinUnlockLevel`. Key 10 is then overwritten with the
		// lowest wallpaper unlock level and key 9 with the lowest floor-tile unlock level, both
		// for the current boutique.
		var result = FurnitureTypeList.ToDictionary(x=> x.FurnitureTypeId, x => x.MinUnlockLevel); 
		result[10] = _getWallpaperMinLevelRequirement(GetWallpaperTableByBoutiqueId(GameController.Instance.CurrentBoutiqueId));
		result[9] = _getFloorTileMinLevelRequirement(GetFloorTileListByBoutiqueId(GameController.Instance.CurrentBoutiqueId));

		return result;
	}
	private int _getFurnitureMinLevelRequirement(IEnumerable<Furniture> furnitures)
	{
		// `Min` throws on an empty sequence, so an empty input returns `CurrentMaxLevelCap`
		// instead. `Count()` and `Min` each enumerate the input.
		return furnitures.Count() == 0 ? CurrentMaxLevelCap : furnitures.Min(x => x.UnlockLevel);
	}

	private int _getWallpaperMinLevelRequirement(IEnumerable<Wallpaper> wallpapers)
	{
		return wallpapers.Count() == 0 ? CurrentMaxLevelCap : wallpapers.Min(x => x.UnlockLevel);
	}

	private int _getFloorTileMinLevelRequirement(IEnumerable<FloorTile> floortiles)
	{
		return floortiles.Count() == 0 ? CurrentMaxLevelCap : floortiles.Min(x => x.UnlockLevel);
	}
	public Dictionary<int, int> GetProductCategoryMinLevelRequirementDict()
	{
		Dictionary<int, int> result = new Dictionary<int, int>();

		// Gives one row per item category, holding the lowest product unlock level in that
		// category. `GROUP BY` makes the keys unique, so `Add` does not meet a duplicate.
		List<object[]> queryResult = Connection.Query("SELECT item.category_id,min(product.unlock_level) from product , item where item.item_id = product.item_id group by item.category_id");

		foreach (var entry in queryResult)
		{
			result.Add((int)entry[0],(int)entry[1]);
		}

		var lookResult = GetLookCategoryMinLevelRequirementDict();
		// Look-customization minimums replace product minimums for shared categories; the two are
		// not compared. Example: products in category 3 at level 5 and customizations in category
		// 3 at level 2 give `result[3] = 2`.
		foreach (var key in lookResult.Keys) {
			result [key] = lookResult [key];
		}
		// Key 19 holds the lowest pose unlock level, or the level cap when there are no poses.
		result[19] = PoseDict.Values.Count > 0 ?PoseDict.Values.Min(x => x.UnlockLevel) : CurrentMaxLevelCap;

		return result;
	}

	public Dictionary<int, int> GetLookCategoryMinLevelRequirementDict()
	{
		Dictionary<int, int> result = new Dictionary<int, int>();

		// Same grouping as the product query, applied to the `you_customization` table.
		List<object[]> queryResult = Connection.Query("SELECT item.category_id,min(you_customization.unlock_level) from you_customization , item where item.item_id = you_customization.item_id group by item.category_id");

		foreach (var entry in queryResult)
		{
			result.Add((int)entry[0],(int)entry[1]);
		}
		
		return result;
	}

	private int _getCategoryId(Item item)
	{
		return item != null ? item.CategoryId : -1;
	}

	private int _getProductCategoryMinLevel(IEnumerable<Product> products)
	{
		return products.Count() == 0 ? CurrentMaxLevelCap : products.Min(x => x.UnlockLevel);
	}

	private int _getYouCustomizationCategoryMinLevel(IEnumerable<YouCustomization> lookItems)
	{
		return lookItems.Count() == 0 ? CurrentMaxLevelCap : lookItems.Min(x => x.UnlockLevel);
	}
	#endregion

	#region furniture
	public int GetFurnitureMaxQty(int furnitureId)
	{
		var f = GetFurniture(furnitureId);
		// A stored `MaxQty` of 0 means the default limit of 5.
		return f.MaxQty != 0 ? f.MaxQty : 5;
	}
	public int GetFurniturePrice(int furnitureId, out bool isGemItem)
	{
		var f = GetFurniture(furnitureId);
		var qty = GetUserFurnitureInventory(f.FurnitureId).Quantity;
		var maxQty = GetFurnitureMaxQty(f.FurnitureId);
		isGemItem = f.GemCost > 0;
		// Once the owned quantity reaches the limit, the price is always a gem unlock cost (the
		// stored cost, or 12 when it is 0), and no escalation or VIP adjustment is applied.
		if (qty >= maxQty){
			isGemItem = true;
			return f.MaxQtyGemUnlockCost != 0 ? f.MaxQtyGemUnlockCost : 12;
		}

		float cost = !isGemItem ? f.CoinCost : f.GemCost;
		float factor = f.PriceEscalateFactor != 0 ? f.PriceEscalateFactor : 1;
		// The price grows with the quantity already owned, and the first purchase is multiplied by
		// the factor once. Example: `CoinCost` 100, factor 1.5, qty 1 gives 100 × 1.5² = 225. A
		// factor of 0 is treated as 1, which gives a flat price.
		float price = cost * Mathf.Pow(factor, qty + 1);

		// Types 9 and 10 use the tile/wall VIP pricing; every other type uses furniture VIP
		// pricing. The price is truncated to int before each call.
		if (f.FurnitureTypeId == 9 || f.FurnitureTypeId == 10)
		{
			price = getTileWallPrice(CurrentVIPLevelConfig.VipLevel, (int)price);
		}
		else 
		{
			price = getVipFurniturePrice(CurrentVIPLevelConfig.VipLevel, (int)price);
		}

		return (int)price;
	}
    #endregion
	
	#region 
	public float LevelCleanupChance(){
		float userLevel = (float)UserData.UserLevel;
		// The chance drops linearly from 1 at level 0 by 0.3 every 60 levels and is clamped to
		// 0..1. Example: level 30 gives 0.85, level 60 gives 0.7.
		return Mathf.Clamp(1-0.3f*(userLevel/60f), 0f, 1f);
	}
	public int LevelDirtyMax(){
		// Levels up to 3 allow a single dirty spot.
		if (UserData.UserLevel <= 3){
			return 1;
		}
		float userLevel = (float)UserData.UserLevel;
		// Example: level 4 gives 1 + 0.533 = 1.533, which rounds up to 2; level 45 gives 1 + 6 =
		// 7.
		float max = 1+(userLevel/60f)*8;
		return Mathf.CeilToInt(max);
	}
	
	//user is allowed to play a slide show dialog
	public bool CanPlayDialog(int slideShowId){
		// Only positive slide-show ids are playable.
		if (slideShowId <= 0){return false;}
		return true;
	}


	#endregion

	public int GetItemUiDisplayTag(IDressupObject p, bool checkDownloaded = true)
	{
		// featured tag, etc
		if (p != null)
		{
			// Returns 0 when the object is null, not downloaded (when checked), or has no matching
			// item.
			if (checkDownloaded && !p.IsObjectDownloaded)
			{
				return 0;
			}

			var item = GetItem(p.GetItemId());
			if (item != null)
			{
				var result = GetItemUiDisplayTag(item);
				return result;
			}
		}
		return 0;
	}

	public int GetItemUiDisplayTag(Item it)
	{
		// Only a positive `FeatureTagId6` counts as a tag; 0 or negative gives 0.
		if (it.FeatureTagId6 > 0)
		{
			return it.FeatureTagId6;
		}
		return 0;
	}
	
		
	public int GetProductUiDisplayTag(int productId)
	{
		return GetItemUiDisplayTag(GetProduct(productId));
	}
	
	public int GetYouCustomizationUiDisplayTag(int youCustId)
	{
		return GetItemUiDisplayTag(GetYouCustomization(youCustId));
	}
	
	public string GetThumbnail(UnlockTypeEnum type, int unlockId){
		string result = string.Empty;
		// `NotSpecified`, and any type without a case, yields an empty string. Handled cases can
		// yield null, because the thumbnail helpers return null for objects that are missing or
		// not downloaded.
		switch (type) {
		case UnlockTypeEnum.NotSpecified:
			break;
		case UnlockTypeEnum.Item:
			// try item?
			Item item = GetItem(unlockId);
			// A YouCustomization that matches the item wins over a Product. Throws if `GetItem`
			// returns null.
			var itemAsYouCust = GetYouCustomizationByItemId(item.ItemId);
			if (itemAsYouCust != null) {
				result = GetDressupObjectThumbnail(itemAsYouCust);
			} else {
				var itemAsProduct = GetProductByItemId(item.ItemId);
				if (itemAsProduct != null){
					result = GetDressupObjectThumbnail(itemAsProduct);
				}
			}
			break;
		case UnlockTypeEnum.Furniture:
			result = GetFurnitureThumbnail(unlockId);
			break;
		case UnlockTypeEnum.Wallpaper:
			result = GetWallpaperThumbnail(unlockId);
			break;
		case UnlockTypeEnum.FloorTile:
			result = GetFloorTileThumbnail(unlockId);
			break;
		case UnlockTypeEnum.Pose:
			result = GetDressupObjectThumbnail(GetPose(unlockId));
			break;
		case UnlockTypeEnum.Expression:
			result = GetDressupObjectThumbnail(GetExpression(unlockId));
			break;
		case UnlockTypeEnum.Prop:
			// Props thumbnails are returned without the download check the other cases apply.
			Props props = GetProps(unlockId);
			if (props != null)
			{
				result = props.Thumbnail;
			}
			break;
		}
		return result;
	}
	
	public string DisplayName(UnlockTypeEnum type, int unlockId){
		string result = string.Empty;
		// Uses the same item precedence as `GetThumbnail`. `Prop` has no case here, so it yields
		// an empty string.
		switch (type) {
		case UnlockTypeEnum.NotSpecified:
			break;
		case UnlockTypeEnum.Item:
			// try item?
			Item item = GetItem(unlockId);
			var itemAsYouCust = GetYouCustomizationByItemId(item.ItemId);
			if (itemAsYouCust != null) {
				result = itemAsYouCust.Name;
			} else {
				var itemAsProduct = GetProductByItemId(item.ItemId);
				if (itemAsProduct != null){
					result = itemAsProduct.Name;	
				}
			}
			break;
		case UnlockTypeEnum.Furniture:
			Furniture f = GetFurniture(unlockId);
			if (f != null) {
				result = f.DisplayName;
			}
			break;
		case UnlockTypeEnum.Wallpaper:
			Wallpaper w = GetWallpaper(unlockId);
			if (w != null) {
				result = w.DisplayName;
			}
			break;
		case UnlockTypeEnum.FloorTile:
			FloorTile ft = GetFloorTile(unlockId);
			if (ft != null) {
				result = ft.DisplayName;
			}
			break;
		case UnlockTypeEnum.Pose:
			Pose po = GetPose(unlockId);
			if (po != null) {
				result = po.Name;
			}
			break;
		case UnlockTypeEnum.Expression:
			Expression ex = GetExpression(unlockId);
			if (ex != null) {
				result = ex.Name;
			}
			break;
		}
		return result;
	}

	#region thumbnails
	public string GetDressupObjectThumbnail(IDressupObject p, bool checkDownloaded = true){
		if (p != null)
		{
			// With `checkDownloaded` false, the thumbnail path is returned even before the asset
			// is downloaded.
			if (checkDownloaded && !p.IsObjectDownloaded)
			{
				return null;
			}
			return p.GetThumbnail();
		}
		return null;
	}
	
	public string GetItemThumbnail(Item it)
	{
		return it.Thumbnail;
	}
	
		
	
	public string GetProductThumbnail(int productId)
	{
		return GetDressupObjectThumbnail(GetProduct(productId));
	}
	
	public string GetYouCustomizationThumbnail(int youCustId)
	{
		return GetDressupObjectThumbnail(GetYouCustomization(youCustId));
	}
	
	public string GetFurnitureThumbnail(int furnitureId)
	{
		var f = GetFurniture(furnitureId);
		
		if (f != null)
		{
			// Furniture always requires a downloaded asset; there is no option to skip the check.
			if (!f.IsObjectDownloaded)
			{
				return null;
			}
			return f.GetThumbnail();
		}
		
		return null;
	}
	
	public string GetWallpaperThumbnail(int wallpaperId)
	{
		// Wallpapers and floor tiles are read through `GameController` services rather than this
		// class's own tables.
		var f = GameController.Instance.WallpaperService.GetOmgWallpaper(wallpaperId);
		if (f != null)
		{
			if (f.IsObjectDownloaded)
			{
				return f.Thumbnail;
			}
			else
			{
				return null;
			}
		}
		
		return null;
	}
	
	public string GetFloorTileThumbnail(int floorTileId)
	{
		var f = GameController.Instance.FloorTileService.GetOmgFloorTile(floorTileId);
		if (f != null)
		{
			if (!f.IsObjectDownloaded)
			{
				return null;
			}
			return f.Thumbnail;
		}
		return null;
	}
	

	public string GetCharacterThumbnail(int characterId)
	{
		var f = GetCharacter(characterId);
		
		if (f != null)
		{
			return f.CharacterThumbnail;
		}
		
		return null;
	}
	

	public string GetOccasionThumbnail(int occasionId)
	{
		var f = GetOccasion(occasionId);
		
		if (f != null)
		{
			return f.OccasionThumbnail;
		}
		
		return null;
	}
	#endregion

	#region Special Deal

	public List<SpecialDealContent> SpecialDealContentList{
		get{
			// Loads the whole `SpecialDealContent` table once, then filters the cached list for
			// each sku.
			if (_SpecialDealContentList == null) {
				return _SpecialDealContentList = Connection.Table<SpecialDealContent> ().ToList ();
			}
			return _SpecialDealContentList;
		}
	}

	public void PreDownloadSpecialDealByQuestId(int questId){
		// Each deal triggered by this quest has its bundle download started; if no deal matches,
		// nothing is downloaded.
		var deal = Connection.Table<SpecialDeal>().Where(x=>x.TriggerQuestId == questId).ToList();
		
		if (deal.Count() > 0){
			for (int i=0;i<deal.Count();i++){
				var p = deal[i];
				GameController.Instance.OmgBundleUpdateService.DownloadSpecialDeal(p.SpecialDealId);
			}
		}
	}

	public IList<SpecialDealContent> GetSpecialDealContentBySku(string sku)
	{
		// Only the first deal with the sku is used. Null means no deal, while an empty list means
		// a deal that has no content rows.
		var deal = Connection.Table<SpecialDeal>().Where(x=>x.Sku == sku).FirstOrDefault();

		if (deal == null)
		{
			return null;
		}

		return SpecialDealContentList.Where(x=>x.SpecialDealId == deal.SpecialDealId).ToList();
	}

	#endregion

}
