/*
 * Wraps one Wallpaper database record and the player's inventory row for it as a decoration and
 * unlockable element, and raises MvvmCross change notices for bound views. Most properties read
 * straight from the wrapped Wallpaper. Cost uses the gem price when one is set and the coin price
 * otherwise. DisplayGemCost and DisplayCoinCost multiply those prices by a buy quantity set
 * through ResetBuyQuantity and ChangeBuyQuantity. Download state and the last decorate time are
 * looked up on demand from the download records, the files on disk and the user data service.
 */
using System;
using System.Linq.Expressions;

using Cirrious.MvvmCross.ViewModels;

using EvdaFen.IO;
using System.IO;

using OurMallGame.Models.DB;

namespace OurMallGame.Data
{
	public class OmgWallpaper : MvxNotifyPropertyChanged, IDecorationElement, IUnlockableElement
	{
		public OmgWallpaper(Wallpaper wallpaper, UserWallpaperInventory userWallpaperInventory)
		{
			// The wallpaper is stored before StockAvailable is assigned because that setter reads
			// Cost, which reads the wallpaper's prices. Writing the field directly also skips the
			// Wallpaper change notice during construction.
			this._wallpaper = wallpaper;
			UserWallpaperInventory = userWallpaperInventory;
			// Without an inventory row the stock starts at 0. With one, its Quantity goes through
			// the setter, which still forces 0 when Cost is 0.
			StockAvailable = UserWallpaperInventory != null ? UserWallpaperInventory.Quantity : 0;
		}

		public int OccupiedSize
		{
			get
			{
				return 1;
			}
		}

		public DateTime OrderDecorateLastUpdateGameTime
		{
			get
			{
				// Finds the player's unlock record from the Wallpaper unlock type and the
				// wallpaper id. DateTime.MinValue means no record, so it sorts before any real
				// time.
				OurMallGame.Models.DB.UserUnlockItem uUnlockItem = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(OurMallGame.Models.DB.UserUnlockItem.GetUnlockType(this.UnlockType), this.UnlockId);
				if (uUnlockItem != null)
				{
					return uUnlockItem.OrderDecorateLastUpdateGameTime;
				}
				else
				{
					return DateTime.MinValue;
				}
			}
		}

		// cached objects.
		OurMallGame.Models.DB.Wallpaper _wallpaper;
		UserWallpaperInventory _userWallpaperInventory;
		/// <summary>
		/// Set to true once the wallpaper counts as downloaded and never cleared, so later reads
		/// skip the lookups. A false result is not cached and is checked again on the next read.
		/// </summary>
		bool _IsOjectDownloaded;

		public OurMallGame.Models.DB.Wallpaper Wallpaper
		{
			get { return _wallpaper; }
			set { _wallpaper = value; RaisePropertyChanged(() => Wallpaper); }
		}

