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
