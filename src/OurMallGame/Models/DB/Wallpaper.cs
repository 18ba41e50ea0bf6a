using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A wallpaper for the boutique walls; boutique 0 means every boutique.
	/// </summary>
	[Table("wallpaper")]
	public class Wallpaper : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "WallpaperId":
					this.WallpaperId = value;
					break;
				case "BoutiqueId":
					this.BoutiqueId = value;
					break;
				case "CoinCost":
					this.CoinCost = value;
					break;
				case "GemCost":
					this.GemCost = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "UnlockQuestId":
					this.UnlockQuestId = value;
					break;
				case "DealId":
					this.DealId = value;
					break;
				case "ColorTagId1":
					this.ColorTagId1 = value;
					break;
				case "ColorTagId2":
					this.ColorTagId2 = value;
					break;
				case "ColorTagId3":
					this.ColorTagId3 = value;
					break;
				case "FeatureTagId1":
					this.FeatureTagId1 = value;
					break;
				case "FeatureTagId2":
					this.FeatureTagId2 = value;
					break;
				case "FeatureTagId3":
					this.FeatureTagId3 = value;
					break;
				case "FeatureTagId4":
					this.FeatureTagId4 = value;
					break;
				case "FeatureTagId5":
					this.FeatureTagId5 = value;
					break;
				case "FeatureTagId6":
					this.FeatureTagId6 = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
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
		[Column("wallpaper_id")]
		public int WallpaperId { get; set; }

		[Indexed]
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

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

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("unlock_quest_id")]
		public int UnlockQuestId { get; set; }

		[Column("is_hidden")]
		public bool IsHidden { get; set; }

		[Column("deal_id")]
		public int DealId { get; set; }

		[Column("color_tag_id_1")]
		public int ColorTagId1 { get; set; }

		[Column("color_tag_id_2")]
		public int ColorTagId2 { get; set; }

		[Column("color_tag_id_3")]
		public int ColorTagId3 { get; set; }

		[Column("feature_tag_id_1")]
		public int FeatureTagId1 { get; set; }

		[Column("feature_tag_id_2")]
		public int FeatureTagId2 { get; set; }

		[Column("feature_tag_id_3")]
		public int FeatureTagId3 { get; set; }

		[Column("feature_tag_id_4")]
		public int FeatureTagId4 { get; set; }

		[Column("feature_tag_id_5")]
		public int FeatureTagId5 { get; set; }

		[Column("feature_tag_id_6")]
		public int FeatureTagId6 { get; set; }

		/// <summary>
		/// The thumbnail under the image folder, as its bundle is named.
		/// </summary>
		[Ignore]
		public string WallpaperThumbnail
		{
			get { return string.Format("Images/2x/{0}", Thumbnail); }
		}
	}
}
