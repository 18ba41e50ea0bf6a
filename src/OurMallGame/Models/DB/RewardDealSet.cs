using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A set of rewards handed out one set after another, in RewardDealSetOrder.
	/// </summary>
	[Table("reward_deal_set")]
	public class RewardDealSet : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("reward_deal_set_id")]
		public int RewardDealSetId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("reward_deal_set_order")]
		public int RewardDealSetOrder { get; set; }
	}
}
