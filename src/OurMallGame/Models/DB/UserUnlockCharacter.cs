using System;
using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A customer character the player has unlocked: its CharacterUnlockState, boutique and when
	/// that state ends.
	/// </summary>
	[Table("user_unlock_character")]
	public class UserUnlockCharacter : IDataAccessObject, IDataSetter
	{
		public virtual void SetInt(string columnName, int value)
		{
			if (columnName != null) {
				switch (columnName) {
				case "UnlockId":
					this.UnlockId = value;
					break;
				case "State":
					this.State = value;
					break;
				case "BoutiqueId":
					this.BoutiqueId = value;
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
			if (columnName != null) {
				switch (columnName) {
				case "StateEndDate":
					this.StateEndDate = value;
					break;
				}
			}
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
		[Column("unlock_id")]
		public int UnlockId { get; set; }

		[Column("state")]
		public int State { get; set; }

		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("state_end_date")]
		public DateTime StateEndDate { get; set; }

		public void UpdateState(int state)
		{
			State = state;
			this.Save();
		}

		public void UpdateBoutiqueId(int boutiqueId)
		{
			BoutiqueId = boutiqueId;
			this.Save();
		}

		public void UpdateStateEndDate(DateTime stateEndDate)
		{
			StateEndDate = stateEndDate;
			this.Save();
		}
	}
}
