/*
 * Maps one row of the quest_event table, which quests reference through their quest_event_id
 * column.
 */
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A limited-time quest event.
	/// </summary>
	[Table("quest_event")]
	public class QuestEvent : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quest_event_id")]
		public int QuestEventId { get; set; }

		[Column("display_name")]
		public string DisplayName { get; set; }
	}
}
