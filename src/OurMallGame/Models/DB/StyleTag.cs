using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A style tag attached to a character, product or furniture row (ObjectType names which).
	/// </summary>
	[Table("style_tag")]
	public class StyleTag : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "StyleTagId":
					this.StyleTagId = value;
					break;
				case "ObjectId":
					this.ObjectId = value;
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
				case "ObjectType":
					this.ObjectType = value;
					break;
				case "DisplayName":
					this.DisplayName = value;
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
		[Column("style_tag_id")]
		public int StyleTagId { get; set; }

		[Column("object_type")]
		public string ObjectType { get; set; }

		[Column("object_id")]
		public int ObjectId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		public enum ObjectTypeEnum
		{
			Character,
			Product,
			Furniture
		}
	}
}
