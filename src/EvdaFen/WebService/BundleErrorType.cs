namespace EvdaFen.WebService
{
	/// <summary>
	/// Why a launch stage or a download failed; None while nothing has failed.
	/// </summary>
	public enum BundleErrorType
	{
		None,
		InternetConnection,
		NotEnoughDiskSpace,
		Unknown
	}
}
