using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "QuickSellId":
					this.QuickSellId = value;
					break;
				case "EstimateSecondsLeft":
					this.EstimateSecondsLeft = value;
					break;
				case "RequiredGem":
					this.RequiredGem = value;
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
		[Column("quick_sell_id")]
		public int QuickSellId { get; set; }

		[Column("estimate_seconds_left")]
		public int EstimateSecondsLeft { get; set; }

		[Column("required_gem")]
		public int RequiredGem { get; set; }
	}
}
