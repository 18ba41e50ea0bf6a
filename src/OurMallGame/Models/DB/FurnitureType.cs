using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A furniture type (racks, tables, mannequins ...; 9 is floor tiles and 10 wallpaper).
	/// </summary>
	[Table("furniture_type")]
	public class FurnitureType : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("furniture_type_id")]
		public int FurnitureTypeId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }

		[Column("min_unlock_level")]
		public int MinUnlockLevel { get; set; }
	}
}
