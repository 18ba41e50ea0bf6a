namespace EvdaFen.WebService
{
	/// <summary>
	/// The check for update stage of a launch: the server's answer, the bundle list and the configuration.
	/// </summary>
	public class BundleUpdateServiceCheckForUpdateProgress : BundleUpdateServiceStageProgress
	{
	}
}
