namespace EvdaFen.Diagnostics
{
	/// <summary>Held by LongUpdateDetector; it has no members until a caller needs one.</summary>
	public class TimeoutDetector
	{
	}
}
