using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A fashion brand, listed in its display order.
	/// </summary>
	[Table("brand")]
	public class Brand : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("brand_id")]
		public int BrandId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("order")]
		public int Order { get; set; }
	}
}
