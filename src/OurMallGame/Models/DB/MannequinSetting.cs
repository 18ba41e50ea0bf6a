using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Which categories a mannequin may wear: a white or black list entry by definition type and
	/// id.
	/// </summary>
	[Table("mannequin_setting")]
	public class MannequinSetting : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("mannequin_setting_id")]
		public int MannequinSettingId { get; set; }

		[Indexed]
		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		/// <summary>
		/// "white" or "black".
		/// </summary>
		[Column("list_type")]
		public string ListType { get; set; }

		/// <summary>
		/// "category" ...
		/// </summary>
		[Column("definition_type")]
		public string DefinitionType { get; set; }

		[Column("definition_id")]
		public int DefinitionId { get; set; }
	}
}
