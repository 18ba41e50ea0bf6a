using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One slide of a dialog slideshow, shown in order.
	/// </summary>
	[Table("slide")]
	public class Slide : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("slide_id")]
		public int SlideId { get; set; }

		[Indexed]
		[Column("slideshow_id")]
		public int SlideshowId { get; set; }

		[Column("order")]
		public int Order { get; set; }

		[Column("slide_bg_id")]
		public int SlideBGId { get; set; }

		[Column("text")]
		public string Text { get; set; }
	}
}
