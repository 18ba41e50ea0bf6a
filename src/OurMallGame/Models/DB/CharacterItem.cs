using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// An item a character wears by default.
	/// </summary>
	[Table("character_item")]
	public class CharacterItem : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("character_item_id")]
		public int CharacterItemId { get; set; }

		[Indexed]
		[Column("character_id")]
		public int CharacterId { get; set; }

		[Column("item_id")]
		public int ItemId { get; set; }
	}
}
