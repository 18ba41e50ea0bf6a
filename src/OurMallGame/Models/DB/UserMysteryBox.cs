using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One box of the player's current mystery-box board.
	/// </summary>
	[Table("user_mystery_box")]
	public class UserMysteryBox : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("box_index")]
		public int BoxIndex { get; set; }

		[Column("mystery_set_content_id")]
		public int MysterySetContentId { get; set; }

		[Column("is_opened")]
		public bool IsOpened { get; set; }
	}
}
