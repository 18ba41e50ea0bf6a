using System;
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
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "ContestId":
					this.ContestId = value;
					break;
				case "ServerRecordId":
					this.ServerRecordId = value;
					break;
				case "Ranking":
					this.Ranking = value;
					break;
				case "TotalUser":
					this.TotalUser = value;
					break;
				case "Rewarded":
					this.Rewarded = value;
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
				case "SubmittedPath":
					this.SubmittedPath = value;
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
			if (columnName != null) {
				switch (columnName) {
				case "UserLastUpdate":
					this.UserLastUpdate = value;
					break;
				}
			}
		}

		public virtual void SetDecimal(string columnName, decimal value)
		{
		}

		public virtual void SetByteArray(string columnName, byte[] value)
		{
		}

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
