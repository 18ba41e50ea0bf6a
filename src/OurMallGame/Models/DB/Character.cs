using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A character of the game: customers who visit the boutique, staff and the player's own
	/// character.
	/// </summary>
	[Table("character")]
	public class Character : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("character_id")]
		public int CharacterId { get; set; }

		[Column("name")]
		public string Name { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		/// <summary>
		/// One of the CharacterType values, e.g. "customer".
		/// </summary>
		[Column("character_type")]
		public string CharacterType { get; set; }

		[Column("character_thumbnail")]
		public string CharacterThumbnail { get; set; }

		[Column("spawn_level")]
		public int SpawnLevel { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("start_deactivated")]
		public bool StartDeactivated { get; set; }
	}
}
