using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A colour tag shown as #Name on assets.
	/// </summary>
	[Table("color_tag")]
	public class ColorTag : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("color_tag_id")]
		public int ColorTagId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }
	}
}
