using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One saved setting of the player, as text under its key.
	/// </summary>
	[Table("user_config")]
	public class UserConfig : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("key")]
		public string Key { get; set; }

		[Column("value")]
		public string Value { get; set; }
	}
}
