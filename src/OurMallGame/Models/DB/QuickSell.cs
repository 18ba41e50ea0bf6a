using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Gem price to sell out stock with less than EstimateSecondsLeft to go; rows in rising order.
	/// </summary>
	[Table("quick_sell")]
	public class QuickSell : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quick_sell_id")]
		public int QuickSellId { get; set; }

		[Column("estimate_seconds_left")]
		public int EstimateSecondsLeft { get; set; }

		[Column("required_gem")]
		public int RequiredGem { get; set; }
	}
}
