using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A quest that has to be finished before another.
	/// </summary>
	[Table("quest_prerequisite")]
	public class QuestPrerequisite : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quest_prerequisite_id")]
		public int QuestPrerequisiteId { get; set; }

		[Indexed]
		[Column("quest_id")]
		public int QuestId { get; set; }

		[Column("prerequisite_quest_id")]
		public int PrerequisiteQuestId { get; set; }
	}
}
