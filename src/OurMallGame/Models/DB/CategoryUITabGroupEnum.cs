namespace OurMallGame.Models.DB
{
	/// <summary>
	/// The shop tab a category is listed under.
	/// </summary>
	public enum CategoryUITabGroupEnum
	{
		NONE = 0,
		BEAUTY = 1
	}
}
