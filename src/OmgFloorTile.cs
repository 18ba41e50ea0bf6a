/*
 * Wraps a floor tile database record as a decoration and unlockable item, adding property-change
 * notification and per-user state. Most members read straight through to the wrapped record, while
 * costs are scaled by a buy quantity that the quantity methods set. Download state comes from
 * bundle download records or, failing those, from files in streaming assets. The unlock timestamp
 * comes from the user data service, keyed by this tile's unlock type and id.
 */
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;

public class OmgFloorTile : MvxNotifyPropertyChanged, IDecorationElement, IUnlockableElement
{
    /// <summary>
    /// Set directly by the constructor, so creating the object raises no FloorTile change
    /// notification.
    /// </summary>
    private FloorTile _floorTile;
    private UserFloorTileInventory _userFloorTileInventory;
    /// <summary>
    /// Latches to true once both assets are found, so later reads skip the lookups; a false result
    /// is not stored, and every read repeats the check.
    /// </summary>
    private bool _IsOjectDownloaded = false;
    private int _stockAvailable;
    private System.Action _SelectAction;
    private int _buyQuantity = 1;

    public OmgFloorTile(FloorTile floorTile, UserFloorTileInventory userFloorTileInventory)
    {
        _floorTile = floorTile;
        // Set through the property, so a change notification for the inventory is raised during
        // construction.
        UserFloorTileInventory = userFloorTileInventory;
    }

    public int OccupiedSize { get { return 1; } }

    public System.DateTime OrderDecorateLastUpdateGameTime
    {
        get
        {
            // The lookup key pairs the unlock type, which is always FloorTile here, with the
            // tile's id.
            var uui = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockType), UnlockId);

