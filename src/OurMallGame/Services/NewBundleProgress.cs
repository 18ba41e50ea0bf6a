using System;

namespace OurMallGame.Services
{
    /// <summary>
    /// The callbacks of one bundle download request: what to run when it completes or fails, and
    /// how often it has been retried.
    /// </summary>
    public class NewBundleProgress
    {
        public Action OnComplete;
        public Action OnError;
        public Action<float> OnProgressChanged;

        public int RetryCount;

        /// <summary>Set once the completion callback of a multi-file request has run.</summary>
        public bool ExcutedCallback;
    }
}
