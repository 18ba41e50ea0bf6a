/*
 * Maps one row of mystery_set_content and exposes it as an IUnlockableElement. UnlockType converts
 * ContentTypeName through UserUnlockItem.GetUnlockTypeEnum, and UnlockId returns ContentId
 * unchanged.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One thing of a mystery-box collection.
	/// </summary>
	[Table("mystery_set_content")]
	public class MysterySetContent : IDataAccessObject, IDataSetter, IUnlockableElement
	{
		[PrimaryKey]
		[Column("mystery_set_content_id")]
		public int MysterySetContentId { get; set; }

		[Indexed]
		[Column("mystery_set_id")]
		public int MysterySetId { get; set; }

		[Column("content_type_name")]
		public string ContentTypeName { get; set; }

		[Column("content_id")]
		public int ContentId { get; set; }

		/// <summary>
		/// Converted on every read and not cached, so a change to ContentTypeName shows at the next
		/// read.
		/// </summary>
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
