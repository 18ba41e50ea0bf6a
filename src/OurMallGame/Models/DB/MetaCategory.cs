/*
 * Maps one row of the meta_category table to an integer primary key and a display name, with no
 * logic.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A group of categories.
	/// </summary>
	[Table("meta_category")]
	public class MetaCategory : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("meta_category_id")]
		public int MetaCategoryId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }
	}
}
