/*
 * Maps one row of the item table. Two computed flags, IsEfaAsset and IsJsonAsset, are marked
 * Ignore, so SQLite neither creates nor fills columns for them. Through IAssetTag, code that
 * handles tagged assets can read an item's nine tag properties the same way as those of other
 * tagged types.
 */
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
		[PrimaryKey]
		[Column("item_id")]
		public int ItemId { get; set; }

		[Column("item_name")]
		public string ItemName { get; set; }

		/// <summary>
		/// BrandId and CategoryId are indexed for lookups by brand or category, while
		/// MetaCategoryId below is not.
		/// </summary>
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

		/// <summary>
		/// String == is an exact, case-sensitive match, so "EFA" or a null AssetType gives false.
		/// AssetType holds a single value, so at most one of the two flags is true, and both are
		/// false for any other text.
		/// </summary>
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
