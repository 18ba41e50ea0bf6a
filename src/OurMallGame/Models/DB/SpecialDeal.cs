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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "SpecialDealId":
					this.SpecialDealId = value;
					break;
				case "CoinGain":
					this.CoinGain = value;
					break;
				case "GemGain":
					this.GemGain = value;
					break;
				case "VipPoint":
					this.VipPoint = value;
					break;
				case "TriggerQuestId":
					this.TriggerQuestId = value;
					break;
				case "MinBundleLevel":
					this.MinBundleLevel = value;
					break;
				case "SeasonalMinLevel":
					this.SeasonalMinLevel = value;
					break;
				case "TotalCountdownSeconds":
					this.TotalCountdownSeconds = value;
					break;
				case "VariableM":
					this.VariableM = value;
					break;
				case "VariableN":
					this.VariableN = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "InsertChance":
					this.InsertChance = value;
					break;
				}
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "Sku":
					this.Sku = value;
					break;
				case "DealName":
					this.DealName = value;
					break;
				case "DealType":
					this.DealType = value;
					break;
				case "Thumbnail":
					this.Thumbnail = value;
					break;
				case "DealImage":
					this.DealImage = value;
					break;
				}
			}
		}

		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "SeasonalStartTime":
					this.SeasonalStartTime = value;
					break;
				case "SeasonalEndTime":
					this.SeasonalEndTime = value;
					break;
				}
			}
		}

		public virtual void SetByte(string columnName, byte value)
		{
		}

		public virtual void SetSByte(string columnName, sbyte value)
		{
		}

		public virtual void SetInt16(string columnName, Int16 value)
		{
		}

		public virtual void SetUInt16(string columnName, UInt16 value)
		{
		}

		public virtual void SetUInt32(string columnName, UInt32 value)
		{
		}

		public virtual void SetLong(string columnName, Int64 value)
		{
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}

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
