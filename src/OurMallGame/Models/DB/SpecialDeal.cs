using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A special deal sold in the shop by SKU: coins, gems and VIP points it gives, when it shows
	/// and for how long.
	/// </summary>
	[Table("special_deal")]
	public class SpecialDeal : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("special_deal_id")]
		public int SpecialDealId { get; set; }

		[Column("sku")]
		public string Sku { get; set; }

		[Column("deal_name")]
		public string DealName { get; set; }

		/// <summary>
		/// "seasonal_deal" for a deal tied to a season.
		/// </summary>
		[Column("deal_type")]
		public string DealType { get; set; }

		[Column("coin_gain")]
		public int CoinGain { get; set; }

		[Column("gem_gain")]
		public int GemGain { get; set; }

		[Column("vip_point")]
		public int VipPoint { get; set; }

		[Column("trigger_quest_id")]
		public int TriggerQuestId { get; set; }

		[Column("min_bundle_level")]
		public int MinBundleLevel { get; set; }

		[Column("seasonal_min_level")]
		public int SeasonalMinLevel { get; set; }

		[Column("seasonal_start_time")]
		public DateTime SeasonalStartTime { get; set; }

		[Column("seasonal_end_time")]
		public DateTime SeasonalEndTime { get; set; }

		[Column("total_countdown_seconds")]
		public int TotalCountdownSeconds { get; set; }

		[Column("insert_chance")]
		public float InsertChance { get; set; }

		[Column("variable_m")]
		public int VariableM { get; set; }

		[Column("variable_n")]
		public int VariableN { get; set; }

		[Column("thumbnail")]
		public string Thumbnail { get; set; }

		[Column("deal_image")]
		public string DealImage { get; set; }

		public string GetThumbnail()
		{
			return Thumbnail;
		}

		public string GetDealImage()
		{
			return DealImage;
		}
	}
}
