using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "UserLevel":
					this.UserLevel = value;
					break;
				case "RequireXp":
					this.RequireXp = value;
					break;
				case "RewardCoin":
					this.RewardCoin = value;
					break;
				case "RewardGem":
					this.RewardGem = value;
					break;
				case "CustomersPerMinute":
					this.CustomersPerMinute = value;
					break;
				case "MaxAssistCap":
					this.MaxAssistCap = value;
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
		}

		public virtual void SetString(string columnName, string value)
		{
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
