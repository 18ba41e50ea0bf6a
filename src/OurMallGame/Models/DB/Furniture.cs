using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "FurnitureId":
					this.FurnitureId = value;
					break;
				case "FurnitureTypeId":
					this.FurnitureTypeId = value;
					break;
				case "ManufacturerId":
					this.ManufacturerId = value;
					break;
				case "CoinCost":
					this.CoinCost = value;
					break;
				case "GemCost":
					this.GemCost = value;
					break;
				case "XpGain":
					this.XpGain = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "UnlockQuestId":
					this.UnlockQuestId = value;
					break;
				case "MaxQty":
					this.MaxQty = value;
					break;
				case "MaxQtyGemUnlockCost":
					this.MaxQtyGemUnlockCost = value;
					break;
				case "DealId":
					this.DealId = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "PriceEscalateFactor":
					this.PriceEscalateFactor = value;
					break;
				}
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "IsHidden":
					this.IsHidden = value;
					break;
				}
			}
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "FurnitureName":
					this.FurnitureName = value;
					break;
				case "DisplayName":
					this.DisplayName = value;
					break;
				case "Thumbnail":
					this.Thumbnail = value;
					break;
				case "StreamingBundleGgl":
					this.StreamingBundleGgl = value;
					break;
				case "StreamingBundlePath":
					this.StreamingBundlePath = value;
					break;
				}
			}
		}

		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}

		public virtual void SetByte(string columnName, byte value)
		{
		}

		public virtual void SetSByte(string columnName, sbyte value)
		{
		}

		public virtual void SetInt16(string columnName, Int16 value)
		{
		}

		public virtual void SetUInt16(string columnName, UInt16 value)
		{
		}

		public virtual void SetUInt32(string columnName, UInt32 value)
		{
		}

		public virtual void SetLong(string columnName, Int64 value)
		{
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}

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
