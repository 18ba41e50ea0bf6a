/*
 * Maps one row of the quest table. Properties marked Ignore derive flags and time spans from the
 * stored hour and event columns and are never stored themselves.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A quest; event quests belong to a quest event, duration quests run for DurationHours.
	/// </summary>
	[Table("quest")]
	public class Quest : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("quest_id")]
		public int QuestId { get; set; }

		[Indexed]
		[Column("quest_event_id")]
		public int QuestEventId { get; set; }

		[Column("title")]
		public string Title { get; set; }

		[Column("unlock_level")]
		public int UnlockLevel { get; set; }

		/// <summary>
		/// The character who gives the quest.
		/// </summary>
		[Column("character_id")]
		public int CharacterId { get; set; }

		[Column("open_dialog_id")]
		public int OpenDialogId { get; set; }

		[Column("quest_event_hours")]
		public int QuestEventHours { get; set; }

		[Column("duration_hours")]
		public int DurationHours { get; set; }

		[Column("reward_coin")]
		public int RewardCoin { get; set; }

		[Column("reward_gem")]
		public int RewardGem { get; set; }

		[Column("reward_xp")]
		public int RewardXp { get; set; }

		/// <summary>
		/// True only for a positive QuestEventId, so 0 or a negative id means the quest belongs to
		/// no event.
		/// </summary>
		[Ignore]
		public bool IsQuestEvent
		{
			get { return QuestEventId > 0; }
		}

		/// <summary>
		/// Same positive test on DurationHours, so 0 means the quest has no duration.
		/// </summary>
		[Ignore]
		public bool IsDurationQuest
		{
			get { return DurationHours > 0; }
		}

		/// <summary>
		/// Converts whole hours, so QuestEventHours of 48 gives a two-day span and 0 gives
		/// TimeSpan.Zero.
		/// </summary>
		[Ignore]
		public TimeSpan QuestEventTimeSpan
		{
			get { return TimeSpan.FromHours(QuestEventHours); }
		}

		[Ignore]
		public TimeSpan DurationTimeSpan
		{
			get { return TimeSpan.FromHours(DurationHours); }
		}
	}
}
