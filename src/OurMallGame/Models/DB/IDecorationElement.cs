namespace OurMallGame.Models.DB
{
	/// <summary>
	/// A wall or floor decoration in the decorate lists.
	/// </summary>
	public interface IDecorationElement
	{
		int UnlockLevel { get; }
	}
}
