using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The player's state of a quest task and its assist count.
	/// </summary>
	[Table("user_task")]
	public class UserTask : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("task_id")]
		public int TaskId { get; set; }

		[Indexed]
		[Column("quest_id")]
		public int QuestId { get; set; }

		[Column("state")]
		public string State { get; set; }

		[Column("progress")]
		public int Progress { get; set; }

		[Column("success_assist_task_count")]
		public int SuccessAssistTaskCount { get; set; }
	}
}
