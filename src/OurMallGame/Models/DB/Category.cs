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
