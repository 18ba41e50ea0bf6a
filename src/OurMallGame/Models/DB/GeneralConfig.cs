using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// One catalogue setting; Key is a GeneralConfigType name.
	/// </summary>
	[Table("general_config")]
	public class GeneralConfig : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("key")]
		public string Key { get; set; }

		[Column("value")]
		public string Value { get; set; }
	}
}
