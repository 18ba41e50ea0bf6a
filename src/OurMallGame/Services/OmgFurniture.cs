using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using OurMallGame.Models.DB;

namespace OurMallGame.Services
{
    /// <summary>
    /// A piece of furniture placed in a boutique: the player's row for it, the catalogue's
    /// furniture, and what it shows (the stocked product, or a mannequin's outfit).
    /// </summary>
    public class OmgFurniture : MvxNotifyPropertyChanged
    {
        private List<Item> _wornItems = new List<Item>();

        public OmgFurniture(UserFurniture userFurniture, Furniture furniture)
        {
            UserFurniture = userFurniture;
            Furniture = furniture;
        }

        public UserFurniture UserFurniture { get; private set; }
        public Furniture Furniture { get; private set; }

        public int UserFurnitureId
        {
            get { return UserFurniture.UserFurnitureId; }
        }

        public bool IsMannequin
        {
            get { return Furniture != null && Furniture.FurnitureTypeId == (int)FurnitureTypeBdd.Mannequin; }
        }

        /// <summary>
        /// The product on display, or 0.
        /// </summary>
        public int ProductId
        {
            get { return UserFurniture.ProductId; }
        }

        /// <summary>
        /// Pieces of the product still for sale.
        /// </summary>
        public int StockQuantity
        {
            get { return UserFurniture.StockQuantity; }
        }

        /// <summary>
        /// The product has sold out and its display waits to be cleaned up.
        /// </summary>
        public bool IsSoldOut
        {
            get { return UserFurniture.ProductId > 0 && UserFurniture.StockQuantity <= 0; }
        }

        public bool IsDirty
        {
            get { return UserFurniture.IsDirty; }
        }

        /// <summary>
        /// A mannequin's outfit as shown.
        /// </summary>
        public IList<Item> WornItems
        {
            get { return _wornItems; }
            set { _wornItems = new List<Item>(value); RaisePropertyChanged(() => WornItems); }
        }

        /// <summary>
        /// Tells the bindings the stock, sold-out or dirty state changed.
        /// </summary>
        public void RaiseStateChanged()
        {
            RaisePropertyChanged(() => StockQuantity);
            RaisePropertyChanged(() => IsSoldOut);
            RaisePropertyChanged(() => IsDirty);
        }
    }
}
