using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One wearable or placeable asset: its category and brand, asset files, thumbnail and the
	/// colour and feature tags shown with it.
	/// </summary>
	[Table("item")]
	public class Item : IDataAccessObject, IDataSetter, IAssetTag
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "ItemId":
					this.ItemId = value;
					break;
				case "BrandId":
					this.BrandId = value;
					break;
				case "CategoryId":
					this.CategoryId = value;
					break;
				case "MetaCategoryId":
					this.MetaCategoryId = value;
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
				case "IsAwardItem":
					this.IsAwardItem = value;
					break;
				}
			}
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "ItemName":
					this.ItemName = value;
					break;
				case "AssetType":
					this.AssetType = value;
					break;
				case "JsonType":
					this.JsonType = value;
					break;
				case "EfaFileName":
					this.EfaFileName = value;
					break;
				case "TemplatePackageFileName":
					this.TemplatePackageFileName = value;
					break;
				case "MaterialColorHdPvretc1PackageFileName":
					this.MaterialColorHdPvretc1PackageFileName = value;
					break;
				case "Thumbnail":
					this.Thumbnail = value;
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
		[Column("item_id")]
		public int ItemId { get; set; }

		[Column("item_name")]
		public string ItemName { get; set; }

		[Indexed]
		[Column("brand_id")]
		public int BrandId { get; set; }

		[Indexed]
		[Column("category_id")]
		public int CategoryId { get; set; }

		[Column("meta_category_id")]
		public int MetaCategoryId { get; set; }

		/// <summary>
		/// "efa" for a 3D package, "json" for a material or face-shape definition.
		/// </summary>
		[Column("asset_type")]
		public string AssetType { get; set; }

		[Column("json_type")]
		public string JsonType { get; set; }

		[Column("efa_file_name")]
		public string EfaFileName { get; set; }

		[Column("template_package_file_name")]
		public string TemplatePackageFileName { get; set; }

		[Column("material_color_hd_pvretc1_package_file_name")]
		public string MaterialColorHdPvretc1PackageFileName { get; set; }

		[Column("thumbnail")]
		public string Thumbnail { get; set; }

		[Column("deal_id")]
		public int DealId { get; set; }

		[Column("is_award_item")]
		public bool IsAwardItem { get; set; }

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

		[Ignore]
		public bool IsEfaAsset
		{
			get { return AssetType == "efa"; }
		}

		[Ignore]
		public bool IsJsonAsset
		{
			get { return AssetType == "json"; }
		}
	}
}
