using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's order slot: the product ordered, when it arrives (game time) and its state.
	/// </summary>
	[Table("user_slot")]
	public class UserSlot : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "SlotId":
					this.SlotId = value;
					break;
				case "ProductId":
					this.ProductId = value;
					break;
				case "SlotState":
					this.SlotState = (SlotState)value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "ReceiveTime":
					this.ReceiveTime = value;
					break;
				}
			}
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "RequiresPurchasing":
					this.RequiresPurchasing = value;
					break;
				}
			}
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
		[Column("slot_id")]
		public int SlotId { get; set; }

		[Column("product_id")]
		public int ProductId { get; set; }

		[Column("receive_time")]
		public float ReceiveTime { get; set; }

		[Column("requires_purchasing")]
		public bool RequiresPurchasing { get; set; }

		[Column("slot_state")]
		public SlotState SlotState { get; set; }

		/// <summary>
		/// Filled by the data service when the list is loaded.
		/// </summary>
		[Ignore]
		public Slot Slot { get; set; }
	}
}
