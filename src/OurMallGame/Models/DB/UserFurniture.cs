using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A piece of furniture placed in one of the player's boutiques, with the product shown on it.
	/// </summary>
	[Table("user_furniture")]
	public class UserFurniture : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[AutoIncrement]
		[Column("user_furniture_id")]
		public int UserFurnitureId { get; set; }

		[Column("furniture_id")]
		public int FurnitureId { get; set; }

		[Column("furniture_color_id")]
		public int FurnitureColorId { get; set; }

		[Indexed]
		[Column("user_boutique_id")]
		public int UserBoutiqueId { get; set; }

		[Column("product_id")]
		public int ProductId { get; set; }

		[Column("position_x")]
		public float PositionX { get; set; }

		[Column("position_z")]
		public float PositionZ { get; set; }

		[Column("rotation_y")]
		public float RotationY { get; set; }

		/// <summary>
		/// Game time at which the furniture next needs cleaning; 0 when clean.
		/// </summary>
		[Column("next_clean_up_time")]
		public float NextCleanUpTime { get; set; }

		[Column("stock_quantity")]
		public int StockQuantity { get; set; }

		[Column("is_dirty")]
		public bool IsDirty { get; set; }

		/// <summary>
		/// Filled by the data service when the list is loaded.
		/// </summary>
		[Ignore]
		public Furniture Furniture { get; set; }

		[Ignore]
		public Product Product { get; set; }
	}
}
