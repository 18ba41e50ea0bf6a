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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "QuestId":
					this.QuestId = value;
					break;
				case "QuestEventId":
					this.QuestEventId = value;
					break;
				case "UnlockLevel":
					this.UnlockLevel = value;
					break;
				case "CharacterId":
					this.CharacterId = value;
					break;
				case "OpenDialogId":
					this.OpenDialogId = value;
					break;
				case "QuestEventHours":
					this.QuestEventHours = value;
					break;
				case "DurationHours":
					this.DurationHours = value;
					break;
				case "RewardCoin":
					this.RewardCoin = value;
					break;
				case "RewardGem":
					this.RewardGem = value;
					break;
				case "RewardXp":
					this.RewardXp = value;
					break;
				}
			}
		}

		public virtual void SetFloat(string columnName, float value)
		{
		}

		public virtual void SetDouble(string columnName, double value)
		{
		}

		public virtual void SetBool(string columnName, bool value)
		{
		}

		public virtual void SetString(string columnName, string value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "Title":
					this.Title = value;
					break;
				}
			}
		}

		public virtual void SetDateTime(string columnName, System.DateTime value)
		{
		}

		public virtual void SetByte(string columnName, byte value)
		{
		}

		public virtual void SetSByte(string columnName, sbyte value)
		{
		}

		public virtual void SetInt16(string columnName, Int16 value)
		{
		}

		public virtual void SetUInt16(string columnName, UInt16 value)
		{
		}

		public virtual void SetUInt32(string columnName, UInt32 value)
		{
		}

		public virtual void SetLong(string columnName, Int64 value)
		{
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}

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

		[Ignore]
		public bool IsQuestEvent
		{
			get { return QuestEventId > 0; }
		}

		[Ignore]
		public bool IsDurationQuest
		{
			get { return DurationHours > 0; }
		}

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
