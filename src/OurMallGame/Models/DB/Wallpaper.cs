/*
 * Describes one wallpaper as a row of the wallpaper table: the boutique it belongs to, its
 * streaming bundle, coin and gem prices, unlock conditions, and colour and feature tag ids. The
 * only logic is WallpaperThumbnail, which builds an image path from the stored thumbnail name.
 */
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
		[PrimaryKey]
		[Column("wallpaper_id")]
		public int WallpaperId { get; set; }

		/// <summary>
		/// Indexed so that queries filtering on boutique can use the index instead of scanning the
		/// table.
		/// </summary>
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

		/// <summary>
		/// The tag slots are fixed columns, so a wallpaper carries at most three colour tags and
		/// six feature tags.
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

		/// <summary>
		/// The thumbnail under the image folder, as its bundle is named.
		/// </summary>
		[Ignore]
		public string WallpaperThumbnail
		{
			// For a Thumbnail of "wp_01.png" this gives "Images/2x/wp_01.png". A null Thumbnail is
			// formatted as empty, giving "Images/2x/".
			get { return string.Format("Images/2x/{0}", Thumbnail); }
		}
	}
}
