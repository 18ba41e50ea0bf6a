/*
 * Maps one row of the manufacturer table to an integer primary key and a display name, with no
 * logic.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A furniture maker.
	/// </summary>
	[Table("manufacturer")]
	public class Manufacturer : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("manufacturer_id")]
		public int ManufacturerId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }
	}
}
