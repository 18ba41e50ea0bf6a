using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One thing a special deal or a VIP level gives. ContentDealId is the deal id for deal
	/// contents and the VIP level for VIP rewards.
	/// </summary>
	[Table("special_deal_content")]
	public class SpecialDealContent : IDataAccessObject, IDataSetter, IUnlockableElement
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "SpecialDealContentId":
					this.SpecialDealContentId = value;
					break;
				case "DealContentType":
					this.DealContentType = (ContentType)value;
					break;
				case "ContentDealId":
					this.ContentDealId = value;
					break;
				case "SpecialDealId":
					this.SpecialDealId = value;
					break;
				case "UnlockId":
					this.UnlockId = value;
					break;
				case "Quantity":
					this.Quantity = value;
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
				case "UnlockType":
					this.UnlockType = value;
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
		[Column("special_deal_content_id")]
		public int SpecialDealContentId { get; set; }

		[Column("content_type")]
		public ContentType DealContentType { get; set; }

		[Indexed]
		[Column("content_deal_id")]
		public int ContentDealId { get; set; }

		/// <summary>
		/// The deal of a deal content; 0 for VIP rewards.
		/// </summary>
		[Column("special_deal_id")]
		public int SpecialDealId { get; set; }

		[Column("unlock_type")]
		public string UnlockType { get; set; }

		[Column("unlock_id")]
		public int UnlockId { get; set; }

		[Column("quantity")]
		public int Quantity { get; set; }

		public enum ContentType
		{
			Deal,
			VIP
		}

		UnlockTypeEnum IUnlockableElement.UnlockType
		{
			get { return UserUnlockItem.GetUnlockTypeEnum(UnlockType); }
		}
	}
}
