using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A piece of furniture a new player's boutique starts with, and where it stands.
	/// </summary>
	[Table("boutique_default_furniture")]
	public class BoutiqueDefaultFurniture : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("boutique_default_furniture_id")]
		public int BoutiqueDefaultFurnitureId { get; set; }

		[Indexed]
		[Column("boutique_id")]
		public int BoutiqueId { get; set; }

		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("furniture_color_id")]
		public int FurnitureColorId { get; set; }

		[Column("position_x")]
		public float PositionX { get; set; }

		[Column("position_z")]
		public float PositionZ { get; set; }

		[Column("rotation_y")]
		public float RotationY { get; set; }
	}
}
