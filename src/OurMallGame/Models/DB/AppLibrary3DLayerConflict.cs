using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Two 3D layers that cannot be worn together.
	/// </summary>
	[Table("app_library_3d_layer_conflict")]
	public class AppLibrary3DLayerConflict : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("app_library_3d_layer_conflict_id")]
		public int AppLibrary3DLayerConflictId { get; set; }

		[Column("layer")]
		public int Layer { get; set; }

		[Column("conflict_layer")]
		public int ConflictLayer { get; set; }
	}
}
