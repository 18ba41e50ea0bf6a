using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// An order slot of a boutique; unlocked at a level, for free or for coins or gems.
	/// </summary>
	[Table("slot")]
	public class Slot : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("slot_id")]
		public int SlotId { get; set; }

		[Indexed]
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("unlock_coin_cost")]
		public int UnlockCoinCost { get; set; }

		[Column("unlock_gem_cost")]
		public int UnlockGemCost { get; set; }
	}
}
