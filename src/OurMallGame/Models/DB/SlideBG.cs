using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A background picture for dialog slides.
	/// </summary>
	[Table("slide_bg")]
	public class SlideBG : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("slide_bg_id")]
		public int SlideBGId { get; set; }

		[Column("image_path")]
		public string ImagePath { get; set; }
	}
}
