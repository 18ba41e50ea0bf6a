using EvdaFen.Data;
using SQLite;

namespace OurMallGame.Models.DB
{
	/// <summary>
	/// How a product behaves on the shop floor; TryFurnitureTypeId is the furniture type customers
	/// try it on.
	/// </summary>
	[Table("product_behaviour")]
	public class ProductBehaviour : IDataAccessObject, IDataSetter
	{
		[PrimaryKey]
		[Column("product_behaviour_id")]
		public int ProductBehaviourId { get; set; }

		[Column("try_furniture_type_id")]
		public int TryFurnitureTypeId { get; set; }
	}
}
