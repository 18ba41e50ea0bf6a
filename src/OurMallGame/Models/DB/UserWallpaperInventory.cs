using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// How many of a wallpaper the player owns.
	/// </summary>
	[Table("user_wallpaper_inventory")]
	public class UserWallpaperInventory : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("wallpaper_id")]
		public int WallpaperId { get; set; }

		[Column("quantity")]
		public int Quantity { get; set; }
	}
}
