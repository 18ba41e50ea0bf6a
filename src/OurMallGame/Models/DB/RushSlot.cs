using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Gem price to finish an order with less than SecondsLeft to go; rows in rising SecondsLeft.
	/// </summary>
	[Table("rush_slot")]
	public class RushSlot : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("rush_slot_id")]
		public int RushSlotId { get; set; }

		[Column("seconds_left")]
		public int SecondsLeft { get; set; }

		[Column("required_gem")]
		public int RequiredGem { get; set; }
	}
}
