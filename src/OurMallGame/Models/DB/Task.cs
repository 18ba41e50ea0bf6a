using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One task of a quest; TaskType is the task's kind as text.
	/// </summary>
	[Table("task")]
	public class Task : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("task_id")]
		public int TaskId { get; set; }

		[Indexed]
		[Column("quest_id")]
		public int QuestId { get; set; }

		[Column("task_type")]
		public string TaskType { get; set; }

		/// <summary>
		/// 0 for any target.
		/// </summary>
		[Column("target_id")]
		public int TargetId { get; set; }

		[Column("target_quantity")]
		public int TargetQuantity { get; set; }
	}
}
