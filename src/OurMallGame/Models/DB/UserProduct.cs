using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A product the player has ordered, with the game times of the first order and the first
	/// stocking (0 when never stocked).
	/// </summary>
	[Table("user_product")]
	public class UserProduct : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("product_id")]
		public int ProductId { get; set; }

		[Column("first_order_time")]
		public float FirstOrderTime { get; set; }

		[Column("first_rack_time")]
		public float FirstRackTime { get; set; }
	}
}
