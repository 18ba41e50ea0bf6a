using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// How many of a VIP level's reward the player has received.
	/// </summary>
	[Table("user_vip_reward_item")]
	public class UserVIPRewardItem : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "UserVIPRewardItemId":
					this.UserVIPRewardItemId = value;
					break;
				case "VIPLevel":
					this.VIPLevel = value;
					break;
				case "ItemId":
					this.ItemId = value;
					break;
				case "ItemQuantity":
					this.ItemQuantity = value;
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
			if (columnName != null) {
				switch (columnName) {
				case "ItemType":
					this.ItemType = value;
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
		[AutoIncrement]
		[Column("user_vip_reward_item_id")]
		public int UserVIPRewardItemId { get; set; }

		[Column("vip_level")]
		public int VIPLevel { get; set; }

		[Column("item_type")]
		public string ItemType { get; set; }

		[Column("item_id")]
		public int ItemId { get; set; }

		[Column("item_quantity")]
		public int ItemQuantity { get; set; }
	}
}
