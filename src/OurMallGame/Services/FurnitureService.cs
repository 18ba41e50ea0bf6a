using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Data;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The furniture of the boutique shown: each placed piece with its scene object. Products are
    /// stocked on furniture and sell to shoppers over time, while the game runs (online sales,
    /// coins at once) or while it is away (offline sales, kept per boutique for the sales report
    /// until collected). A sold-out display is cleaned up for a reward, and a piece may get dirty
    /// and need a clean-up too. Mannequins show an outfit.
    /// </summary>
    public class FurnitureService : MvxNotifyPropertyChanged
    {
        private readonly UserDataService _userDataService;
        private readonly GameObject _root;
        private readonly List<FurnitureView> _furnitureViews = new List<FurnitureView>();
        private readonly Dictionary<int, int> _offlineSellBoutiqueCoins = new Dictionary<int, int>();
        private bool _canDoNormalAction = true;

        public FurnitureService(UserDataService userDataService)
        {
            _userDataService = userDataService;
            _root = new GameObject("Furniture");
            FurnitureList = new ObservableCollection<OmgFurniture>();
            CanSelectFurniture = true;
            FurnitureCollectionViewMode = FurnitureCollectionViewMode.None;
        }

        #region Properties

        /// <summary>
        /// The pieces placed in the boutique shown.
        /// </summary>
        public ObservableCollection<OmgFurniture> FurnitureList { get; private set; }

        public List<FurnitureView> FurnitureViewList
        {
            get { return _furnitureViews.Where(x => !x.IsPlaceHolder).ToList(); }
        }

        public int BoutiqueId { get; private set; }

        public bool CanDoNormalAction
        {
            get { return _canDoNormalAction; }
            set { _canDoNormalAction = value; RaisePropertyChanged(() => CanDoNormalAction); }
        }

        public bool CanSelectFurniture { get; set; }

        public FurnitureCollectionViewMode FurnitureCollectionViewMode { get; set; }

        /// <summary>
        /// Coins sold while the game was away, by boutique id, until collected.
        /// </summary>
        public Dictionary<int, int> OfflineSellBoutiqueCoins
        {
            get { return _offlineSellBoutiqueCoins; }
        }

        #endregion

        #region Placing

        /// <summary>
        /// Shows the boutique's placed furniture, replacing what was shown.
        /// </summary>
        public void LoadBoutique(int boutiqueId)
        {
            foreach (FurnitureView view in _furnitureViews.ToList())
                RemoveView(view);
            // One by one: the furniture list's view models follow adds and removes, not resets.
            while (FurnitureList.Count > 0)
                FurnitureList.RemoveAt(FurnitureList.Count - 1);
            BoutiqueId = boutiqueId;
            foreach (UserFurniture userFurniture in _userDataService.GetUserFurnitureListByBoutiqueId(boutiqueId))
                PlaceFurniture(userFurniture);
        }

        /// <summary>
        /// Shows a piece placed in the boutique shown (a piece of another boutique is only saved).
        /// </summary>
        public OmgFurniture PlaceFurniture(UserFurniture userFurniture)
        {
            if (userFurniture.Furniture == null)
                userFurniture.Furniture = _userDataService.GetFurniture(userFurniture.FurnitureId);
            if (userFurniture.UserBoutiqueId != BoutiqueId)
                return null;

            OmgFurniture furniture = new OmgFurniture(userFurniture, userFurniture.Furniture);
            GameObject go = new GameObject(string.Format("Furniture_{0}_{1}", userFurniture.FurnitureId, userFurniture.UserFurnitureId));
            go.transform.SetParent(_root.transform, false);
            FurnitureView view = go.AddComponent<FurnitureView>();
            view.Setup(furniture);
            _furnitureViews.Add(view);
            FurnitureList.Add(furniture);

            if (furniture.IsMannequin)
            {
                List<Item> outfit = _userDataService.GetUserMannequinWornItemList(userFurniture.UserFurnitureId)
                    .Select(x => _userDataService.GetItem(x.ItemId)).Where(x => x != null).ToList();
                SyncMannequin(furniture, outfit);
            }
            return furniture;
        }

        public void RemoveAllPlaceHolder()
        {
            foreach (FurnitureView view in _furnitureViews.Where(x => x.IsPlaceHolder).ToList())
                RemoveView(view);
        }

        /// <summary>
        /// Takes the piece off the map; it stays in the player's inventory.
        /// </summary>
        public void RemoveFurniture(OmgFurniture furniture)
        {
            FurnitureView view = GetFurnitureView(furniture.UserFurnitureId);
            if (view != null)
                RemoveView(view);
            FurnitureList.Remove(furniture);
            _userDataService.RemoveFurniture(furniture.UserFurniture);
        }

        /// <summary>
        /// Takes every piece of the boutique off the map, into the inventory.
        /// </summary>
        public void ClearBoutique(int boutiqueId)
        {
            foreach (UserFurniture userFurniture in _userDataService.GetUserFurnitureListByBoutiqueId(boutiqueId))
            {
                OmgFurniture shown = FurnitureList.FirstOrDefault(x => x.UserFurniture == userFurniture);
                if (shown != null)
                    RemoveFurniture(shown);
                else
                    _userDataService.RemoveFurniture(userFurniture);
            }
        }

        public void RemoveAllFurniture()
        {
            ClearBoutique(BoutiqueId);
        }

        public FurnitureView GetFurnitureView(int userFurnitureId)
        {
            return _furnitureViews.FirstOrDefault(x => !x.IsPlaceHolder && x.UserFurniture != null && x.UserFurniture.UserFurnitureId == userFurnitureId);
        }

        private void RemoveView(FurnitureView view)
        {
            _furnitureViews.Remove(view);
            view.transform.SetParent(null);
            Object.Destroy(view.gameObject);
        }

        /// <summary>
        /// After an update of the catalogue, the boutique is shown again from the new rows.
        /// </summary>
        public void OnUpgrade()
        {
            foreach (UserFurniture userFurniture in _userDataService.UserFurnitureList)
            {
                userFurniture.Furniture = _userDataService.GetFurniture(userFurniture.FurnitureId);
                userFurniture.Product = _userDataService.GetProduct(userFurniture.ProductId);
            }
            if (BoutiqueId > 0)
                LoadBoutique(BoutiqueId);
        }

        /// <summary>
        /// Placed pieces with nothing on display.
        /// </summary>
        public int getIdleFurnitureNumber()
        {
            return FurnitureList.Count(x => !x.IsMannequin && x.ProductId == 0);
        }

        #endregion

        #region Stock and sales

        /// <summary>
        /// Sales while the game runs, for the given seconds: coins are earned at once.
        /// </summary>
        public void OnlineRemoveAsset(float seconds)
        {
            foreach (KeyValuePair<int, int> sold in Sell(seconds))
            {
                if (sold.Value > 0)
                    _userDataService.EarnCoin(sold.Value, TransactionPlace.NONE);
            }
        }

        /// <summary>
        /// Sales while the game was away (GameTime's offline span): the coins are kept per
        /// boutique for the sales report. Gives the coins sold and the seconds away.
        /// </summary>
        public void OfflineRemoveAsset(out int totalCoinsGained, out int totalOfflineSeconds)
        {
            totalOfflineSeconds = (int)EvdaFen.GameTime.ElapsedOfflineGameTime;
            totalCoinsGained = 0;
            if (totalOfflineSeconds <= 0)
                return;
            foreach (KeyValuePair<int, int> sold in Sell(totalOfflineSeconds))
            {
                int coins;
                _offlineSellBoutiqueCoins.TryGetValue(sold.Key, out coins);
                _offlineSellBoutiqueCoins[sold.Key] = coins + sold.Value;
                totalCoinsGained += sold.Value;
            }
        }

        public void CollectAllOfflineSellBoutiqueCoins()
        {
            int total = _offlineSellBoutiqueCoins.Values.Sum();
            _offlineSellBoutiqueCoins.Clear();
            if (total > 0)
                _userDataService.EarnCoin(total, TransactionPlace.NONE);
        }

        /// <summary>
        /// Sells from every stocked piece of every boutique for the given seconds: each product
        /// sells CustomersPerHour pieces an hour (the fraction left over sells by chance), at its
        /// price per piece raised by the VIP bonus. A piece that sells out may get dirty. Gives
        /// the coins by boutique.
        /// </summary>
        private Dictionary<int, int> Sell(float seconds)
        {
            Dictionary<int, int> coinsByBoutique = new Dictionary<int, int>();
            int dirtyCount = _userDataService.UserFurnitureList.Count(x => x.IsDirty);
            foreach (UserFurniture userFurniture in _userDataService.UserFurnitureList.ToList())
            {
                if (userFurniture.ProductId <= 0 || userFurniture.StockQuantity <= 0)
                    continue;
                Product product = userFurniture.Product ?? _userDataService.GetProduct(userFurniture.ProductId);
                if (product == null)
                    continue;

                float expected = product.CustomersPerHour * seconds / 3600f;
                int pieces = (int)expected;
                if (Random.value < expected - pieces)
                    pieces++;
                pieces = Mathf.Min(pieces, userFurniture.StockQuantity);
                if (pieces <= 0)
                    continue;

                userFurniture.StockQuantity -= pieces;
                if (userFurniture.StockQuantity == 0 && dirtyCount < _userDataService.LevelDirtyMax() && Random.value < _userDataService.LevelCleanupChance())
                {
                    userFurniture.IsDirty = true;
                    dirtyCount++;
                }
                userFurniture.Save();

                int coins = _userDataService.soldBonus(_userDataService.UserData.UserVIP_Level, pieces * product.SellPricePerPiece);
                int boutiqueCoins;
                coinsByBoutique.TryGetValue(userFurniture.UserBoutiqueId, out boutiqueCoins);
                coinsByBoutique[userFurniture.UserBoutiqueId] = boutiqueCoins + coins;

                OmgFurniture shown = FurnitureList.FirstOrDefault(x => x.UserFurniture == userFurniture);
                if (shown != null)
                    shown.RaiseStateChanged();
            }
            return coinsByBoutique;
        }

        #endregion

        #region Mannequins

        /// <summary>
        /// The mannequin's outfit with the item put on in place of the item of its category.
        /// </summary>
        public IEnumerable<Item> EquipMannequinItem(OmgFurniture furniture, Item item)
        {
            List<Item> outfit = furniture.WornItems.Where(x => x.CategoryId != item.CategoryId).ToList();
            outfit.Add(item);
            SyncMannequin(furniture, outfit);
            return outfit;
        }

        public IEnumerable<Item> UnequipMannequinItem(OmgFurniture furniture, Item item)
        {
            List<Item> outfit = furniture.WornItems.Where(x => x.ItemId != item.ItemId).ToList();
            SyncMannequin(furniture, outfit);
            return outfit;
        }

        /// <summary>
        /// Shows the outfit on the mannequin.
        /// </summary>
        public void SyncMannequin(OmgFurniture furniture, IList<Item> items)
        {
            furniture.WornItems = items;
            FurnitureView view = GetFurnitureView(furniture.UserFurnitureId);
            if (view == null || view.MannequinComponent == null)
                return;
            EquipmentController equipment = new EquipmentController(view.MannequinComponent.gameObject);
            StaffCharacter.SyncEquipment(equipment, items, false);
            equipment.ReloadJsonItems(CosmeticPart.All, true);
        }

        #endregion
    }
}
