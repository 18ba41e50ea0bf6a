using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// An item a mannequin wears.
	/// </summary>
	[Table("user_mannequin_worn_item")]
	public class UserMannequinWornItem : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "UserMannequinWornItemId":
					this.UserMannequinWornItemId = value;
					break;
				case "UserFurnitureId":
					this.UserFurnitureId = value;
					break;
				case "ItemId":
					this.ItemId = value;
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
		[AutoIncrement]
		[Column("user_mannequin_worn_item_id")]
		public int UserMannequinWornItemId { get; set; }

		[Indexed]
		[Column("user_furniture_id")]
		public int UserFurnitureId { get; set; }

		[Column("item_id")]
		public int ItemId { get; set; }
	}
}
