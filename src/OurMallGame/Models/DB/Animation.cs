/*
 * One row of the SQLite animation table: an integer primary key and the animation package's name.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A character animation package.
	/// </summary>
	[Table("animation")]
	public class Animation : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("animation_id")]
		public int AnimationId { get; set; }

		[Column("name")]
		public string Name { get; set; }
	}
}
