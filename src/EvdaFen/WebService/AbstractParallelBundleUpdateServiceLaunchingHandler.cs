namespace EvdaFen.WebService
{
	/// <summary>
	/// The game's side of a launch: it sets up its ParallelBundleUpdateService in Init (through
	/// ApplySettings) and hears each launch stage from it, in order: setup, check for update and
	/// (unless the new bundle update service takes over) the initial download, then enter game.
	/// </summary>
	public abstract class AbstractParallelBundleUpdateServiceLaunchingHandler
	{
		public ParallelBundleUpdateService ParallelBundleUpdateService { get; private set; }

		public virtual void Init()
		{
		}

		/// <summary>Makes the service for the app code, the check for update settings and the default tag that names its files.</summary>
		public void ApplySettings(string appCode, CheckForUpdateSettings settings, string defaultTag)
		{
			ParallelBundleUpdateService = new ParallelBundleUpdateService(this, appCode, settings, defaultTag);
		}

		public abstract void OnSetupStart();

		public abstract void OnSetupFailure();

		public abstract void OnSetupComplete();

		public abstract void OnCheckForUpdateStart();

		public abstract void OnCheckForUpdateFailure();

		public abstract void OnCheckForUpdateComplete();

		public abstract void OnInitialDownloadStart();

		public abstract void OnInitialDownloadFailure();

		public abstract void OnInitialDownloadComplete();

		/// <summary>No connection, and the content of earlier launches is not enough to play.</summary>
		public abstract void OnNotEnoughContentToProceedAndNoInternetConnection();

		/// <summary>Called on the main thread.</summary>
		public abstract void OnEnterGame();
	}
}
