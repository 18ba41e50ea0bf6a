/*
 * Holds one bundle file's download state and progress, and passes changes on to the optional
 * handlers given at construction. Setting the state to Complete or DownloadError runs the matching
 * handler, and each progress assignment runs the progress handler with the new value.
 */
using System;

namespace OurMallGame.Services
{
    /// <summary>
    /// The state and progress of one bundle file being downloaded; the handlers given to the
    /// constructor hear when it completes, fails or moves on.
    /// </summary>
    public class NewBundleDownloadProgress
    {
        public enum BundleDownloadState
        {
            Queued,
            Downloading,
            Complete,
            DownloadError,
            Outdated,
        }

        private readonly Action _onComplete;
        private readonly Action _onError;
        private readonly Action<float> _onProgressChanged;

        private BundleDownloadState _downloadState;
        private float _progress;

        public NewBundleDownloadProgress(Action onComplete, Action onError, Action<float> onProgressChanged)
        {
            _onComplete = onComplete;
            _onError = onError;
            _onProgressChanged = onProgressChanged;
        }

        public BundleDownloadState DownloadState
        {
            get { return _downloadState; }
            // The state is stored before any handler runs, so a handler reading DownloadState
            // already sees the new value. Queued, Downloading and Outdated run no handler. Setting
            // Complete twice runs the completion handler twice.
            set
            {
                _downloadState = value;
                if (value == BundleDownloadState.Complete && _onComplete != null)
                {
                    _onComplete();
                }
                else if (value == BundleDownloadState.DownloadError && _onError != null)
                {
                    _onError();
                }
            }
        }

        public float progress
        {
            get { return _progress; }
            // Each assignment notifies, even when the value is unchanged, and a null handler is
            // skipped.
            set
            {
                _progress = value;
                if (_onProgressChanged != null)
                {
                    _onProgressChanged(value);
                }
            }
        }
    }
}
