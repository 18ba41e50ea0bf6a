using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A pose or expression a player character has on; EquipType is "pose" or "expression".
	/// </summary>
	[Table("user_character_equipped")]
	public class UserCharacterEquipped : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_character_equipped_id")]
		public int UserCharacterEquippedId { get; set; }

		[Indexed]
		[Column("user_character_id")]
		public int UserCharacterId { get; set; }

		[Column("equip_type")]
		public string EquipType { get; set; }

		[Column("equip_id")]
		public int EquipId { get; set; }
	}
}
