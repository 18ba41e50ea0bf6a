using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// How many of a VIP level's reward the player has received.
	/// </summary>
	[Table("user_vip_reward_item")]
	public class UserVIPRewardItem : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_vip_reward_item_id")]
		public int UserVIPRewardItemId { get; set; }

		[Column("vip_level")]
		public int VIPLevel { get; set; }

		[Column("item_type")]
		public string ItemType { get; set; }

		[Column("item_id")]
		public int ItemId { get; set; }

		[Column("item_quantity")]
		public int ItemQuantity { get; set; }
	}
}
