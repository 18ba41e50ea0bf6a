namespace EvdaFen.IO.Compression
{
	/// <summary>
	/// The extraction events an archive reports, one before and one after each entry.
	/// </summary>
	public enum ZipProgressEventType
	{
		Extracting_BeforeExtractEntry,
		Extracting_AfterExtractEntry
	}
}
