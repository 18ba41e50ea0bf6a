namespace OurMallGame.Services
{
    /// <summary>
    /// What the launch screen hears from OmgBundleUpdateService: each launch stage's start,
    /// failure, completion and progress (0 to 1), and the call to enter the game.
    /// </summary>
    public interface IOmgBundleUpdateServiceCallback
    {
        void OnSetupStart();
        void OnSetupFailure();
        void OnSetupComplete();
        void OnSetupUpdateProcess(float process);

        void OnCheckForUpdateStart();
        void OnCheckForUpdateFailure();
        void OnCheckForUpdateComplete();
        void OnCheckForUpdateProcess(float process);

        void OnInitialDownloadStart();
        void OnInitialDownloadFailure();
        void OnInitialDownloadComplete();
        void OnInitialDownloadProcess(float process);

        void OnNotEnoughContentToProceedAndNoInternetConnection();
        void OnEnterGame();
    }
}
