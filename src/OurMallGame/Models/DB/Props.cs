/*
 * Maps one row of the props table. The four bundle names are separate string columns rather than a
 * list, so code that needs every bundle must read each property in turn. Its nine tag columns let
 * it be handled through IAssetTag like an item.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A prop product (not worn): its thumbnail and up to four extra asset bundles, filled in
	/// order.
	/// </summary>
	[Table("props")]
	public class Props : IDataAccessObject, IDataSetter, IAssetTag
	{
		/// <summary>
		/// No name column is stored, so an id and a thumbnail are all that identify a prop row.
		/// </summary>
		[PrimaryKey]
		[Column("props_id")]
		public int PropsId { get; set; }

		[Column("thumbnail")]
		public string Thumbnail { get; set; }

		[Column("props_bundle_name_1")]
		public string PropsBundleName1 { get; set; }

		[Column("props_bundle_name_2")]
		public string PropsBundleName2 { get; set; }

		[Column("props_bundle_name_3")]
		public string PropsBundleName3 { get; set; }

		[Column("props_bundle_name_4")]
		public string PropsBundleName4 { get; set; }

		[Column("deal_id")]
		public int DealId { get; set; }

		/// <summary>
		/// Each public property here matches an IAssetTag member in name and type, and that is how
		/// the class implements the interface.
		/// </summary>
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
	}
}
