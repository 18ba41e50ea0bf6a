using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Which categories a mannequin may wear: a white or black list entry by definition type and
	/// id.
	/// </summary>
	[Table("mannequin_setting")]
	public class MannequinSetting : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "MannequinSettingId":
					this.MannequinSettingId = value;
					break;
				case "FurnitureId":
					this.FurnitureId = value;
					break;
				case "DefinitionId":
					this.DefinitionId = value;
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
				case "ListType":
					this.ListType = value;
					break;
				case "DefinitionType":
					this.DefinitionType = value;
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
		[Column("mannequin_setting_id")]
		public int MannequinSettingId { get; set; }

		[Indexed]
		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		/// <summary>
		/// "white" or "black".
		/// </summary>
		[Column("list_type")]
		public string ListType { get; set; }

		/// <summary>
		/// "category" ...
		/// </summary>
		[Column("definition_type")]
		public string DefinitionType { get; set; }

		[Column("definition_id")]
		public int DefinitionId { get; set; }
	}
}
