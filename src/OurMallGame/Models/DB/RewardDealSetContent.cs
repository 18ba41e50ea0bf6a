using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One thing a reward deal set gives.
	/// </summary>
	[Table("reward_deal_set_content")]
	public class RewardDealSetContent : IDataAccessObject, IDataSetter, IUnlockableElement
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "RewardDealSetContentId":
					this.RewardDealSetContentId = value;
					break;
				case "RewardDealSetId":
					this.RewardDealSetId = value;
					break;
				case "ContentId":
					this.ContentId = value;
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
				case "ContentTypeName":
					this.ContentTypeName = value;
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
		[Column("reward_deal_set_content_id")]
		public int RewardDealSetContentId { get; set; }

		[Indexed]
		[Column("reward_deal_set_id")]
		public int RewardDealSetId { get; set; }

		[Column("content_type_name")]
		public string ContentTypeName { get; set; }

		[Column("content_id")]
		public int ContentId { get; set; }

		[Column("quantity")]
		public int Quantity { get; set; }

		[Ignore]
		public UnlockTypeEnum UnlockType
		{
			get { return UserUnlockItem.GetUnlockTypeEnum(ContentTypeName); }
		}

		[Ignore]
		public int UnlockId
		{
			get { return ContentId; }
		}
	}
}
