/*
 * One row of the SQLite achievement table: an integer primary key and the achievement's code
 * string.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A game-service achievement.
	/// </summary>
	[Table("achievement")]
	public class Achievement : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("achievement_id")]
		public int AchievementId { get; set; }

		[Column("code")]
		public string Code { get; set; }
	}
}
