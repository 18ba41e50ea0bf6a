using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A mystery-box collection the player has completed, and whether its reward was taken.
	/// </summary>
	[Table("user_mystery_set")]
	public class UserMysterySet : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("mystery_set_id")]
		public int MysterySetId { get; set; }

		[Column("is_rewarded")]
		public bool IsRewarded { get; set; }
	}
}
