/*
 * Maps one row of user_character_worn_item. A character may have several such rows, one for each
 * worn item.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// An item a player character wears.
	/// </summary>
	[Table("user_character_worn_item")]
	public class UserCharacterWornItem : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_character_worn_item_id")]
		public int UserCharacterWornItemId { get; set; }

		/// <summary>
		/// Indexed so a character's worn items can be found by its id.
		/// </summary>
		[Indexed]
		[Column("user_character_id")]
		public int UserCharacterId { get; set; }

		[Column("item_id")]
		public int ItemId { get; set; }
	}
}
