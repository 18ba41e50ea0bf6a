namespace EvdaFen.IO.Compression
{
	/// <summary>
	/// How an archive's entries are inflated. Every method reads through DotNetZip.
	/// </summary>
	public enum InflateMethod
	{
		TinyInflater
	}
}
