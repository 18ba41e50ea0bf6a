using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "TaskId":
					this.TaskId = value;
					break;
				case "QuestId":
					this.QuestId = value;
					break;
				case "TargetId":
					this.TargetId = value;
					break;
				case "TargetQuantity":
					this.TargetQuantity = value;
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
				case "TaskType":
					this.TaskType = value;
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
