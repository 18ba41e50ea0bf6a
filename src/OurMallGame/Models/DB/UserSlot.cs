using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's order slot: the product ordered, when it arrives (game time) and its state.
	/// </summary>
	[Table("user_slot")]
	public class UserSlot : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("slot_id")]
		public int SlotId { get; set; }

		[Column("product_id")]
		public int ProductId { get; set; }

		[Column("receive_time")]
		public float ReceiveTime { get; set; }

		[Column("requires_purchasing")]
		public bool RequiresPurchasing { get; set; }

		[Column("slot_state")]
		public SlotState SlotState { get; set; }

		/// <summary>
		/// Filled by the data service when the list is loaded.
		/// </summary>
		[Ignore]
		public Slot Slot { get; set; }
	}
}
