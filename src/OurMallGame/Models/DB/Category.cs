using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A shop category; sub-categories name their parent.
	/// </summary>
	[Table("category")]
	public class Category : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "CategoryId":
					this.CategoryId = value;
					break;
				case "ParentCategoryId":
					this.ParentCategoryId = value;
					break;
				case "Order":
					this.Order = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "DressupUnlockLevel":
					this.DressupUnlockLevel = value;
					break;
				case "UITabGroupEnum":
					this.UITabGroupEnum = (CategoryUITabGroupEnum)value;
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
			if (columnName != null) {
				switch (columnName) {
				case "CanDressup":
					this.CanDressup = value;
					break;
				case "OnlyForYou":
					this.OnlyForYou = value;
					break;
				}
			}
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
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
		[Column("category_id")]
		public int CategoryId { get; set; }

		[Column("parent_category_id")]
		public int ParentCategoryId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("order")]
		public int Order { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		/// <summary>
		/// Level at which the category opens in dress-up; 0 or less means UnlockLevel.
		/// </summary>
		[Column("dressup_unlock_level")]
		public int DressupUnlockLevel { get; set; }

		[Column("can_dressup")]
		public bool CanDressup { get; set; }

		[Column("only_for_you")]
		public bool OnlyForYou { get; set; }

		[Column("ui_tab_group")]
		public CategoryUITabGroupEnum UITabGroupEnum { get; set; }
	}
}
