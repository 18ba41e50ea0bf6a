namespace EvdaFen.WebService
{
	/// <summary>
	/// What the launch screen and the download callbacks read of a stage or a download: its state,
	/// progress from 0 to 1, and once it failed, why.
	/// </summary>
	public interface IStateAndProgress
	{
		ProgressState State { get; }

		float Progress { get; }

		BundleErrorType ErrorType { get; }

		string GetErrorMessage();
	}
}
