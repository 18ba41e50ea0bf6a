using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's entry in a contest: the submitted picture, ranking, number of players and
	/// whether the reward was taken.
	/// </summary>
	[Table("user_contest")]
	public class UserContest : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("contest_id")]
		public int ContestId { get; set; }

		[Column("server_record_id")]
		public int ServerRecordId { get; set; }

		[Column("submitted_path")]
		public string SubmittedPath { get; set; }

		[Column("ranking")]
		public int Ranking { get; set; }

		[Column("total_user")]
		public int TotalUser { get; set; }

		[Column("rewarded")]
		public int Rewarded { get; set; }

		[Column("user_last_update")]
		public long UserLastUpdate { get; set; }

		/// <summary>
		/// What the entry was dressed in, as the contest service describes it.
		/// </summary>
		[Column("meta")]
		public string Meta { get; set; }
	}
}
