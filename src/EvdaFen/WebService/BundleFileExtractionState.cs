/*
 * A bundle file's extraction state, ending in Complete or Error.
 */
namespace EvdaFen.WebService
{
	public enum BundleFileExtractionState
	{
		Idle,
		Queued,
		Extracting,
		Moving,
		Complete,
		Error
	}
}
