using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A boutique the player runs: its expansion level, floor and wall grids and rack and table
	/// capacity.
	/// </summary>
	[Table("user_boutique")]
	public class UserBoutique : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_boutique_id")]
		public int UserBoutiqueId { get; set; }

		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("boutique_level")]
		public int BoutiqueLevel { get; set; }

		[Column("floor_tile_id_grid")]
		public string FloorTileIdGrid { get; set; }

		[Column("wallpaper_id_grid")]
		public string WallpaperIdGrid { get; set; }

		[Column("rack_capacity")]
		public int RackCapacity { get; set; }

		[Column("table_capacity")]
		public int TableCapacity { get; set; }
	}
}
