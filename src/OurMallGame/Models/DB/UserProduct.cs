using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A product the player has ordered, with the game times of the first order and the first
	/// stocking (0 when never stocked).
	/// </summary>
	[Table("user_product")]
	public class UserProduct : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "ProductId":
					this.ProductId = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "FirstOrderTime":
					this.FirstOrderTime = value;
					break;
				case "FirstRackTime":
					this.FirstRackTime = value;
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
		[Column("product_id")]
		public int ProductId { get; set; }

		[Column("first_order_time")]
		public float FirstOrderTime { get; set; }

		[Column("first_rack_time")]
		public float FirstRackTime { get; set; }
	}
}
