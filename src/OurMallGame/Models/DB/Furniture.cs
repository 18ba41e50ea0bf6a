using EvdaFen.Data;
using SQLite;
using System.IO;
using System.Collections.Generic;
using EvdaFen.IO;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A piece of furniture for the boutique: type, prices, level and stock rules, thumbnail and
	/// asset bundles.
	/// </summary>
	[Table("furniture")]
	public class Furniture : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("furniture_name")]
		public string FurnitureName { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Indexed]
		[Column("furniture_type_id")]
		public int FurnitureTypeId { get; set; }

		[Column("manufacturer_id")]
		public int ManufacturerId { get; set; }

		[Column("thumbnail")]
		public string Thumbnail { get; set; }

		[Column("streaming_bundle_ggl")]
		public string StreamingBundleGgl { get; set; }

		[Column("streaming_bundle_path")]
		public string StreamingBundlePath { get; set; }

		[Column("coin_cost")]
		public int CoinCost { get; set; }

		[Column("gem_cost")]
		public int GemCost { get; set; }

		[Column("xp_gain")]
		public int XpGain { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("unlock_quest_id")]
		public int UnlockQuestId { get; set; }

		/// <summary>
		/// 0 means the default cap of 5.
		/// </summary>
		[Column("max_qty")]
		public int MaxQty { get; set; }

		[Column("max_qty_gem_unlock_cost")]
		public int MaxQtyGemUnlockCost { get; set; }

		[Column("price_escalate_factor")]
		public float PriceEscalateFactor { get; set; }

		[Column("is_hidden")]
		public bool IsHidden { get; set; }

		[Column("deal_id")]
		public int DealId { get; set; }

		private bool _IsOjectDownloaded;

		/// <summary>
		/// Filled by the data service when the furniture list is built.
		/// </summary>
		[Ignore]
		public List<FurnitureColor> FurnitureColorList { get; set; }

		public string GetThumbnail()
		{
			return string.Format("Images/2x/{0}", Thumbnail);
		}

		/// <summary>
		/// Both the thumbnail and the ggl bundle must be recorded as downloaded or be present under the
		/// streaming assets; only a true result is kept.
		/// </summary>
		[Ignore]
		public bool IsObjectDownloaded
		{
			get
			{
				if (_IsOjectDownloaded)
					return true;
				var thumbnailInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(GetThumbnail());
				var gglInfo = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(StreamingBundleGgl);
				if (thumbnailInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString() && gglInfo.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
					_IsOjectDownloaded = true;
				else if (File.Exists(StoragePath.Instance.GetStreamingAssetsPath(GetThumbnail())) && File.Exists(StoragePath.Instance.GetStreamingAssetsPath(StreamingBundleGgl)))
					_IsOjectDownloaded = true;
				return _IsOjectDownloaded;
			}
		}
	}
}
