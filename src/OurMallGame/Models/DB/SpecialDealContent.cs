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
