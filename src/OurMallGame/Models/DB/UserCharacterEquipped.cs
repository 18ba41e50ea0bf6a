using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A pose or expression a player character has on; EquipType is "pose" or "expression".
	/// </summary>
	[Table("user_character_equipped")]
	public class UserCharacterEquipped : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "UserCharacterEquippedId":
					this.UserCharacterEquippedId = value;
					break;
				case "UserCharacterId":
					this.UserCharacterId = value;
					break;
				case "EquipId":
					this.EquipId = value;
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
				case "EquipType":
					this.EquipType = value;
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
		[Column("user_character_equipped_id")]
		public int UserCharacterEquippedId { get; set; }

		[Indexed]
		[Column("user_character_id")]
		public int UserCharacterId { get; set; }

		[Column("equip_type")]
		public string EquipType { get; set; }

		[Column("equip_id")]
		public int EquipId { get; set; }
	}
}
