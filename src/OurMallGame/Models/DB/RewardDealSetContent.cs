/*
 * Maps one row of reward_deal_set_content. As an IUnlockableElement it converts ContentTypeName
 * with UserUnlockItem.GetUnlockTypeEnum on each read and uses ContentId as the id.
 */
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

		/// <summary>
		/// Quantity is not part of IUnlockableElement, so code that works through that interface
		/// sees only the type and the id.
		/// </summary>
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
