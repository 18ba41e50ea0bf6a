using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// How many of a piece of furniture a player may own at a level.
	/// </summary>
	[Table("furniture_level_limit")]
	public class FurnitureLevelLimit : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("furniture_level_limit_id")]
		public int FurnitureLevelLimitId { get; set; }

		[Indexed]
		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("user_level")]
		public int UserLevel { get; set; }

		[Column("max_qty")]
		public int MaxQty { get; set; }
	}
}
