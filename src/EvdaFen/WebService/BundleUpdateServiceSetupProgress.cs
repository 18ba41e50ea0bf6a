namespace EvdaFen.WebService
{
	/// <summary>
	/// The setup stage of a launch: the saved state read and the bundles the app ships extracted.
	/// </summary>
	public class BundleUpdateServiceSetupProgress : BundleUpdateServiceStageProgress
	{
	}
}
