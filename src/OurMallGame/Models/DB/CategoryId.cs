namespace OurMallGame.Models.DB
{
	/// <summary>
	/// Category ids the dress-up code treats apart.
	/// </summary>
	public enum CategoryId
	{
		Pose = 19,
		Expression = 48,
		Cute = 49
	}
}
