using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "VipLevel":
					this.VipLevel = value;
					break;
				case "RequirePoints":
					this.RequirePoints = value;
					break;
				case "BundleLevel":
					this.BundleLevel = value;
					break;
				case "UserExtraMaxKeys":
					this.UserExtraMaxKeys = value;
					break;
				case "ExtraGachaPick":
					this.ExtraGachaPick = value;
					break;
				case "FasterOrderTime":
					this.FasterOrderTime = value;
					break;
				case "IAPCurrencyBought":
					this.IAPCurrencyBought = value;
					break;
				case "DesignPrice":
					this.DesignPrice = value;
					break;
				case "LookItemPrices":
					this.LookItemPrices = value;
					break;
				case "CleanupBonus":
					this.CleanupBonus = value;
					break;
				case "FasterAssist":
					this.FasterAssist = value;
					break;
				case "MoreAssist":
					this.MoreAssist = value;
					break;
				case "SoldBonus":
					this.SoldBonus = value;
					break;
				case "TileWallPrices":
					this.TileWallPrices = value;
					break;
				case "FurniturePrices":
					this.FurniturePrices = value;
					break;
				case "QuestReward_XP":
					this.QuestReward_XP = value;
					break;
				case "RackTableCapacityPrices":
					this.RackTableCapacityPrices = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "Unlocked":
					this.Unlocked = value;
					break;
				}
			}
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "BundleName":
					this.BundleName = value;
					break;
				}
			}
		}

		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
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
		[Column("vip_level")]
		public int VipLevel { get; set; }

		[Column("require_points")]
		public int RequirePoints { get; set; }

		[Column("unlocked")]
		public bool Unlocked { get; set; }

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