            if (uui != null)
                return uui.OrderDecorateLastUpdateGameTime;
            // DateTime.MinValue marks a tile that has no unlock record for this user.
            return System.DateTime.MinValue;
        }
    }
    public OurMallGame.Models.DB.FloorTile FloorTile
    {
        get
        {
            return _floorTile;
        }
        set
        {
            _floorTile = value;
            RaisePropertyChanged(() => FloorTile);
        }
    }

    protected UserFloorTileInventory UserFloorTileInventory
    {
        get { return _userFloorTileInventory; }
        set
        {
            _userFloorTileInventory = value;
            RaisePropertyChanged(() => UserFloorTileInventory);
        }
    }
    public bool IsObjectDownloaded
    {
        get
        {
            if (_IsOjectDownloaded == true)
                return true;

            var Boutique = GameController.Instance.UserDataService.GetBoutique(FloorTile.BoutiqueId);
            string prefabName = string.Empty;

            // The prefab bundle name comes from the owning boutique's FloorTilePrefab with the
            // bundle suffix added, while the texture bundle is found by the Thumbnail path.
            prefabName = string.Format("{0}.ggl.assetbundle", Boutique.FloorTilePrefab); 
            var texureBundleInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(Thumbnail);
            var PrefabBundleInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(prefabName);

            // Both bundles must report the Downloaded status; if only one does, the code falls
            // through to the file checks below.
            if (texureBundleInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()
                && PrefabBundleInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                _IsOjectDownloaded = true;

            else if (System.IO.File.Exists(EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(Thumbnail))
                && System.IO.File.Exists(EvdaFen.IO.StoragePath.Instance.GetStreamingAssetsPath(prefabName)))
                _IsOjectDownloaded = true;

            return _IsOjectDownloaded;
        }
    }
    /// <summary>
    /// Floor tiles report no stock and need no stock, only design.
    /// </summary>
    public int RealStockAvaliable { get { return 0; } }
    public int StockAvailable { get { return 0; } }
    public bool NeedDesign { get { return true; } }
    public bool NeedStock { get { return false; } }


    public void ResetBuyQuantity() { _buyQuantity = 1; _refreshCost(); }
    public void ChangeBuyQuantity(int amt) { _buyQuantity = amt; _refreshCost(); }

    private void _refreshCost()
    {
    }

    /// <summary>
    /// The per-piece price times the buy quantity; for example, a gem cost of 3 with a quantity of
    /// 4 gives 12.
    /// </summary>
    public int DisplayGemCost { get { return FloorTile.GemCost * _buyQuantity; } }
    public int DisplayCoinCost { get { return FloorTile.CoinCost * _buyQuantity; } }
    public int DisplayCost { get { return Cost; } }
    public int GemCostPerPiece { get { return FloorTile.GemCost; } }
    public int CoinCostPerPiece { get { return FloorTile.CoinCost; } }
    /// <summary>
    /// Reads the quantity-scaled gem cost, so any positive gem price with a positive quantity
    /// counts as a gem item.
    /// </summary>
    public bool IsGemItem { get { return DisplayGemCost > 0; } }


    public int UnlockLevel { get { return FloorTile.UnlockLevel; } }
    public int UnlockQuestId { get { return FloorTile.UnlockQuestId; } }
    public string Thumbnail { get { return string.Format("Images/2x/{0}", FloorTile.Thumbnail); } }
    public bool IsMaxStock { get { return false; } }
    public int MaxQuantity { get { return 0; } }
    public System.Action SelectAction { get { return _SelectAction; } set { _SelectAction = value; } }
    public int GemCost { get { return FloorTile.GemCost; } }
    public int CoinCost { get { return FloorTile.CoinCost; } }
    /// <summary>
    /// Gem cost wins whenever it is positive. With GemCost 0 and CoinCost 250 this gives 250, and
    /// with GemCost 5 it gives 5 whatever the coin cost. The result is not scaled by the buy
    /// quantity.
    /// </summary>
    public int Cost { get { return GemCost <= 0 ? CoinCost : GemCost; } }
    /// <summary>
    /// Along with Id and Name, this falls back to a default when there is no record. The other
    /// members dereference FloorTile without checking.
    /// </summary>
    public int DisplayOrder { get { return FloorTile != null ? FloorTile.DisplayOrder : 99; } }
    public int Id { get { return FloorTile != null ? FloorTile.FloorTileId : 99; } }
    public string Name { get { return FloorTile != null ? FloorTile.DisplayName : string.Empty; } }
    public int BoutiqueId { get { return 0; } }
    public UnlockTypeEnum UnlockType { get { return UnlockTypeEnum.FloorTile; } }
    public int UnlockId { get { return FloorTile.FloorTileId; } }
    public bool RequiresPurchaseInDressup { get { return false; } }
    public string FurnitureSubSubType { get { return "floor_tile"; } }
    public int ManufacturerId { get { return 5; } }
    public bool IsHidden { get { return FloorTile.IsHidden; } }
    public DecorationTypeEnum DecorationType { get { return DecorationTypeEnum.FloorTile; } }

    public int DisplayTagId
    {
        get
        {
            // Returns FeatureTagId6 when it is set and 0 when it is not.
            if (FloorTile.FeatureTagId6 != 0)
                return FloorTile.FeatureTagId6;
            else
                return 0;
        }
    }


    public int ColorTagId1 { get { return FloorTile.ColorTagId1; } }
    public int ColorTagId2 { get { return FloorTile.ColorTagId2; } }
    public int ColorTagId3 { get { return FloorTile.ColorTagId3; } }
    public int FeatureTagId1 { get { return FloorTile.FeatureTagId1; } }
    public int FeatureTagId2 { get { return FloorTile.FeatureTagId2; } }
    public int FeatureTagId3 { get { return FloorTile.FeatureTagId3; } }
    public int FeatureTagId4 { get { return FloorTile.FeatureTagId4; } }
    public int FeatureTagId5 { get { return FloorTile.FeatureTagId5; } }
    public int FeatureTagId6 { get { return FloorTile.FeatureTagId6; } }
}
