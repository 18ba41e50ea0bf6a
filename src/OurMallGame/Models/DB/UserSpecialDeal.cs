using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's record of a special deal: times bought and seen, when last seen and when its
	/// countdown stops.
	/// </summary>
	[Table("user_special_deal")]
	public class UserSpecialDeal : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "SpecialDealId":
					this.SpecialDealId = value;
					break;
				case "BoughtQty":
					this.BoughtQty = value;
					break;
				case "TotalSeen":
					this.TotalSeen = value;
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
			if (columnName != null) {
				switch (columnName) {
				case "LastSeenDate":
					this.LastSeenDate = value;
					break;
				case "StopDateTime":
					this.StopDateTime = value;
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

		[Column("bought_qty")]
		public int BoughtQty { get; set; }

		[Column("total_seen")]
		public int TotalSeen { get; set; }

		[Column("last_seen_date")]
		public DateTime LastSeenDate { get; set; }

		[Column("stop_date_time")]
		public DateTime StopDateTime { get; set; }
	}
}