		public UserWallpaperInventory UserWallpaperInventory
		{
			get{ return _userWallpaperInventory; }
			set{ _userWallpaperInventory = value; }
		}
		public bool IsObjectDownloaded
        {
			get
            {
				if (_IsOjectDownloaded || Wallpaper == null)
                {
					return true;
				}

                string ggl = string.Empty;
                ggl = Wallpaper.StreamingBundleGgl;

                UserBundleDownloadInfo info = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(Thumbnail);
                UserBundleDownloadInfo gglInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(ggl);

				// Status is stored as text, so it is compared with the name of the Downloaded
				// value. If either record is not marked Downloaded, the files are looked for in
				// the streaming assets path instead, and finding both also caches true.
				if (info.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString()
					&& gglInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
				{
					_IsOjectDownloaded = true;
				}
				else if (File.Exists(StoragePath.Instance.GetStreamingAssetsPath(Thumbnail)) && File.Exists(StoragePath.Instance.GetStreamingAssetsPath(ggl)))
                {
					_IsOjectDownloaded = true;
				}

				return _IsOjectDownloaded;
			}
		}
		public int GemCost
		{
			get
			{
				return Wallpaper != null ? Wallpaper.GemCost : 0;
			}
		}
		public int CoinCost
		{
			get
			{
				return Wallpaper.CoinCost;
			}
		}
		public bool IsGemItem
		{
			get
			{
				return (GemCost > 0);
			}
		}
		public int UnlockLevel
		{
			get
			{
				return Wallpaper.UnlockLevel;
			}
		}
		public int UnlockQuestId
		{
			get
			{
				return Wallpaper.UnlockQuestId;
			}
		}
		public string Thumbnail
		{
			get
			{
				// Prefixes the stored file name with the 2x image folder, so "a.png" becomes
				// "Images/2x/a.png". IsObjectDownloaded uses this same path for its download
				// lookup.
				return string.Format("Images/2x/{0}", Wallpaper.Thumbnail);
			}
		}
		public int StockAvailable
		{
			get
			{
				return 0;
			}

			set
			{
				// A free item (Cost 0) stores 0 stock whatever value is passed.
				if (Cost == 0)
				{
					_stockAvailable = 0;
				}
				else
				{
					_stockAvailable = value;
				}

				RaisePropertyChanged(() => StockAvailable);
			}
		}
		public bool NeedDesign
		{
			get
			{
				return true;
			}
		}
		public bool NeedStock
		{
			get
			{
				return false;
			}
		}
		public int Cost
		{
			get
			{
				// Example: GemCost 5 gives 5 whatever CoinCost is; GemCost 0 with CoinCost 200
				// gives 200.
				return IsGemItem ? GemCost : CoinCost;
			}
		}
		public bool IsMaxStock
		{
			// hard coded it so it will go with MaxQuantity
			get
			{
				return false;
			}
		}
		public int MaxQuantity
		{
			// hard coded it so it will go with IsMaxStock
			get
			{
				return 0;
			}
		}
		Action _SelectAction;
		int _stockAvailable;
		public System.Action SelectAction
		{
			get
			{
				return _SelectAction;
			}

			set
			{
				_SelectAction = value;
			}
		}
		public int DisplayOrder
		{
			get
			{
				return Wallpaper != null ? Wallpaper.UnlockLevel : 99;
			}
		}
		public int Id
		{
			get
			{
				return Wallpaper != null ? Wallpaper.WallpaperId : 99;
			}
		}
		public string Name
		{
			get
			{
				return Wallpaper != null ? Wallpaper.DisplayName : string.Empty;
			}
		}

		/// <summary>
		/// Starts at 1. Example: a quantity of 3 with CoinCost 200 makes DisplayCoinCost 600.
		/// </summary>
		int _buyQuantity = 1;
		public int DisplayGemCost
		{
			get
			{
				return GemCost * _buyQuantity;
			}
		}
		public int DisplayCoinCost
		{
			get
			{
				return CoinCost * _buyQuantity;
			}
		}
		public int DisplayCost
		{
			get
			{
				return Cost;
			}
		}
		public int BoutiqueId
		{
			get
			{
				return _wallpaper.BoutiqueId;
			}
		}
		public void ResetBuyQuantity()
		{
			_buyQuantity = 1;
			_refreshCost();
		}
		public void ChangeBuyQuantity(int amt)
		{
			_buyQuantity = amt;
			_refreshCost();
		}
		/// <summary>
		/// Only DisplayCost is announced, and it returns the single-unit Cost. DisplayGemCost and
		/// DisplayCoinCost get no change notice when the quantity changes.
		/// </summary>
		void _refreshCost()
		{
			RaisePropertyChanged(() => DisplayCost);
		}
		public UnlockTypeEnum UnlockType
		{
			get
			{
				return UnlockTypeEnum.Wallpaper;
			}
		}
		public int UnlockId
		{
			get
			{
				return Wallpaper.WallpaperId;
			}
		}
		public bool RequiresPurchaseInDressup
		{
			get { return false; }
		}
		public string FurnitureSubSubType
		{
			get { return "wallpaper"; }
		}
		public int ManufacturerId
		{
			get { return 6; }
		}
		public bool IsHidden
		{
			get
			{
				return Wallpaper.IsHidden;
			}
		}
		public DecorationTypeEnum DecorationType
        {
			get
            {
				return DecorationTypeEnum.Wallpaper;
			}
        }
		public int DisplayTagId
		{
			get
			{
				if (Wallpaper.FeatureTagId6 != 0)
					return Wallpaper.FeatureTagId6;

				return 0;
			}
		}
		public int ColorTagId1 { get { return Wallpaper.ColorTagId1; } }
		public int ColorTagId2 { get { return Wallpaper.ColorTagId2; } }
		public int ColorTagId3 { get { return Wallpaper.ColorTagId3; } }
		public int FeatureTagId1 { get { return Wallpaper.FeatureTagId1; } }
		public int FeatureTagId2 { get { return Wallpaper.FeatureTagId2; } }
		public int FeatureTagId3 { get { return Wallpaper.FeatureTagId3; } }
		public int FeatureTagId4 { get { return Wallpaper.FeatureTagId4; } }
		public int FeatureTagId5 { get { return Wallpaper.FeatureTagId5; } }
		public int FeatureTagId6 { get { return Wallpaper.FeatureTagId6; } }
	}
}
