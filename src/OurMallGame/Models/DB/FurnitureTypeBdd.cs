namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Furniture type ids of the furniture_type table that the code treats apart.
	/// </summary>
	public enum FurnitureTypeBdd
	{
		Mannequin = 8
	}
}
