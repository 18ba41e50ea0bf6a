using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A character the player owns.
	/// </summary>
	[Table("user_character")]
	public class UserCharacter : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_character_id")]
		public int UserCharacterId { get; set; }

		[Indexed]
		[Column("character_id")]
		public int CharacterId { get; set; }

		/// <summary>
		/// Filled by the data service when the list is loaded.
		/// </summary>
		[Ignore]
		public Character Character { get; set; }
	}
}
