using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's record of a special deal: times bought and seen, when last seen and when its
	/// countdown stops.
	/// </summary>
	[Table("user_special_deal")]
	public class UserSpecialDeal : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("special_deal_id")]
		public int SpecialDealId { get; set; }

		[Column("bought_qty")]
		public int BoughtQty { get; set; }

		[Column("total_seen")]
		public int TotalSeen { get; set; }

		[Column("last_seen_date")]
		public DateTime LastSeenDate { get; set; }

		[Column("stop_date_time")]
		public DateTime StopDateTime { get; set; }
	}
}
