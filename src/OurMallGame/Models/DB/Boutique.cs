using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A boutique the player can run: its default floor and walls, starting capacity and prefabs.
	/// </summary>
	[Table("boutique")]
	public class Boutique : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("boutique_name_short")]
		public string BoutiqueNameShort { get; set; }

		/// <summary>
		/// The dress-up background picture shown in this boutique.
		/// </summary>
		[Column("dressup_screen")]
		public string DressupScreen { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("default_floor_tile_id_grid")]
		public string DefaultFloorTileIdGrid { get; set; }

		[Column("default_wallpaper_id_grid")]
		public string DefaultWallpaperIdGrid { get; set; }

		[Column("starting_capacity")]
		public int StartingCapacity { get; set; }

		[Column("floor_tile_prefab")]
		public string FloorTilePrefab { get; set; }
	}
}
