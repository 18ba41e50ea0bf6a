/*
 * Maps a dress-up look for the player's character to the you_customization table and exposes it
 * through the dress-up and unlock interfaces. Display data such as the thumbnail and the tag ids
 * is not stored here. It is read from the linked Item, which is fetched from the user data service
 * on first access and then cached. IsObjectDownloaded combines bundle download records with a
 * check for files in streaming assets, and it caches only a positive answer. A look that finishes
 * downloading later is therefore detected on the next read.
 */
using System;
using EvdaFen.Data;
using SQLite;
using System.IO;
using EvdaFen.IO;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A look item for the player's own character (hair, make-up ...), sold in the dress-up shop
	/// for coins or gems.
	/// </summary>
	[Table("you_customization")]
	public class YouCustomization : IDataAccessObject, IDataSetter, IDressupObject, IUnlockableElement
	{
		[PrimaryKey]
		[Column("you_customization_id")]
		public int YouCustomizationId { get; set; }

		[Indexed]
		[Column("item_id")]
		public int ItemId { get; set; }

		[Column("name")]
		public string Name { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("min_vip_level")]
		public int MinVipLevel { get; set; }

		[Column("coin_cost")]
		public int CoinCost { get; set; }

		[Column("gem_cost")]
		public int GemCost { get; set; }

		[Column("is_hidden")]
		public bool IsHidden { get; set; }

		[Column("unlock_quest_id")]
		public int UnlockQuestId { get; set; }

		[Column("quest_event_id")]
		public int QuestEventId { get; set; }

		[Column("deal_id")]
		public int DealId { get; set; }

		[Column("daily_limited_date")]
		public DateTime DailyLimitedDate { get; set; }

		private Item _Item;
		private bool _IsOjectDownloaded;

		/// <summary>
		/// The item row is loaded on first use and kept.
		/// </summary>
		[Ignore]
		public Item Item
		{
			get
			{
				if (_Item == null)
				{
					// If the service returns null, the field stays null and the lookup is repeated
					// on every read until it succeeds.
					_Item = GameController.Instance.UserDataService.GetItem(ItemId);
				}
				return _Item;
			}
		}

		/// <summary>
		/// A JSON look needs its thumbnail, an EFA look its thumbnail and package, either recorded as
		/// downloaded or present under the streaming assets; only a true result is kept.
		/// </summary>
		[Ignore]
		public bool IsObjectDownloaded
		{
			get
			{
				// A missing item reports false without consulting the download records, and that
				// false is not cached.
				if (_IsOjectDownloaded || Item == null)
					return _IsOjectDownloaded;
				var thumbnailInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(GetThumbnail());
				if (Item.IsEfaAsset)
				{
					var efaInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(Item.EfaFileName);
					// The download status is compared as text against the enum's name, so a record
					// counts as downloaded only if it stores exactly that spelling.
					if (thumbnailInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString() && efaInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
						_IsOjectDownloaded = true;
					else if (File.Exists(StoragePath.Instance.GetStreamingAssetsPath(GetThumbnail())) && File.Exists(StoragePath.Instance.GetStreamingAssetsPath(Item.EfaFileName)))
						_IsOjectDownloaded = true;
				}
				else if (thumbnailInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString() || File.Exists(StoragePath.Instance.GetStreamingAssetsPath(GetThumbnail())))
				{
					// A non-EFA look needs only its thumbnail, found through either a download
					// record or a file in streaming assets.
					_IsOjectDownloaded = true;
				}
				return _IsOjectDownloaded;
			}
		}

		public int GetQuestEventId()
		{
			return QuestEventId;
		}

		public int GetMinVipLevel()
		{
			return MinVipLevel;
		}

		public int GetUnlockLevel()
		{
			return UnlockLevel;
		}

		public string GetThumbnail()
		{
			// With no item this returns null, and the download check then passes that null on as
			// the bundle name.
			return Item != null ? Item.Thumbnail : null;
		}

		public int GetUnlockQuestId()
		{
			return UnlockQuestId;
		}

		public bool IsProduct()
		{
			return false;
		}

		public int GetProductId()
		{
			return 0;
		}

		public string GetName()
		{
			return Name;
		}

		public int GetItemId()
		{
			return ItemId;
		}

		public DateTime GetDailyLimitedDate()
		{
			return DailyLimitedDate;
		}

		[Ignore]
		public UnlockTypeEnum UnlockType
		{
			get { return UnlockTypeEnum.Item; }
		}

		[Ignore]
		public int UnlockId
		{
			// The unlock identity is the item id, not YouCustomizationId, so unlock records match
			// this look through its item.
			get { return ItemId; }
		}

		/// <summary>
		/// A look with a coin or gem price has to be bought in the dress-up shop.
		/// </summary>
		[Ignore]
		public bool RequiresPurchaseInDressup
		{
			// For example, GemCost 0 with CoinCost 20 gives true, while both at 0 gives false.
			get { return GemCost > 0 || CoinCost > 0; }
		}

		[Ignore]
		public int SortId
		{
			get { return YouCustomizationId; }
		}

		[Ignore]
		public bool IsShowingInfo { get; set; }

		[Ignore]
		public int ColorTagId1 { get { return Item.ColorTagId1; } }
		[Ignore]
		public int ColorTagId2 { get { return Item.ColorTagId2; } }
		[Ignore]
		public int ColorTagId3 { get { return Item.ColorTagId3; } }
		[Ignore]
		public int FeatureTagId1 { get { return Item.FeatureTagId1; } }
		[Ignore]
		public int FeatureTagId2 { get { return Item.FeatureTagId2; } }
		[Ignore]
		public int FeatureTagId3 { get { return Item.FeatureTagId3; } }
		[Ignore]
		public int FeatureTagId4 { get { return Item.FeatureTagId4; } }
		[Ignore]
		public int FeatureTagId5 { get { return Item.FeatureTagId5; } }
		[Ignore]
		public int FeatureTagId6 { get { return Item.FeatureTagId6; } }
	}
}
