/*
 * Describes one VIP tier as a row of the vip_level_config table: the points needed to reach it, an
 * unlocked flag, a bundle reference and a set of integer perk values. Every column is a plain
 * auto-property, so the class holds no logic and each value is exactly what the row stores.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One VIP level: the points it needs and its perks, in percent unless named otherwise.
	/// </summary>
	[Table("vip_level_config")]
	public class VIPLevelConfig : IDataAccessObject, IDataSetter
	{
		/// <summary>
		/// VipLevel is the primary key, so the table holds at most one row per level number.
		/// </summary>
		[PrimaryKey]
		[Column("vip_level")]
		public int VipLevel { get; set; }

		[Column("require_points")]
		public int RequirePoints { get; set; }

		[Column("unlocked")]
		public bool Unlocked { get; set; }

		/// <summary>
		/// The perk columns below are whole numbers, so a fractional percent cannot be stored in
		/// them.
		/// </summary>
		[Column("bundle_name")]
		public string BundleName { get; set; }

		[Column("bundle_level")]
		public int BundleLevel { get; set; }

		[Column("user_extra_max_keys")]
		public int UserExtraMaxKeys { get; set; }

		[Column("extra_gacha_pick")]
		public int ExtraGachaPick { get; set; }

		[Column("faster_order_time")]
		public int FasterOrderTime { get; set; }

		[Column("iap_currency_bought")]
		public int IAPCurrencyBought { get; set; }

		[Column("design_price")]
		public int DesignPrice { get; set; }

		[Column("look_item_prices")]
		public int LookItemPrices { get; set; }

		[Column("cleanup_bonus")]
		public int CleanupBonus { get; set; }

		[Column("faster_assist")]
		public int FasterAssist { get; set; }

		[Column("more_assist")]
		public int MoreAssist { get; set; }

		[Column("sold_bonus")]
		public int SoldBonus { get; set; }

		[Column("tile_wall_prices")]
		public int TileWallPrices { get; set; }

		[Column("furniture_prices")]
		public int FurniturePrices { get; set; }

		[Column("quest_reward_xp")]
		public int QuestReward_XP { get; set; }

		[Column("rack_table_capacity_prices")]
		public int RackTableCapacityPrices { get; set; }
	}
}
