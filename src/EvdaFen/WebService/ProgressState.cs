namespace EvdaFen.WebService
{
	/// <summary>
	/// Where a launch stage, a bundle file or a set of bundles stands.
	/// </summary>
	public enum ProgressState
	{
		Idle,
		Downloading,
		Extracting,
		Moving,
		Complete,
		Error
	}
}
