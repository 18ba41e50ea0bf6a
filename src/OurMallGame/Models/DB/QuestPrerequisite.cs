using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "QuestPrerequisiteId":
					this.QuestPrerequisiteId = value;
					break;
				case "QuestId":
					this.QuestId = value;
					break;
				case "PrerequisiteQuestId":
					this.PrerequisiteQuestId = value;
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
		[Column("quest_prerequisite_id")]
		public int QuestPrerequisiteId { get; set; }

		[Indexed]
		[Column("quest_id")]
		public int QuestId { get; set; }

		[Column("prerequisite_quest_id")]
		public int PrerequisiteQuestId { get; set; }
	}
}
