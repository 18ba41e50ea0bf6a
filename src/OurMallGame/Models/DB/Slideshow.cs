using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A dialog slideshow, found by its code.
	/// </summary>
	[Table("slideshow")]
	public class Slideshow : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("slideshow_id")]
		public int SlideshowId { get; set; }

		[Column("code")]
		public string Code { get; set; }
	}
}
