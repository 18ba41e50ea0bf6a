using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A colour variant of a piece of furniture.
	/// </summary>
	[Table("furniture_color")]
	public class FurnitureColor : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("furniture_color_id")]
		public int FurnitureColorId { get; set; }

		[Indexed]
		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }
	}
}
