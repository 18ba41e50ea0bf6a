using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One player level: the XP it needs, the coins and gems it gives, customers per minute and the
	/// daily assist cap.
	/// </summary>
	[Table("level_config")]
	public class LevelConfig : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("user_level")]
		public int UserLevel { get; set; }

		[Column("require_xp")]
		public int RequireXp { get; set; }

		[Column("reward_coin")]
		public int RewardCoin { get; set; }

		[Column("reward_gem")]
		public int RewardGem { get; set; }

		[Column("customers_per_minute")]
		public int CustomersPerMinute { get; set; }

		[Column("max_assist_cap")]
		public int MaxAssistCap { get; set; }
	}
}
