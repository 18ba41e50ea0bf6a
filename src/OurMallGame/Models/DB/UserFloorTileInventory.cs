using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// How many of a floor tile the player owns.
	/// </summary>
	[Table("user_floor_tile_inventory")]
	public class UserFloorTileInventory : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("floor_tile_id")]
		public int FloorTileId { get; set; }

		[Column("quantity")]
		public int Quantity { get; set; }
	}
}
