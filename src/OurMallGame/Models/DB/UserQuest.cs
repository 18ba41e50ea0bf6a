using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's state of a quest ("new_quest", "started", "finished", "rewarded", "outdated")
	/// and when it ends.
	/// </summary>
	[Table("user_quest")]
	public class UserQuest : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quest_id")]
		public int QuestId { get; set; }

		[Column("state")]
		public string State { get; set; }

		[Column("is_new")]
		public bool IsNew { get; set; }

		[Column("end_time")]
		public DateTime EndTime { get; set; }
	}
}
