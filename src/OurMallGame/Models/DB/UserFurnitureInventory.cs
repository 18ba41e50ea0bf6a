using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// How many of a piece of furniture the player owns.
	/// </summary>
	[Table("user_furniture_inventory")]
	public class UserFurnitureInventory : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("quantity")]
		public int Quantity { get; set; }
	}
}
