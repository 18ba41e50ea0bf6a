/*
 * Links one worn item id to a placed furniture row through the indexed UserFurnitureId. A
 * mannequin wearing three items has three rows, each with an auto-assigned id.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// An item a mannequin wears.
	/// </summary>
	[Table("user_mannequin_worn_item")]
	public class UserMannequinWornItem : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_mannequin_worn_item_id")]
		public int UserMannequinWornItemId { get; set; }

		[Indexed]
		[Column("user_furniture_id")]
		public int UserFurnitureId { get; set; }

		[Column("item_id")]
		public int ItemId { get; set; }
	}
}
