using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// An order slot of a boutique; unlocked at a level, for free or for coins or gems.
	/// </summary>
	[Table("slot")]
	public class Slot : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "SlotId":
					this.SlotId = value;
					break;
				case "BoutiqueId":
					this.BoutiqueId = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "UnlockCoinCost":
					this.UnlockCoinCost = value;
					break;
				case "UnlockGemCost":
					this.UnlockGemCost = value;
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
		[Column("slot_id")]
		public int SlotId { get; set; }

		[Indexed]
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		[Column("unlock_coin_cost")]
		public int UnlockCoinCost { get; set; }

		[Column("unlock_gem_cost")]
		public int UnlockGemCost { get; set; }
	}
}
