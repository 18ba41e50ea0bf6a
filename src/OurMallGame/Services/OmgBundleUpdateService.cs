/*
 * Keeps the game's downloadable bundles current. Init applies the update-check settings and caches
 * the parallel bundle service as _pbus. The lifecycle overrides relay setup, update-check,
 * initial-download and enter-game events to an optional IOmgBundleUpdateServiceCallback, while
 * main-thread coroutines poll progress. Each download entry point branches on
 * UseNewBundleUpdateService: the newer path resolves tags through BundleInfoDB and nbus into names
 * that _DownloadBundleByBundleFileInfo fetches and NewBundleDownloadProgressDict tracks, and the
 * older path queues tag downloads on the STP pool and tracks BundleDownloadProgress objects in
 * ProgressList. Dictionaries cache positive checks, some under locks, and Init must run first
 * because most members dereference _pbus.
 */
using EvdaFen.WebService;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvdaFen.Net;
using EvdaFen.Threading;
using OurMallGame;
using OurMallGame.Models.DB;
using EvdaFen.IO;
using EvdaFen.Net.FileDownloader;
using EvdaFen.Diagnostics;
using System.Threading;
using System.Text;
using Amib.Threading;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using EvdaFen;
namespace OurMallGame.Services
{
    public class OmgBundleUpdateService : EvdaFen.WebService.AbstractParallelBundleUpdateServiceLaunchingHandler
    {
        /// <summary>
        /// Both flags stay false until OnCheckForUpdateComplete copies them from nbus on the newer
        /// path. IsInitialBundleDownloaded is read again there by the outdated-file completion
        /// handler to decide whether the game may be entered.
        /// </summary>
        public bool IsOutdatedBundlesDownloaded = false; // check for update
        public bool IsInitialBundleDownloaded = false; // initial
        /// <summary>
        /// Static and copied into the settings that Init builds, so it must be assigned before Init
        /// runs to have any effect. NowTextureQuality below works the same way for texture quality.
        /// </summary>
        public static EvdaFen.WebService.BundleUpdateService.VersionHashMode VersionHashMode;
        
        /// <summary>
        /// Defaults to hd_pvretc1 and is read once, when Init builds the update-check settings.
        /// </summary>
        public static EvdaFen.WebService.BundleUpdateService.TextureQuality NowTextureQuality = EvdaFen.WebService.BundleUpdateService.TextureQuality.hd_pvretc1;
        public System.IO.StreamWriter LogFileStream;

        public NewBundleProgress CheckForUpdateProgress = new NewBundleProgress();

        /// <summary>
        /// Init registers this as the log callback of the older service path; its body is empty.
        /// </summary>
        public void LogTofile(string msg)
        {
        }

        /// <summary>
        /// A second lazily created pool, configured like STP except that work items and threads run
        /// at above-normal priority.
        /// </summary>
        private SmartThreadPool _DownloadStp;
        /// <summary>
        /// Created on first read and reused afterwards; the field stays null until then.
        /// </summary>
        private SmartThreadPool DownloadStp
        {
            get
            {
                if (_DownloadStp == null)
                {
                    STPStartInfo STarterInfo = new STPStartInfo();
                    // Pool limits are at most 4 worker threads and at least 1, and idle threads
                    // above the minimum are released after 10000 ms.
                    STarterInfo.IdleTimeout = 10000; //10 seconds
                    STarterInfo.MaxWorkerThreads = 4;
                    STarterInfo.MinWorkerThreads = 1;
                    STarterInfo.WorkItemPriority = Amib.Threading.WorkItemPriority.AboveNormal;
                    STarterInfo.ThreadPriority = System.Threading.ThreadPriority.AboveNormal;
                    _DownloadStp = new SmartThreadPool(STarterInfo);
                    // Exceptions the pool reports through ExceptionDelegate are written to the
                    // Unity console.
                    _DownloadStp.ExceptionDelegate += UnityEngine.Debug.LogException;
                }
                return _DownloadStp;
            }
        }

        /// <summary>
        /// Assigned only by Init. Any member that reads it without a null check throws
        /// NullReferenceException if it is called before Init.
        /// </summary>
        private ParallelBundleUpdateService _pbus;

        public EvdaFen.WebService.ParallelBundleUpdateService BundleUpdaterService {
            get {
                return _pbus;
            }
        }

        /// <summary>
        /// False while _pbus is null, so before Init every branch takes the older path; after Init
        /// the value follows the service's own switch.
        /// </summary>
        public bool UseNewBundleUpdateService {
             get {
                return _pbus != null && _pbus.UseNewBundleUpdateService; 
            }
        }

        private SmartThreadPool _stp;
        /// <summary>
        /// Pool for older-path work items such as level bundles, contests and StartDownloadBundle.
        /// It is built lazily with at most 4 threads, at least 1, an idle timeout of 10000 ms and
        /// the lowest thread priority.
        /// </summary>
        private SmartThreadPool STP
        {
            get
            {
                if (_stp == null)
                {
                    STPStartInfo STarterInfo = new STPStartInfo();
                    STarterInfo.IdleTimeout = 10000; //10 seconds
                    STarterInfo.MaxWorkerThreads = 4;
                    STarterInfo.MinWorkerThreads = 1;
                    STarterInfo.ThreadPriority = System.Threading.ThreadPriority.Lowest;
                    _stp = new SmartThreadPool(STarterInfo);
                    _stp.ExceptionDelegate += UnityEngine.Debug.LogException;
                }
                return _stp;
            }
        }

        /// <summary>
        /// Cancels STP's work items, then shuts the pool down, waiting up to 1000 ms for its
        /// threads. A failure here is only logged. Reading STP creates the pool if it never
        /// existed; DownloadStp is left as it is.
        /// </summary>
        public void ShutDownThreadPool()
        {
            STP.Cancel();
            try
            {
                STP.Shutdown(false, 1000);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Logs a fixed marker line, then the exception itself.
        /// </summary>
        public void OMGBundleUpdateService(System.Exception e)
        {
            Debug.Log("OMGBUS Exception");
            Debug.LogException(e);
        }

        /// <summary>
        /// Captured when the object is constructed. CheckAndDownloadBundles_Threaded reads
        /// GameController.Instance again if this is still null at that point.
        /// </summary>
        public GameController GameController = GameController.Instance;

        /// <summary>
        /// Builds the update-check settings: 2x images, the current build platform, the static
        /// texture quality and version hash mode, minor version ignored and the AppCode request
        /// method. It applies them with the "omg" key and the "default" tag. _pbus is read from
        /// ParallelBundleUpdateService only after ApplySettings, so it holds whatever instance the
        /// base exposes once the settings are in place.
        /// </summary>
        public override void Init()
        {
            var escpUrl = "omg";
            var escpCheckForupdateSettings = new EvdaFen.WebService.CheckForUpdateSettings()
            {
                ImageQuality = EvdaFen.WebService.BundleUpdateService.ImageQuality._2x,
                Platform = EvdaFen.BuildPlatform.GetCurrentPlatform(),
                TextureQuality = NowTextureQuality,
                VersionHashMode = OmgBundleUpdateService.VersionHashMode,
                IgnoreMinorVersion = true,
                RequestMethod = GeneralBundleUpdateServiceWebService.RequestMethods.AppCode
            };
            var escpDefaultTag = "default";
            this.ApplySettings(escpUrl, escpCheckForupdateSettings, escpDefaultTag);
            _pbus = this.ParallelBundleUpdateService;

            // Older path only. Base log output goes to LogTofile, and the primary stream accepts
            // just the Initial, Outdated, Common and Level bundle types.
            if (!UseNewBundleUpdateService) {
                this.ParallelBundleUpdateService.LogCallbackHandler += LogTofile;
                this.ParallelBundleUpdateService.PrimaryDownloadStream.SetAcceptedBundleTypes(new List<ParallelBundleUpdateService.BundleTypes>{
                    ParallelBundleUpdateService.BundleTypes.Initial,
                    ParallelBundleUpdateService.BundleTypes.Outdated,
                    ParallelBundleUpdateService.BundleTypes.Common,
                    ParallelBundleUpdateService.BundleTypes.Level,
                });
            }
            
        }

        /// <summary>
        /// Each call adds another forwarding handler, so calling it twice sends every statistics
        /// event to statService twice. Needs Init first because _pbus is dereferenced.
        /// </summary>
        public void SetLogEvent(StatisticsCollector statService)
        {
            this._pbus.StatisticsCollector.LogEvent += (string eventName, Dictionary<string, object> param) =>
            {
                statService.LogEvent(eventName, param); 
            };
        }

        /// <summary>
        /// Receives every lifecycle notification. It is null before setup and after RemoveCB, which
        /// is why each forward checks it first.
        /// </summary>
        private IOmgBundleUpdateServiceCallback _callback;

        /// <summary>
        /// The callback is stored before SetupAsync so that setup events raised straight away still
        /// reach it. Before Init only the callback is stored and no setup starts.
        /// </summary>
        public void SetupBundleUpdateService(IOmgBundleUpdateServiceCallback cb)
        {
            _callback = cb;
            if (_pbus != null)
            {
                _pbus.SetupAsync();
            }
        }

        /// <summary>
        /// After this call lifecycle events are still handled but no longer forwarded, and
        /// OnEnterGame stops counting calls.
        /// </summary>
        public void RemoveCB() {
            _callback = null;
        }

        /// <summary>
        /// Notifies the listener, then starts OnSetupUpdateProcess through the main-thread
        /// dispatcher so that setup progress is reported from the main thread.
        /// </summary>
        public override void OnSetupStart()
        {
            if (_callback != null)
                _callback.OnSetupStart();

            UIThreadDispatcher.Instance.EnqueueOnMainThread(OnSetupUpdateProcess());
        }

        public override void OnSetupFailure()
        {
            if (_callback != null)
                _callback.OnSetupFailure();
        }

        public override void OnSetupComplete()
        {
            if (_callback != null)
                _callback.OnSetupComplete();
        }

        /// <summary>
        /// Reads the setup progress object once, then re-reads its State and Progress every 0.1 s
        /// and forwards Progress to the listener until State becomes Complete or Error. The loop
        /// ends only if that same object changes in place.
        /// </summary>
        IEnumerator OnSetupUpdateProcess()
        {
            var currentProgress = _pbus.GetSetupProgress();

            while (currentProgress.State != ProgressState.Complete &&
                  currentProgress.State != ProgressState.Error)
            {
                if (_callback != null)
                    _callback.OnSetupUpdateProcess(currentProgress.Progress);

                yield return new ContinueAfterSeconds(0.1f);
            }
        }
        /// <summary>
        /// Does nothing before Init. Otherwise it starts the service's asynchronous update check,
        /// whose results come back through the OnCheckForUpdate overrides.
        /// </summary>
        public void AsyncCheckForUpdate()
        {
            if (_pbus != null)
            {
                _pbus.AsyncCheckForUpdate();
            }
        }
        /// <summary>
        /// Same guard as AsyncCheckForUpdate, applied to the initial-bundle check.
        /// </summary>
        public void AsyncCheckInitialBundle() {
            if (_pbus != null) {
                _pbus.AsyncCheckInitialBundle();
            }
        }

        /// <summary>
        /// Counts the cache misses of IsBundleExist(string); it is incremented under DictLock.
        /// </summary>
        public int count = 0;

        /// <summary>
        /// Looks up the VIP level's configured BundleLevel and downloads that level bundle. The
        /// config lookup must return an object for the given vipLevel, or the call throws.
        /// </summary>
        public void DownloadVipItem(int vipLevel)
        {
            _downloadLevelBundle(GameController.Instance.UserDataService.GetVIPLevelConfig(vipLevel).BundleLevel);
        }

        /// <summary>
        /// The level is passed straight through as a level-bundle number.
        /// </summary>
        public void DownloadMysterySetItem(int Level)
        {
            _downloadLevelBundle(Level);
        }

        /// <summary>
        /// Does nothing before Init; otherwise it delegates to the service.
        /// </summary>
        public void TryCheckForUpdate()
        {
            if (_pbus != null)
            {
                _pbus.TryCheckForUpdate();
            }
        }

        /// <summary>
        /// Notifies the listener first, then starts OnCheckForUpdateProcess on the main thread to
        /// stream progress to it.
        /// </summary>
        public override void OnCheckForUpdateStart()
        {
            if (_callback != null)
            {
                _callback.OnCheckForUpdateStart();
            }
            
            UIThreadDispatcher.Instance.EnqueueOnMainThread(OnCheckForUpdateProcess());
        }

        /// <summary>
        /// The listener is told before the error is logged.
        /// </summary>
        public override void OnCheckForUpdateFailure()
        {
            if (_callback != null)
                _callback.OnCheckForUpdateFailure();

            UnityEngine.Debug.LogError("OnCheckForUpdateFailure");
        }

        /// <summary>
        /// On the older path the listener receives OnCheckForUpdateComplete directly. On the newer
        /// path it receives progress and then OnEnterGame. If the initial and outdated bundles are
        /// both already downloaded, the game is entered at once; otherwise the initial bundles in
        /// the pending download records are fetched first.
        /// </summary>
        public override void OnCheckForUpdateComplete()
        {
            if (!UseNewBundleUpdateService)
            {
                if (_callback != null)
                    _callback.OnCheckForUpdateComplete();
            }
            
            // Any exception in the newer-path work is logged and swallowed, and OnEnterGame is
            // then not reached from this method.
            try
            {
            if (UseNewBundleUpdateService)
            {
                    // Copied so other readers see the result; the completion handler below reads
                    // IsInitialBundleDownloaded again.
                    IsOutdatedBundlesDownloaded = _pbus.nbus.IsOutdatedBundleDownloaded ;
                    IsInitialBundleDownloaded = _pbus.nbus.IsInitialBundleDownloaded ;

                                            if (!_pbus.nbus.IsOutdatedBundleDownloaded || !_pbus.nbus.IsInitialBundleDownloaded)
                        {
                            // Pending download records, keyed either by an archive name ending in
                            // ".bun" or by a single file name.
                            Dictionary<string, UserBundleDownloadInfo> queuedBundleDict = UserBundleDownloadInfoController.Instance.GetQueuedBundle();
                            Debug.Log("queuedBundleDict : " + queuedBundleDict.Count);

                            // initialBundleTotalCount counts queued names that belong to the
                            // "initial-bundle" tag. downloadedInitialBundleCount counts their
                            // completions, and the ratio of the two is the progress reported to
                            // the listener.
                            int initialBundleTotalCount = 0;
                            int downloadedInitialBundleCount = 0;
                            #region
                            Dictionary<string, List<BundleInfo>> downloadBundleFileNameList = new Dictionary<string, List<BundleInfo>>();
                            List<string> needDownloadBundleInfoNames = new List<string>();
                            List<string> sortedBundleInfoNames = new List<string>();
                            List<string> ignoreBundleNames = new List<string>();

                            // The rows of the "initial-bundle" tag are projected twice, so a
                            // queued key can be matched by bundle name (archive keys) or by file
                            // name (single-file keys).
                            var initialBundleList = BundleInfoDB.Instance.GetBundleInfosByTag("initial-bundle");
                            List<string> initialBundleNameList = initialBundleList.Select(x => x.BundleName).ToList();
                            List<string> initialBundleFileNameList = initialBundleList.Select(x => x.FileName).ToList();

                            // Two separate locks, because completion handlers run on download
                            // threads and may fire at the same time.
                            object bundleFileInfoDictLock = new object();
                            object outdatedBundleFileListLock = new object();
                            List<string> outdatedBundleFileName = new List<string>();

                            // Archive keys (".bun") are matched against the initial bundle names
                            // and other keys against the initial file names. Matches are inserted
                            // at index 0, so needDownloadBundleInfoNames ends up in the reverse of
                            // the dictionary's enumeration order. Keys that match nothing go to
                            // outdatedBundleFileName.
                            foreach (var kvp in queuedBundleDict)
                            {
                                var fileName = kvp.Key;
                                bool isZipFile = fileName.EndsWith(".bun");
                                if (isZipFile)
                                {
                                    if (initialBundleNameList.Contains(fileName))
                                    {
                                        initialBundleTotalCount++;
                                        needDownloadBundleInfoNames.Insert(0, fileName);
                                    }
                                    else
                                    {
                                        outdatedBundleFileName.Add(fileName);
                                    }
                                }
                                else if (initialBundleFileNameList.Contains(fileName))
                                {
                                    initialBundleTotalCount++;
                                    needDownloadBundleInfoNames.Insert(0, fileName);
                                }
                                else
                                {
                                    outdatedBundleFileName.Add(fileName);
                                }

                                if (!needDownloadBundleInfoNames.Contains(kvp.Key))
                                {
                                    if (kvp.Value.Status == UserBundleDownloadInfoController.UserBundleHistoryStatus.Outdated.ToString())
                                    {
                                        outdatedBundleFileName.Add(kvp.Key);
                                    }
                                }
                            }

                            // No initial name is pending. The EnterGame stage is logged as
                            // started, and the game is entered on the main thread straight away,
                            // where the stage is logged as complete.
                            if(needDownloadBundleInfoNames.Count == 0)
                            {

                                    _pbus.StatisticsCollector.LogLaunchingStage(
                                EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Start, 0f);

                                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                {
                                    OnEnterGame();
                                    _pbus.StatisticsCollector.LogLaunchingStage(
                                        EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Complete, 0f);
                                });

                               
                            }

                            Debug.Log("outdatedBundleFileName:" + outdatedBundleFileName.Count);

                            // Without a connection, a connection-failed alert with code "4001" is
                            // shown on the main thread, but the method carries on. The downloads
                            // queued below check the connection again and report OnError if it is
                            // still down.
                            if (!HttpRequest.IsInternetConnectionAvailable)
                            {
                                  UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                {
                                    var userInteraction = Cirrious.CrossCore.Mvx.Resolve<Cirrious.MvvmCross.Plugins.UserInteraction.IMvxUserInteraction>();
                                    userInteraction.ShowAlert<AlertView>(AlertFactory.CreateConnectionFailedAlert("4001"), delegate (Cirrious.MvvmCross.Plugins.UserInteraction.Alert alert) {
                                    });
                                });
                              
                            }
                            long mySpaceAvailable = BundleUpdateService.DiskSpaceAvailable;
                            // Download process here
                            if (needDownloadBundleInfoNames.Count > 0)
                            {
                                _pbus.StatisticsCollector.LogLaunchingStage(
                                    EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.InitialBundle, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Start, 0f);
                            }
                            // One progress object per initial name. fileName is declared inside
                            // the loop, so each completion handler captures its own name rather
                            // than the last one.
                            for (int i = 0; i < needDownloadBundleInfoNames.Count; i++)
                            {
                                var fileName = needDownloadBundleInfoNames[i];
                                var newBundleProgress = new NewBundleProgress();
                                newBundleProgress.OnComplete += () =>
                                {
                                    // Under the lock, each completion of an initial name advances
                                    // the counter and reports count/total. With 3 initial names,
                                    // the second completion reports 2/3 ≈ 0.67 to both progress
                                    // callbacks.
                                    lock (bundleFileInfoDictLock)
                                    {
                                        if (initialBundleNameList.Contains(fileName) || initialBundleFileNameList.Contains(fileName))
                                        {
                                            downloadedInitialBundleCount++;

                                            if (_callback != null)
                                            {
                                                _callback.OnInitialDownloadProcess((float)downloadedInitialBundleCount / (float)initialBundleTotalCount);
                                                _callback.OnCheckForUpdateProcess((float)downloadedInitialBundleCount / (float)initialBundleTotalCount);
                                            }

                                            // An equality test, so the stage logging and
                                            // OnEnterGame run once, when the last initial name
                                            // completes. The handler then returns before reaching
                                            // the outdated check.
                                            if (initialBundleTotalCount == downloadedInitialBundleCount)
                                            {
                                                _pbus.StatisticsCollector.LogLaunchingStage(
                                                    EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.InitialBundle, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Complete, 0f);

                                                    _pbus.StatisticsCollector.LogLaunchingStage(
                                        EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Start, 0f);

                                            // need to be call by main thread
                                            UIThreadDispatcher.Instance.EnqueueOnMainThread(() => { OnEnterGame();
                                                 _pbus.StatisticsCollector.LogLaunchingStage(
                                        EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Complete, 0f);
                                            });
                                            

                                            return;
                                        }
                                    }
                                    }
                                    // For names in the outdated list, the removal that empties the
                                    // list enters the game, but only if IsInitialBundleDownloaded
                                    // was true when the check finished.
                                    lock (outdatedBundleFileListLock)
                                    {
                                        if (outdatedBundleFileName.Contains(fileName))
                                        {
                                            outdatedBundleFileName.Remove(fileName);

                                            if (outdatedBundleFileName.Count <= 0 && IsInitialBundleDownloaded)
                                            {
                                                   _pbus.StatisticsCollector.LogLaunchingStage(
                                                    EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Start, 0f);
                                                // need to be call by main thread
                                                UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
                                                    OnEnterGame();
                                                        _pbus.StatisticsCollector.LogLaunchingStage(
                                                    EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Complete, 0f);
                                                });
                                               
                                                return;
                                            }
                                        }
                                    }
                                };
                                // Failures go to OnBundleDownloadError, which has an empty body. A
                                // name that ends in failure therefore never advances the initial
                                // counter.
                                newBundleProgress.OnError += OnBundleDownloadError;

                                // Each download is started from the main thread through the
                                // dispatcher, so this method returns before any of them begins.
                                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                {
                                    _DownloadBundleByBundleFileInfo(fileName, newBundleProgress);
                                });
                            }


                            #endregion
                        }
                    else
                    {
                        // Both sets are already present, so the EnterGame stage is logged and the
                        // game is entered on the main thread.
                        _pbus.StatisticsCollector.LogLaunchingStage(
                                    EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Start, 0f);
                        
                        UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                        {
                            OnEnterGame();
                            _pbus.StatisticsCollector.LogLaunchingStage(
                                EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage.EnterGame, EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState.Complete, 0f);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Used as the OnError handler for the progress objects built in OnCheckForUpdateComplete
        /// and CheckAndDownloadBundlesNBUS; the body is empty.
        /// </summary>
        void OnBundleDownloadError() {
        }

        long GetDiskSpaceRequired()
        {
            long totalRequiredSpace = 0;
            return totalRequiredSpace;
        }

        /// <summary>
        /// Polls the check-for-update progress every 0.1 s, forwards Progress to the listener and
        /// stops once State reaches Complete.
        /// </summary>
        private IEnumerator OnCheckForUpdateProcess()
        {
            var currentProgress = _pbus.GetCheckForUpdateProgress();

            while (currentProgress.State != ProgressState.Complete)
            {
                if (_callback != null)
                    _callback.OnCheckForUpdateProcess(currentProgress.Progress);

                yield return new ContinueAfterSeconds(0.1f);
            }
        }

        /// <summary>
        /// When RetryCheckForUpdate returns false, OnCheckForUpdateFailure runs, which notifies the
        /// listener and logs an error.
        /// </summary>
        public void CheckForUpdateRetry()
        {
            bool continueUri = _pbus.RetryCheckForUpdate();
            if (!continueUri)
                OnCheckForUpdateFailure();
        }

        /// <summary>
        /// Same pattern as the other start events, with a slower 0.5 s polling coroutine.
        /// </summary>
        public override void OnInitialDownloadStart()
        {
            if (_callback != null)
                _callback.OnInitialDownloadStart();

            UIThreadDispatcher.Instance.EnqueueOnMainThread(OnInitialDownloadProcess());
        }

        public override void OnInitialDownloadFailure()
        {
            if (_callback != null)
                _callback.OnInitialDownloadFailure();

            UnityEngine.Debug.LogError("OnInitialDownloadFailure");
        }

        public override void OnInitialDownloadComplete()
        {
            if (_callback != null)
                _callback.OnInitialDownloadComplete();
        }

        /// <summary>
        /// Polls every 0.5 s until State is Complete and forwards Progress on each tick.
        /// </summary>
        private IEnumerator OnInitialDownloadProcess()
        {
            var currentProgress = _pbus.GetInitialDownloadProgress();

            while (currentProgress.State != ProgressState.Complete)
            {
                if (_callback != null)
                    _callback.OnInitialDownloadProcess(currentProgress.Progress);

                yield return new ContinueAfterSeconds(0.5f);
            }
        }

        /// <summary>
        /// Resumes through ResumeDownload; a false result raises OnInitialDownloadFailure.
        /// </summary>
        public void InitialDownloadRetry()
        {
            bool continueUri = _pbus.ResumeDownload();
            if (!continueUri)
                OnInitialDownloadFailure();
        }

        /// <summary>
        /// Notifies the listener and leaves a crash-report breadcrumb carrying the event name.
        /// </summary>
        public override void OnNotEnoughContentToProceedAndNoInternetConnection()
        {
            if (_callback != null)
                _callback.OnNotEnoughContentToProceedAndNoInternetConnection();

            EvdaFenCrashReporter.Instance.LogBreadCrumbs("OnNotEnoughContentToProceedAndNoInternetConnection");

        }

        /// <summary>
        /// Retries the update check. A false result raises the no-content notification again; a
        /// true result restarts the initial-download progress polling on the main thread.
        /// </summary>
        public void NotEnoughContentToProceedAndNoInternetConnection()
        {
            bool continueUri = _pbus.RetryCheckForUpdate();
            if (!continueUri)
                OnNotEnoughContentToProceedAndNoInternetConnection();
            else
                UIThreadDispatcher.Instance.EnqueueOnMainThread(OnInitialDownloadProcess());
        }

        /// <summary>
        /// Static, so shared by every instance. It counts only the OnEnterGame calls that reached a
        /// listener.
        /// </summary>
        public static int OnEnterGameCall = 0;
        public override void OnEnterGame()
        {
            if (_callback != null)
            {
                OnEnterGameCall++;

                _callback.OnEnterGame();
            }

        }

        /// <summary>
        /// Does nothing on the newer path or while a background download is already running.
        /// Otherwise it sets the static BundleUpdateService.ExtractTimeout to 50 on devices with 2
        /// or fewer processors and to 30 on others, then activates background downloading.
        /// </summary>
        public void StartBackgroundDownload()
        {
            if (_pbus != null && UseNewBundleUpdateService)
            {
                return;
            }
            if (_pbus != null && !_pbus.IsBackgroundDownloading)
            {
                if (EvdaFen.SystemInfo.ProcessorCount <= 2)
                {
                    BundleUpdateService.ExtractTimeout = 50;
                }
                else
                {
                    BundleUpdateService.ExtractTimeout = 30;
                }

                _pbus.ActivateBackgroundDownload();
            }
        }

        /// <summary>
        /// Delegates to the service and throws before Init.
        /// </summary>
        public bool IsTagExist(string bundleTag)
        {

            return _pbus.CheckTag(bundleTag);
        }

        /// <summary>
        /// Only positive answers are cached, so a missing bundle is checked against the service
        /// again on every call. The whole lookup runs under DictLock, so concurrent callers wait
        /// for each other's service call.
        /// </summary>
        public Dictionary<string, bool> BundleExistDict = new Dictionary<string, bool>();
        object DictLock = new object();
        public bool IsBundleExist(string bundleTag)
        {
            lock (DictLock)
            {
                var checkList = new string[] { bundleTag };
                if (BundleExistDict.ContainsKey(bundleTag))
                {
                    return BundleExistDict[bundleTag];
                }

                count++;

                // The array overload returns false before Init, and a false result is never
                // cached.
                var result = IsBundleExist(checkList);

                if (result)
                {
                    BundleExistDict.Add(bundleTag, true);
                }

                return result;
            }    
        }

        /// <summary>
        /// Returns false instead of throwing when Init has not run.
        /// </summary>
        public bool IsBundleExist(string[] bundleTag)
        {
            if (_pbus == null)
                return false;
            return _pbus.IsBundleReady(bundleTag);
        }

        /// <summary>
        /// The newer path ignores this overload. The array overload below has no such check and
        /// queues work in either mode.
        /// </summary>
        public void StartDownloadBundle(string bundleTag)
        {
            if (UseNewBundleUpdateService)
            {
                return;
            }
            string[] bundleTags = new string[] { bundleTag };
            StartDownloadBundle(bundleTags);
        }

        /// <summary>
        /// Runs on STP. The tags are copied into a list, background downloading is activated first,
        /// and then the tags are requested from the service.
        /// </summary>
        public void StartDownloadBundle(string[] bundleTag)
        {
            STP.QueueWorkItem(() =>
            {
                List<string> TagList = new List<string>();
                
                foreach (var tag in bundleTag)
                {
                    var t = new string[] { tag };
                    TagList.Add(tag);
                }
                StartBackgroundDownload();
                _pbus.DownloadBundle(TagList.ToArray());
            });
        }

        /// <summary>
        /// Returns a percentage from 0 to 100. It is 100 if the bundle already exists, 0 if the
        /// service has no progress for the tag, and otherwise Progress × 100 truncated, so 0.456
        /// gives 45.
        /// </summary>
        public int GetDownloadProcess(string tag)
        {
            Debug.Log("GetDownloadProcess");
            if (IsBundleExist(tag))
                return 100;
            var bundleProgress = _pbus.GetBundleDownloadProgress(new string[] { tag });

            if (bundleProgress == null)
                return 0;
            return (int)(bundleProgress.Progress * 100);
        }

        /// <summary>
        /// The outputs default to 0 and Idle, and keep those values when the service returns no
        /// progress object for the tag.
        /// </summary>
        public void GetDownloadProcessInfoByTag(string tag, out float process, out ProgressState ps)
        {
            Debug.Log("GetDownloadProcessInfoByTag");
            process = 0;
            ps = ProgressState.Idle;
            var bundleProgress = _pbus.GetBundleDownloadProgress(new string[] { tag });

            if (bundleProgress != null)
            {
                
                ps = bundleProgress.State;
                process = bundleProgress.Progress;
            }
        }

        /// <summary>
        /// Tag templates filled with a contest id. Background, item texture, thumbnail and item
        /// bundles are separate tags. The literal "mystery_set_{0}" and "special_deal_{0}" strings
        /// used elsewhere in this class follow the same formats as the private keys below.
        /// </summary>
        public const string ContestBgTag = "contest-bg-{0}";
        public const string ContestAssetTag = "contest-item-textures-{0}";
        public const string ContestAssetThumbnailTag = "contest-item-thumbnails-{0}";
        public const string ContestItemTag = "contest-item-{0}";
        /// <summary>
        /// Filled with a yyyyMMdd date by DownloadBundlePriority_new.
        /// </summary>
        public const string DailyItemKey = "daily_item_{0}";
        private const string _MysterySetKey = "mystery_set_{0}";
        private const string _SpecialDealKey = "special_deal_{0}";
        public const string ItemAsset = "item-textures-{0}";
        public const string ItemAssetThumbnail = "item-thumbnails-{0}";

        /// <summary>
        /// Filled on first read from nbus or from the service, depending on the mode at that
        /// moment, and returned unchanged afterwards. Later mode changes or newly published tags
        /// are not picked up.
        /// </summary>
        List<string> _allBundleTags;
        public List<string> AllBundleTags
        {
            get
            {

                if (UseNewBundleUpdateService)
                {
                    if (_allBundleTags == null)
                    {
                        _allBundleTags = _pbus.nbus.GetAllTags();
                    }
                    return _allBundleTags;
                }
                else
                {
                    if (_allBundleTags == null)
                    {
                        _allBundleTags = _pbus.GetAllTags();
                    }

                }

                return _allBundleTags;
            }
        }

        /// <summary>
        /// Contest ids whose background was found. Only true is ever stored, and access is not
        /// locked.
        /// </summary>
        Dictionary<int, bool> IsContestBgDownloadedDict = new Dictionary<int, bool>();

        /// <summary>
        /// Runs three checks in order: the cache, the download history for the contest's background
        /// tag, and the moodboard file on disk. Either of the last two adds the id to the cache.
        /// </summary>
        public bool IsContestBgDownloaded(Contest contest)
        {
            if (IsContestBgDownloadedDict.ContainsKey(contest.ContestId))
            {
                return true;
            }

            // check history

            if (_pbus.nbus.IsBundleDownloadedByTag(string.Format(ContestBgTag, contest.ContestId)))
            {
                if (!IsContestBgDownloadedDict.ContainsKey(contest.ContestId))
                {
                    IsContestBgDownloadedDict.Add(contest.ContestId, true);
                }
                return true;
            }

  
            if (FileRequestManager.FileExists(contest.MoodboardPath))
            {
                if (!IsContestBgDownloadedDict.ContainsKey(contest.ContestId))
                {
                    IsContestBgDownloadedDict.Add(contest.ContestId, true);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses ContestItemTag rather than the background tag, and the result is not cached.
        /// </summary>
        public bool IsContestItemDownloaded(int contestId)
        {
            return _pbus.nbus.IsBundleDownloadedByTag(string.Format(ContestItemTag, contestId));
        }

        /// <summary>
        /// Query fragments appended by GetTagToDownload; this class never clears them.
        /// </summary>
        List<string> _fullTags = new List<string>();

        /// <summary>
        /// Item ids whose texture file and thumbnail were both found. Only positive results are
        /// stored.
        /// </summary>
        Dictionary<int, bool> IsItemExistDict = new Dictionary<int, bool>();

        object itemDictLock = new object();

        /// <summary>
        /// Guards NewBundleDownloadProgressDict, which is touched by download threads and by the
        /// check-and-download pass.
        /// </summary>
        private object _NewBundleDownloadProgressDictLock = new object();

        private object _CompleteCountLock = new object();

        /// <summary>
        /// An item counts as present when FileRequestManager finds both its EfaFileName and its
        /// Thumbnail. The id is then cached so later calls skip the file checks. item must not be
        /// null.
        /// </summary>
        public bool IsItemExist(Item item)
        {
            if (IsItemExistDict.ContainsKey(item.ItemId))
            {
                return true;
            }

            if (FileRequestManager.FileExists(item.EfaFileName) && FileRequestManager.FileExists(item.Thumbnail))
            {
                lock (itemDictLock)
                {
                    if (!IsItemExistDict.ContainsKey(item.ItemId))
                    {
                        IsItemExistDict.Add(item.ItemId, true);
                    }                    
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs DownloadBundlePriority_new on a background thread at the lowest work-item priority.
        /// </summary>
        public void DownloadBundlePriority_Threaded(int level)
        {
            //new threads for on enter and on level up
            ThreadService.StartThread("downloadBundle", () =>
            {
                DownloadBundlePriority_new(level);
               
            }, Amib.Threading.WorkItemPriority.Lowest);
        }

            /// <summary>
            /// Issues newer-path download requests in priority order: four daily item dates,
            /// "seasonal", enterable contests, the vote list (2 contests, or 10 on the ACP load
            /// location), special deals, then level bundles from level up to UserLevel +
            /// BundleDownloadLevel. After that come levels from level down to 1 and up to 20
            /// finished-contest item bundles not yet downloaded. The order is the order in which
            /// requests are issued.
            /// </summary>
            public void DownloadBundlePriority_new(int level) {

            #region - New Bundle Loader -

                        List<TagToDownload> tagListToDownload = new List<TagToDownload>();
            string bundleTag = string.Empty;

            // download incoming event
            for (int i = 0; i < 4; i++)
            {
                // i runs from 0 to 3 and adds that many days to StartGameServerTime. This gives
                // four consecutive daily tags starting on the server start date.
                bundleTag = string.Format(DailyItemKey,GameTime.StartGameServerTime.AddDays(i).ToString("yyyyMMdd"));
                DownloadBundleByTag(bundleTag,null,0,false);
            }

            // download seasonal occasion
            bundleTag = "seasonal";
            DownloadBundleByTag(bundleTag,null,0,false);

            // download contest Bg
            int downloadLimit = 2;
            // downloadLimit applies only to the vote-list loop below.
            if(HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenACP)
            {
                downloadLimit = 10;
            }
            // Every enterable contest gets its background and item tags requested, with no limit.
            var enterableContests = GameController.ContestService.GetEnterList(-1 );
            for (int i = 0; i < enterableContests.Count; i++)
            {
                var con = enterableContests[i];
                bundleTag = string.Format(ContestBgTag, con.ContestId);
                DownloadBundleByTag(bundleTag, null, 0, false);

                
                bundleTag = string.Format(ContestItemTag, con.ContestId);
                DownloadBundleByTag(bundleTag,null,0,false);
            }
            // download contest Asset
            var list = GameController.ContestService.GetVoteList();
            // Sorted by AverageVotedCount in ascending order.
            enterableContests = list.OrderBy(x => x.AverageVotedCount).ToList();
            
               // download the most popular first
                int downloadedContestCount = 0;
                for (int i = 0; i < enterableContests.Count; i++)
                {
                    var con = enterableContests[i];
                    bundleTag = string.Format(ContestBgTag, con.ContestId);
                    DownloadBundleByTag(bundleTag, null, 0, false);
                    bundleTag = string.Format(ContestItemTag, con.ContestId);
                    DownloadBundleByTag(bundleTag, null, 0, false);
                    downloadedContestCount++;
                    // A limit of 0 or below would mean no cap. Here it is 2 or 10, so the loop
                    // stops after that many contests.
                    if(downloadLimit > 0 && downloadedContestCount >= downloadLimit )
                    {
                        break;
                    }
                }

            // download special deal 
            CheckAndDownloadSpecialDeal(null);

            // download level bundle
            for (int i = level;i <= GameController.Instance.UserDataService.UserData.UserLevel + GameController.Instance.BundleDownloadLevel; i++)
                {
                    bundleTag = string.Format("level-{0}",i);
                    DownloadBundleByTag(bundleTag,null,i,false);
                }
                // Walks from level down to 1. On the newer path, tags already in the history
                // complete immediately inside DownloadBundleByTag.
                DownloadLevelBundleStartGame(level);

                // download prize item
                enterableContests = new List<Contest>(GameController.ContestService.AllFinishContestList);
                downloadedContestCount = 0;
                int downloadFinishedContestAssetLimit = 20;
                // Only contests whose item tag is missing from the history count toward the limit;
                // contests already downloaded are recorded in DownloadedContestId. The history was
                // checked here, so DownloadBundleByTag is told not to check it again.
                for (int i = 0; i < enterableContests.Count; i++)
                {
                    var con = enterableContests[i];
                    
                    bool needDownload = false;

                    bundleTag = string.Format(ContestItemTag, con.ContestId);
                    if(!_pbus.nbus.IsBundleDownloadedByTag(bundleTag))
                    {
                        DownloadBundleByTag(bundleTag, null, 0, false, false);
                        needDownload = true;
                    }
                    else
                    {
                        if (!GameController.ContestService.DownloadedContestId.Contains(con.ContestId))
                        {
                            GameController.ContestService.DownloadedContestId.Add(con.ContestId);
                        }
                    }
                    if(needDownload)
                    {
                        downloadedContestCount++;
                    }
                    
                     // Stops once 20 contests have needed a download, however many finished
                     // contests remain.
                     if (downloadedContestCount >= downloadFinishedContestAssetLimit)
                    {
                        break;
                    }
                }

            #endregion
        }

        /// <summary>
        /// Older path only. The order is: vote list, level + 1, enterable contests, levels from
        /// level + 2 upward, joined finished contests, then finished contests. Passing 0 to
        /// _downloadVotableContests means no cap unless the ACP load location forces 10.
        /// </summary>
        public void DownloadBundlePriority(int level)
        {
            if (UseNewBundleUpdateService)
            {
                return;
            }
            _downloadVotableContests(0);

        _downloadLevelBundle(level + 1);

            _downloadEnterableContests();


            DownloadLevelBundleLevelUp(level + 2);

            _downloadJoinedFinishContestAssets();


            _downloadFinishedContestAssets();
        }
        /// <summary>
        /// Counts down from level to 1; a level below 1 queues nothing.
        /// </summary>
        public void DownloadLevelBundleStartGame(int level)
        {
            for (int i = level; i >= 1; i--)
            {
                _downloadLevelBundle(i);
            }
        }

        /// <summary>
        /// Ensures the bundle-level statistic is logged once per instance, on the first
        /// DownloadLevelBundleLevelUp call.
        /// </summary>
        bool sentStats = false;
        /// <summary>
        /// Requests every level from level up to UserLevel + BundleDownloadLevel inclusive. For
        /// example, level 8 with UserLevel 6 and BundleDownloadLevel 3 gives levels 8 and 9.
        /// </summary>
        public void DownloadLevelBundleLevelUp(int level)
        {
            if (!sentStats)
            {
                sentStats = true;
                Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogBundleDownloadLevel();
            }

            for (int i = level; i <= GameController.Instance.UserDataService.UserData.UserLevel + GameController.Instance.BundleDownloadLevel; i++)
            {
                _downloadLevelBundle(i);
            }
        }

        /// <summary>
        /// On a lowest-priority thread, runs the mystery-set check for every set and the level
        /// check for levels 1 to UserLevel, discarding the results. On the newer path the level
        /// check fills the level caches, so later lookups are answered from memory. Each loop stops
        /// early if the work item is cancelled.
        /// </summary>
        public void PreCheckBundleDownloaded()
        {
            ThreadService.StartThread("", () =>
            {
                var mysterySetDict = GameController.Instance.MysteryService.FullMysterySetDict;

                for(int i= 0; i < mysterySetDict.Keys.Count; i++)
                {
                    if (SmartThreadPool.IsWorkItemCanceled)
                    {
                        break;
                    }
                    IsMysterySetDownloaded(mysterySetDict.Keys.ElementAt(i));
                }



                for (int i = 1; i <= GameController.Instance.UserDataService.UserData.UserLevel; i ++)
                {
                    if (SmartThreadPool.IsWorkItemCanceled)
                    {
                        break;
                    }
                    IsLevelBundleDownloaded(i);
                }
            }, Amib.Threading.WorkItemPriority.Lowest);
        }

        /// <summary>
        /// mystery set bundle is downloaded only if tag is exist and to create from project , icon and image can't be missing
        /// </summary>
        /// <param name="mysterySet"></param>
        /// <returns></returns>
        public bool IsMysterySetDownloaded(MysterySet mysterySet)
        {
            // The history is checked first by the mystery set's tag. When the tag is absent, the
            // set still counts as downloaded if both its icon and its image exist under streaming
            // assets.
            bool downloaded = _pbus.nbus.IsBundleDownloadedByTag(string.Format("mystery_set_{0}", mysterySet.MysterySetId));
            if (!downloaded)
            {
                bool iconExist = (File.Exists(GetStreamingAssetPath(mysterySet.FullIconPath)));
                bool imageExist = (File.Exists(GetStreamingAssetPath(mysterySet.FullImagePath)));
                if (iconExist)
                {
                    if (imageExist)
                    {
                        return true;
                    }
                }
            }

            return downloaded;

        }

        /// <summary>
        /// Downloads the set's tag with default options, meaning the history is checked and the
        /// download is not forced.
        /// </summary>
        public void DownloadMysterySet(int mysterySetId)
        {
            var tag = string.Format("mystery_set_{0}", mysterySetId);
            DownloadBundleByTag(tag, null);
        }


        /// <summary>
        /// Same rule as IsMysterySetDownloaded: the history by the special deal's tag, otherwise
        /// the thumbnail and deal image must both be present.
        /// </summary>
        public bool IsSpecialDealDownloaded(OmgSpecialDeal specialDeal)
        {
            bool downloaded = _pbus.nbus.IsBundleDownloadedByTag(string.Format("special_deal_{0}", specialDeal.SpecialDealId));
            if (!downloaded)
            {
                bool iconExist = (File.Exists(GetStreamingAssetPath(specialDeal.SpecialDealInfo.GetThumbnail())));
                bool imageExist = (File.Exists(GetStreamingAssetPath(specialDeal.SpecialDealInfo.GetDealImage())));
                if (iconExist)
                {
                    if (imageExist)
                    {
                        return true;
                    }
                }
            }

            return downloaded;
        }

        /// <summary>
        /// Maps a relative asset path to its location under the streaming assets folder.
        /// </summary>
        private string GetStreamingAssetPath(string filePath)
        {
            return StoragePath.Instance.GetStreamingAssetsPath(filePath);
        }


        /// <summary>
        /// Downloads the deal's tag with default options.
        /// </summary>
        public void DownloadSpecialDeal(int specialDealId)
        {
            var tag = string.Format("special_deal_{0}", specialDealId);
            DownloadBundleByTag(tag, null);
        }

        /// <summary>
        /// During game start  for 5 limit specail deal , download all possible unlock early specail deal
        /// </summary>
        public void DownloadwUnlockEarlyDealBundle()
        {
            // On the newer path, each early-unlock deal's tag is downloaded with a history check.
            // On the older path, the level bundle matching the deal's MinBundleLevel is requested
            // instead. The same level can then be requested several times, and
            // _downloadLevelBundle skips levels already cached.
            for (int i = 0; i < GameController.Instance.UnlockEarlyDealIds.Length; i++)
            {
                var specailDealId = GameController.Instance.UnlockEarlyDealIds[i];
                if (UseNewBundleUpdateService)
                {
                    string bundleTag = string.Format("special_deal_{0}", specailDealId);
                    Debug.Log("download early special deal : " + bundleTag);
                    DownloadBundleByTag(bundleTag, null, 0, false ,true);
                }
                else
                {
                    var specailDeal = GameController.Instance.UserDataService.GetSpecialDeal(specailDealId);
                    _downloadLevelBundle(specailDeal.MinBundleLevel);
                }
            }
           
        }

        /// <summary>
        /// Same as DownloadwUnlockEarlyDealBundle but covers every special deal and writes no log
        /// line.
        /// </summary>
        public void DownloadwAllDealBundle()
        {
            var specailDeal = GameController.Instance.UserDataService.GetSpecialDeals();
            for (int i = 0; i < specailDeal.Count; i++)
            {
                if (UseNewBundleUpdateService)
                {
                    string bundleTag = string.Format("special_deal_{0}", specailDeal[i].SpecialDealId);
                    DownloadBundleByTag(bundleTag, null, 0, false, true);
                }
                else
                {
                    _downloadLevelBundle(specailDeal[i].MinBundleLevel);
                }
            }
        }

        /// <summary>
        /// Builds a multi-line message from the progress's error type, error message, progress and
        /// state, and logs it as an error. It is attached to level-bundle progress on the older
        /// path.
        /// </summary>
        void OnBundleError(IStateAndProgress obj)
        {
            string msg = string.Empty;
            msg += string.Format("Error Type: {0}\n", obj.ErrorType.ToString());
            msg += string.Format("Error Msge: {0}]n", obj.GetErrorMessage());
            msg += string.Format("Progress : {0}]n", obj.Progress.ToString());
            msg += string.Format("State : {0}]n", obj.State.ToString());
            UnityEngine.Debug.LogError(msg);
        }

        /// <summary>
        /// Downloads the names behind several tags with one caller-supplied progress object. The
        /// per-tag loop at the end does the real work and shares that progress across all the names
        /// it starts.
        /// </summary>
        void _DownloadBundleByTags(Dictionary<string, int> tagsToDownloadWithLevel, NewBundleProgress newBundleProgress,bool forceDownload = false ,bool needCheckDownloadHistory = true) {

            NewBundleProgress textrureProgress = new NewBundleProgress();

            textrureProgress.OnError = newBundleProgress.OnError;
            textrureProgress.OnProgressChanged = newBundleProgress.OnProgressChanged;


            textrureProgress.OnComplete = () =>
            {
                bool checkComplete = true;
                foreach (var kvp in tagsToDownloadWithLevel)
                {
                    if (!_pbus.nbus.IsBundleDownloadedByTag(kvp.Key))
                    {
                        checkComplete = false;
                        break;
                    }
                }

                if (checkComplete)
                {
                    newBundleProgress.OnComplete();
                }
            };

            

            List<string> requireDownloadFileNames = new List<string>();

            for (int i = 0; i < requireDownloadFileNames.Count; i++)
            {
                var fileNames = _pbus.nbus.GetOutdatedBundleZipName(requireDownloadFileNames[i], string.Empty);
                for (int j = 0; j < fileNames.Count; j++)
                {
                    string zipFile = fileNames[j];
                    if (!string.IsNullOrEmpty(zipFile))
                    {
                        if (!requireDownloadFileNames.Contains(zipFile))
                        {
                            requireDownloadFileNames.Add(zipFile);
                        }
                    }
                }
            }


            for (int i = 0; i < requireDownloadFileNames.Count; i++)
            {
                lock (_NewBundleDownloadProgressDictLock)
                {
                    var tempFileName = requireDownloadFileNames[i];
                    if (!NewBundleDownloadProgressDict.ContainsKey(tempFileName))
                    {
                        NewBundleDownloadProgressDict.Add(tempFileName,new NewBundleDownloadProgress(null,null,null) {  DownloadState= NewBundleDownloadProgress.BundleDownloadState.Outdated});
                    }
                    else {
                        
                        Debug.Log("added before? " + tempFileName);
                    }
                }
            }

            for (int i = 0; i < requireDownloadFileNames.Count; i++)
            {
                _DownloadBundleByBundleFileInfo(requireDownloadFileNames[i], newBundleProgress);
            }

            // Tags with no BundleInfoDB rows are skipped. Tags already in the history are skipped
            // too, unless forceDownload is set or needCheckDownloadHistory is false.
            foreach (var kvp in tagsToDownloadWithLevel)
            {
                var tag = kvp.Key;
                var bundleInfos = BundleInfoDB.Instance.GetBundleInfosByTag(tag);

                if (bundleInfos.Count <= 0)
                {
                    continue;
                }
                if (needCheckDownloadHistory && _pbus.nbus.IsBundleDownloadedByTag(tag) && !forceDownload)
                {
                    continue;
                }

                for (int i = 0; i < bundleInfos.Count; i++)
                {
                    var info = bundleInfos[i];

                    // Rows whose bundle name or file name already has an entry in
                    // NewBundleDownloadProgressDict are skipped, so they are not requested twice.
                    if (NewBundleDownloadProgressDict.ContainsKey(info.BundleName) ||
                        NewBundleDownloadProgressDict.ContainsKey(info.FileName))
                    {
                        continue;
                    }
                    var fileNames = _pbus.nbus.GetOutdatedBundleZipName(info.BundleName, info.FileName);
                    for (int j = 0; j < fileNames.Count; j++)
                    {
                        string zipFile = fileNames[j];
                        if (!string.IsNullOrEmpty(zipFile))
                        {
                            _DownloadBundleByBundleFileInfo(zipFile,
                                newBundleProgress);
                        }
                    }                  
                }
                
            }
        }

        /// <summary>
        /// Resolves a tag to the names to fetch and downloads each with the same progress object. A
        /// tag with no BundleInfoDB rows, or one already in the history when checkDownloaded is
        /// true and forceDownload is false, completes at once. Otherwise every row's
        /// GetOutdatedBundleZipName results are collected without empties or duplicates, so
        /// OnComplete fires once per name rather than once per tag: 3 rows resolving to 2 distinct
        /// names give two downloads and two completions. If every result is empty, nothing is
        /// fetched and OnComplete is not called.
        /// </summary>
        public void DownloadBundleByTag(string bundleTag, NewBundleProgress newBundleProgress,int lvl = 0, bool forceDownload = false,bool checkDownloaded = true)
        {
            List < BundleInfo > tagsToDownloadList = new List<BundleInfo>();

            if (BundleInfoDB.Instance.GetBundleInfosByTag(bundleTag).Count > 0)
            {
                if (checkDownloaded && _pbus.nbus.IsBundleDownloadedByTag(bundleTag) && !forceDownload)
                {
                    if (newBundleProgress != null && newBundleProgress.OnComplete != null)
                    {
                        newBundleProgress.OnComplete();
                    }
                    
                    return;
                }


                
                var bundleInfoList = BundleInfoDB.Instance.GetBundleInfosByTag(bundleTag);

                // Deduplicated so that two rows from the same archive do not start that archive
                // twice.
                List<String> requireDownloadFileNames = new List<string>();

                // Find file name and insert into list
                for (int i = 0; i < bundleInfoList.Count; i++)
                {
                    var bundleInfo = bundleInfoList[i];
                    var fileNames = _pbus.nbus.GetOutdatedBundleZipName(bundleInfo.BundleName, bundleInfo.FileName);
                    for (int j =0; j < fileNames.Count; j++)
                    {
                        string zipFileName = fileNames[j];
                        if (!string.IsNullOrEmpty(zipFileName))
                        {
                            if (!requireDownloadFileNames.Contains(zipFileName))
                            {
                                requireDownloadFileNames.Add(zipFileName);
                            }
                        }
                    }
                        

                }


                for (int i = 0; i < requireDownloadFileNames.Count;i++)
                {

                    _DownloadBundleByBundleFileInfo(requireDownloadFileNames[i], newBundleProgress);
                }
            }else
            {
                // A tag unknown to BundleInfoDB counts as complete, so counters waiting on it
                // still advance.
                if(newBundleProgress != null && newBundleProgress.OnComplete != null)
                    newBundleProgress.OnComplete();

            }
        }

        /// <summary>
        /// Downloads one fixed archive into the temporary folder and extracts it into streaming
        /// assets; the completion result is not checked.
        /// </summary>
        public void DownloadAssetEfa()
        {
            string url = "http://acp.example:10001/Download/omg/bundles/2.86/91c28866/item-textures-hd_pvretc1-1-2.bun";

            string downloadPath = StoragePath.Instance.TemporaryPath + "/item-textures-hd_pvretc1-1-2.bun";
            string directory = Path.GetDirectoryName(downloadPath);

            if(!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            _pbus.nbus.DownloadAndExtractFiles(url, downloadPath, StoragePath.Instance.StreamingAssetsPath, success => {
               
            });
        }

        /// <summary>
        /// Fetches one name and reports through newBundleProgress. An archive (".bun") is
        /// downloaded then extracted; a single file is downloaded then moved into streaming assets.
        /// When checkProgressDict is true, NewBundleDownloadProgressDict stops a name from being
        /// fetched twice while it is queued, downloading or complete. On success the name is marked
        /// Complete, the download history is updated and OnComplete fires. Failed archives are
        /// retried with the same progress object; failed single files report OnError.
        /// </summary>
        private void _DownloadBundleByBundleFileInfo(string bundleInfoName, NewBundleProgress newBundleProgress,bool  checkProgressDict = true)
        {
            // No connection or an empty name fails at once through OnError, and the log says which
            // of the two was the cause.
            if(!HttpRequest.IsInternetConnectionAvailable || string.IsNullOrEmpty(bundleInfoName))
            {
                if (newBundleProgress != null && newBundleProgress.OnError != null)
                {
                    newBundleProgress.OnError();
                }
                if (string.IsNullOrEmpty(bundleInfoName))
                {
                    UnityEngine.Debug.Log("why bundleinfo name is null of empty");
                }
                if (!HttpRequest.IsInternetConnectionAvailable)
                {
                    UnityEngine.Debug.Log("InternetConnection Not Available");
                }
                return;
            }

       
            // True for names that do not end in ".bun". Those are treated as single files and
            // looked up by file name; ".bun" names are looked up by bundle name, taking the first
            // row.
            bool isZipFile = !bundleInfoName.EndsWith(".bun");
            BundleInfo bundleInfo = default(BundleInfo);

            // Get BundleInfo
            if (isZipFile)
                bundleInfo = BundleInfoDB.Instance.GetBundleInfoByFileName(bundleInfoName);
            else
                bundleInfo = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleInfoName).FirstOrDefault();

            // A negative BundleInfoId is taken to mean no matching row. The progress completes
            // instead of failing, so counters waiting on it still advance.
            if (bundleInfo.BundleInfoId < 0)
            {
                Debug.Log("why null:" + bundleInfoName);
                if (newBundleProgress != null && newBundleProgress.OnComplete != null)
                {
                    newBundleProgress.OnComplete();
                }
                
                return;
            }

            // A new name gets a fresh entry. An existing name is fetched again only when its state
            // is Outdated or DownloadError; in any other state the method returns without touching
            // the progress, so this caller's OnComplete is not called for the request.
            if (checkProgressDict)
            {
                lock (_NewBundleDownloadProgressDictLock)
                {
                    if (!NewBundleDownloadProgressDict.ContainsKey(bundleInfoName))
                    {
                        NewBundleDownloadProgressDict.Add(bundleInfoName, new NewBundleDownloadProgress(null, null, null));
                    }
                    else
                    {
                        if (NewBundleDownloadProgressDict[bundleInfoName].DownloadState == NewBundleDownloadProgress.BundleDownloadState.Outdated ||
                            NewBundleDownloadProgressDict[bundleInfoName].DownloadState == NewBundleDownloadProgress.BundleDownloadState.DownloadError)
                        {

                        }
                        else
                        {
                            return;
                        }
                    }
                }

            }
            

            StringBuilder fullUrlSb = new StringBuilder();
            // The base path depends on the load location. The application's major and minor
            // version and the current version hash are then appended, giving base + "3.1/" + hash
            // + "/" for version 3.1.
            string urlHeader = "http://bundles.example/omg/sources/";

            if (HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenPublic)
            {
                urlHeader = "http://bundles.example/omg/bundles/";
            }
            else
            {
                urlHeader = "http://acp.example:10001/Download/omg/bundles/";
            }

            int outDatedVersion = ApplicationDetails.CurrentDetails.GetApplicationVersion()[0];
            urlHeader += String.Format("{0}.{1}/", outDatedVersion ,ApplicationDetails.CurrentDetails.GetApplicationVersion()[1]);
            urlHeader += _pbus.nbus.VersionHash + "/";

            // A null progress is replaced so that the completion paths below can assign handlers
            // to it and invoke them.
            if (newBundleProgress == null)
            {
                newBundleProgress = new NewBundleProgress();
            }


            // Names containing "bundle_info" are not fetched. The pending record is removed and
            // the history is updated, either for the single file itself or for every file of that
            // bundle name, and the progress completes at once.
            if (bundleInfoName.Contains("bundle_info"))
            {
                if (isZipFile)
                {
                    // initial bundle
                    UserBundleDownloadInfoController.Instance.RemoveRecord(bundleInfoName);
                    // Save history
                    _pbus.nbus.SaveToHistory(bundleInfo.FileName, bundleInfo.FileMd5,true);
                    

                }
                else
                {
                    // tags
                    UserBundleDownloadInfoController.Instance.RemoveRecord(bundleInfoName);
                    var tags = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleInfoName);

                    for (int i = 0; i < tags.Count; i++)
                    {
                        var info = tags[i];
                        _pbus.nbus.SaveToHistory(info.FileName, info.FileMd5, false);
                    }

                }

                newBundleProgress.OnComplete();
                return;
            }


            HTTPRequestFileDownloader fullURI = null;
            if (isZipFile)
            {
                // download single file
                string folderName = string.Empty;
                // Asset bundle files are sorted into folders by name prefix: Furniture,
                // DisplayGraphic, Wallpaper, FloorTile, Shop, and Props for Accessories, Cosmetic
                // and Magazine. An unmatched prefix leaves the folder empty. On the public load
                // location the folder is replaced by GameController.FurnitureDownloadPath.
                if (bundleInfoName.EndsWith(".assetbundle"))
                {
                   if(bundleInfoName.StartsWith("Furniture"))
                    {
                        folderName = "Furniture";
                    }
                        else if(bundleInfoName.StartsWith("DisplayGraphic"))
                    {
                        folderName = "DisplayGraphic";
                    }
                        else if(bundleInfoName.StartsWith("Wallpaper"))
                    {
                        folderName = "Wallpaper";
                    }
                    else if (bundleInfoName.StartsWith("Accessories") || bundleInfoName.StartsWith("Cosmetic") || bundleInfoName.StartsWith("Magazine"))
                    {
                        folderName = "Props";
                    }
                    else if (bundleInfoName.StartsWith("FloorTile"))
                    {
                        folderName = "FloorTile";
                    }
                    else if (bundleInfoName.StartsWith("Shop"))
                    {
                        folderName = "Shop";
                    }
                    if (HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenPublic)
                    {
                        urlHeader = "http://bundles.example/omg/AssetBundles/";
                        folderName = GameController.Instance.FurnitureDownloadPath;
                    }
                    else
                    {
                        urlHeader = "http://acp.example:10001/Projects/OurMallGame/OurMallGame/";
                    }
                    urlHeader = string.Format("{0}{1}/", urlHeader, folderName);
                }
                else
                {
                    // Other single files use the sources base on the public location. Elsewhere,
                    // names containing "Occasions" or "RewardDealSet" use the project root, and
                    // all other names use its StreamingAssets folder.
                    if (HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenPublic)
                    {
                        urlHeader = "http://bundles.example/omg/sources/";
                    }else if(bundleInfoName.Contains("Occasions")|| bundleInfoName.Contains("RewardDealSet"))
                    {
                        urlHeader = "http://acp.example:10001/Projects/OurMallGame/OurMallGame/";
                    }
                    else
                    {
                        urlHeader = "http://acp.example:10001/Projects/OurMallGame/OurMallGame/StreamingAssets/";
                    }
                }

                urlHeader = string.Format("{0}{1}", urlHeader, bundleInfoName);
                // Files land in TemporaryPath/<version hash>/<name>. CreateDirectory does nothing
                // when the folder already exists, so no existence test is needed.
                string downloadPath = StoragePath.Instance.TemporaryPath + "/" + _pbus.nbus.VersionHash + "/" + bundleInfoName;
                // Ensure that folder is created
                string directory = Path.GetDirectoryName(downloadPath);

                Directory.CreateDirectory(directory);

                // On success the file is moved into streaming assets and marked Complete, then
                // recorded in the history as a single file. The progress then completes and the
                // file size is logged. On failure only OnError is raised, and single files are not
                // retried here.
                fullURI = _pbus.nbus.DownloadFile(urlHeader, downloadPath, success =>
                {
                    if (success)
                    {
                        // copy the file from temporary folder to streaming asset 
                        CopyFileDirectly(bundleInfoName, downloadPath);

                        lock (_NewBundleDownloadProgressDictLock)
                        {
                            NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Complete;
                        }

                        _pbus.nbus.SaveToHistory(bundleInfoName, bundleInfo.FileMd5, true);

                        if (newBundleProgress.OnComplete != null)
                        {
                            newBundleProgress.OnComplete();
                        }

                        StatisticsService stateService;
                        if (Cirrious.CrossCore.Mvx.TryResolve<StatisticsService>(out stateService))
                        {
                            stateService.LogDownloadBundleComplete(bundleInfoName, bundleInfo.FileSize);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.Log("not success!!");
                        if (newBundleProgress.OnError != null)
                        {
                            newBundleProgress.OnError();
                        }
                    }
                });

                // Logs the start of the download, with the file size, before the transfer begins.
                fullURI.OnBeforeStart += (IFileDownloader theObj)  =>
                {
                    StatisticsService stateService;
                    if (Cirrious.CrossCore.Mvx.TryResolve<StatisticsService>(out stateService))
                    {
                        stateService.LogStartDownloadBundle(bundleInfoName, bundleInfo.FileSize);
                    }
                };
            }
            else
            {
                // full url = bundle url + version number + bundle file name
                string downloadPath = StoragePath.Instance.TemporaryPath + "/" + _pbus.nbus.VersionHash + "/" + bundleInfoName;
                string directory = Path.GetDirectoryName(downloadPath);



                Directory.CreateDirectory(directory);

                // The archive is downloaded to the temporary path and extracted into the streaming
                // assets folder.
                fullURI = _pbus.nbus.DownloadAndExtractFiles(urlHeader + bundleInfoName, downloadPath, StoragePath.Instance.StreamingAssetsPath, success =>
                {

                    if (success)
                    {

                        lock (_NewBundleDownloadProgressDictLock)
                        {
                            NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Complete;
                        }
                        

                        // After extraction, the pending record is removed and every file row of
                        // this bundle name is saved to the history, so later tag and file checks
                        // see those files as downloaded.
                        UserBundleDownloadInfoController.Instance.RemoveRecord(bundleInfoName);
                        // Save history
                        var innerInfos = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleInfoName).ToList();

                        for (int i = 0; i < innerInfos.Count; i++)
                        {
                            var info = innerInfos[i];
                            _pbus.nbus.SaveToHistory(info.FileName, info.FileMd5,false);
                        }

                        if (newBundleProgress.OnComplete != null)
                        {
                            newBundleProgress.OnComplete();
                        }

                        StatisticsService stateService;
                        if (Cirrious.CrossCore.Mvx.TryResolve<StatisticsService>(out stateService))
                        {
                            stateService.LogDownloadBundleComplete(bundleInfoName, bundleInfo.FileSize);
                        }
                    }
                    else
                    {
                        // RetryCount lives on the progress object, so all names sharing that
                        // object share one retry budget. Counting from 0, a retry happens while
                        // the count is at most 100, which allows 101 retries in total before
                        // OnError is raised. The entry is removed first so that the recursive call
                        // registers the name again instead of returning early.
                        lock (_NewBundleDownloadProgressDictLock)
                        {
                            var model = NewBundleDownloadProgressDict[bundleInfoName];

                            NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.DownloadError;


                            if (newBundleProgress.RetryCount > 100)
                            {
                                if (newBundleProgress.OnError != null)
                                {
                                    newBundleProgress.OnError();
                                }
                            }
                            else
                            {
                                newBundleProgress.RetryCount++;
                                NewBundleDownloadProgressDict.Remove(bundleInfoName);
                                EvdaFenCrashReporter.Instance.LogBreadCrumbs("Download fail , call DownloadBundle , tag:" + bundleInfoName);
                                _DownloadBundleByBundleFileInfo(bundleInfoName, newBundleProgress);
                            }

                        }
                    }

                });
                // Archives log BundleSize at start, whereas single files log FileSize.
                if (fullURI != null)
                { //Assign event handlers
                    fullURI.OnBeforeStart += (IFileDownloader theObj) => {
                        StatisticsService stateService;
                        if (Cirrious.CrossCore.Mvx.TryResolve<StatisticsService>(out stateService))
                        {
                            stateService.LogStartDownloadBundle(bundleInfoName, bundleInfo.BundleSize);
                        }
                    };
                }
            }

            // No downloader was created, and this is reported as a failure.
            if (fullURI == null)
            {
                if (newBundleProgress.OnError != null)
                {
                    newBundleProgress.OnError();
                }
                
                return;
            }
            fullURI.OnComplete += (IFileDownloader theObj) => {
            };
            // A downloader error marks the entry DownloadError, when the entry exists, so that a
            // later request for the name can retry it, then raises OnError.
            fullURI.OnError += (IFileDownloader theObj, Exception ex) => {
                Debug.LogError(ex.Message);
                lock (_NewBundleDownloadProgressDictLock)
                {
                    if (NewBundleDownloadProgressDict.ContainsKey(bundleInfoName))
                    {
                        NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.DownloadError;
                    }
                }
                
                if (newBundleProgress.OnError != null)
                {
                    newBundleProgress.OnError();
                }                
            };

            // Mirrors the downloader's progress into the entry. Any progress above 0 means
            // Downloading; 0 means Queued.
            fullURI.OnProgressChanged += (IFileDownloader theObj) => {
                lock (_NewBundleDownloadProgressDictLock)
                {
                    NewBundleDownloadProgressDict[bundleInfoName].progress = (theObj.Progress);


                    if (theObj.Progress > 0)
                    {
                        NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Downloading;
                    }
                    else
                    {
                        NewBundleDownloadProgressDict[bundleInfoName].DownloadState = NewBundleDownloadProgress.BundleDownloadState.Queued;
                    }
                }
            };
        }

        /// <summary>
        /// The newer path requests the "level-N" tag with a fresh progress object and no handlers.
        /// The older path runs on STP and skips levels already cached as well as tags the service
        /// does not know. A missing bundle is then downloaded with error handlers and a completion
        /// handler that fills the cache; a bundle that already exists is just cached.
        /// </summary>
        private void _downloadLevelBundle(int lvl)
        {
            if (UseNewBundleUpdateService)
            {
                string bundleTag = string.Format("level-{0}", lvl);
                DownloadBundleByTag(bundleTag, new NewBundleProgress(), lvl);
            }
            else
            {
                STP.QueueWorkItem((() =>
                {

                    lock (ILBDDLock)
                    {
                        if (IsLevelBundleDownloadedDict.ContainsKey(lvl))
                        {
                            return;
                        }
                    }
                    string bundleTag = string.Format("level-{0}", lvl);

                    if (!AllBundleTags.Contains(bundleTag))
                        return;
                    if (!IsBundleExist(bundleTag))
                    {
                        StartDownloadBundle(bundleTag);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnStart += ((IStateAndProgress progress) =>
                        {

                        });

                        // Three error handlers: one logs the details, one forwards to
                        // OnDownloadBundleErrorCallback, and RetryDownloadBundle reactivates
                        // background downloading.
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnBundleError;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;

                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnComplete += ((IStateAndProgress progress) =>
                        {
                            if (progress.State == ProgressState.Complete)
                            {
                                if (progress.State == ProgressState.Complete)
                                {
                                    UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                                    {
                                        // Runs on the main thread and only raises
                                        // CurrentBundleLevel: it stays 12 when level 10 completes.
                                        if (GameController.UserDataService.UserStatLogger.CurrentBundleLevel < lvl)
                                        {
                                            GameController.UserDataService.UserStatLogger.CurrentBundleLevel = lvl;
                                        }

                                        lock (ILBDDLock)
                                        {
                                            if (!IsLevelBundleDownloadedDict.ContainsKey(lvl))
                                            {
                                                IsLevelBundleDownloadedDict.Add(lvl, true);
                                            }
                                        }




                                    });



                                }

                            }
                        });



                        // Records the tag as downloading and tracks its progress in ProgressList.
                        _recordDownloadBundle(bundleTag);

                    }
                    else
                    {
                        lock (ILBDDLock)
                        {
                            if (!IsLevelBundleDownloadedDict.ContainsKey(lvl))
                            {
                                IsLevelBundleDownloadedDict.Add(lvl, true);
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Queued on STP without a mode check. For each future contest, the background, texture and
        /// thumbnail tags that the service knows and that are missing are downloaded with error and
        /// retry handlers, then recorded.
        /// </summary>
        private void _downloadAllFurtureContests()
        {

            STP.QueueWorkItem((() =>
            {
                var allContests = GameController.ContestService.GetAllFurtureContestsList();

                foreach (var contest in allContests)
                {
                    var bgTag = String.Format(ContestBgTag, contest.ContestId);

                    if (AllBundleTags.Contains(bgTag) && !IsBundleExist(bgTag))
                    {
                        StartDownloadBundle(bgTag);
                        _pbus.GetBundleDownloadProgress(new string[] { bgTag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bgTag }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(bgTag);
                    }

                    var contestAssetTag = String.Format(ContestAssetTag, contest.ContestId);

                    if (AllBundleTags.Contains(contestAssetTag) && !IsBundleExist(contestAssetTag))
                    {
                        StartDownloadBundle(contestAssetTag);
                        _pbus.GetBundleDownloadProgress(new string[] { contestAssetTag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { contestAssetTag }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(contestAssetTag);
                    }

                    var contestAssetThumbnailTag = String.Format(ContestAssetThumbnailTag, contest.ContestId);

                    if (AllBundleTags.Contains(contestAssetThumbnailTag) && !IsBundleExist(contestAssetThumbnailTag))
                    {
                        StartDownloadBundle(contestAssetThumbnailTag);
                        _pbus.GetBundleDownloadProgress(new string[] { contestAssetThumbnailTag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { contestAssetThumbnailTag }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(contestAssetThumbnailTag);
                    }
                }
            }));
        }

        /// <summary>
        /// Direct entry into _downloadContest for a single contest id.
        /// </summary>
        public void CheatDownloadContest(int contestId)
        {
            _downloadContest(contestId);
        }

        /// <summary>
        /// On the newer path, each of the three contest tags is downloaded when it is missing from
        /// the history, and DownloadBundleByTag is told not to check again. On the older path, the
        /// same tags are queued on STP when the service knows them and they are missing.
        /// </summary>
        private void _downloadContest(int contestId)
        {
            if (UseNewBundleUpdateService) {
                string bundleTag = string.Format(ContestBgTag, contestId);
                if (!_pbus.nbus.IsBundleDownloadedByTag(bundleTag)) {
                    DownloadBundleByTag(bundleTag, new NewBundleProgress(), 0, false ,false);
                }

                bundleTag = string.Format(ContestAssetTag, contestId);
                if (!_pbus.nbus.IsBundleDownloadedByTag(bundleTag)) {
                    DownloadBundleByTag(bundleTag, new NewBundleProgress(), 0, false, false);
                }

                bundleTag = string.Format(ContestAssetThumbnailTag, contestId);
                if (!_pbus.nbus.IsBundleDownloadedByTag(bundleTag)) {
                    DownloadBundleByTag(bundleTag, new NewBundleProgress(), 0, false, false);
                }
            }else
            {
                STP.QueueWorkItem((() =>
                {
                    string bundleTag = String.Format(ContestBgTag, contestId);

                    if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                    {
                        StartDownloadBundle(bundleTag);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;

                        _recordDownloadBundle(bundleTag);
                    }

                    bundleTag = String.Format(ContestAssetTag, contestId);

                    if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                    {
                        StartDownloadBundle(bundleTag);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;
                        _recordDownloadBundle(bundleTag);
                    }

                    bundleTag = String.Format(ContestAssetThumbnailTag, contestId);

                    if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                    {
                        StartDownloadBundle(bundleTag);
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                        _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;

                        _recordDownloadBundle(bundleTag);
                    }

                }));
            }
        }

        /// <summary>
        /// Every contest returned by GetEnterList(-1) is downloaded, with no limit.
        /// </summary>
        private void _downloadEnterableContests()
        {
            var enterableContests = GameController.ContestService.GetEnterList(-1 );

            for (int index = 0; index < enterableContests.Count; index++)
            {
                var con = enterableContests[index];
                _downloadContest(con.ContestId);
            }
        }

    

        /// <summary>
        /// The ACP load location replaces downloadLimit with 10, whatever the caller passed; a
        /// limit of 0 or below means no cap. Contests are taken in ascending AverageVotedCount
        /// order. On the newer path every visited contest counts toward the limit; on the older
        /// path only contests where at least one tag was started count.
        /// </summary>
        private void _downloadVotableContests(int downloadLimit = 2)
        {
            // download more from the ACP location
            if (HttpRequest.CurrentLoadLocation == HttpRequest.LoadLocation.EvdaFenACP)
            {
                downloadLimit = 10;
            }
            if (UseNewBundleUpdateService) {
                // download the most popular first
                var sortedVoteList = GameController.ContestService.GetVoteList();
                sortedVoteList = sortedVoteList.OrderBy(x => x.AverageVotedCount).ToList();
                int downloadedContestCount = 0;

                for (int index = 0; index < sortedVoteList.Count; index++)
                {
                    var con = sortedVoteList[index];
                    _downloadContest(con.ContestId);
                    downloadedContestCount++;
                    if(downloadLimit > 0 && downloadedContestCount >= downloadLimit)
                    {
                        break;
                    }
                }
            }else
            {
                STP.QueueWorkItem((() =>
                {
                    // download the most popular first
                    var sortedVoteList = GameController.ContestService.GetVoteList().OrderBy(x => x.AverageVotedCount);
                    int count = 0;

                    for (int index = 0; index < sortedVoteList.Count(); index++)
                    {
                        var con = sortedVoteList.ElementAt(index);

                        bool needDownload = false;

                        string bundleTag = String.Format(ContestBgTag, con.ContestId);

                        if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                        {
                            StartDownloadBundle(bundleTag);
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;

                            _recordDownloadBundle(bundleTag);
                            needDownload = true;
                        }

                        bundleTag = String.Format(ContestAssetTag, con.ContestId);

                        if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                        {
                            StartDownloadBundle(bundleTag);
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;

                            _recordDownloadBundle(bundleTag);
                            needDownload = true;
                        }

                        bundleTag = String.Format(ContestAssetThumbnailTag, con.ContestId);

                        if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                        {
                            StartDownloadBundle(bundleTag);
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;

                            _recordDownloadBundle(bundleTag);
                            needDownload = true;
                        }

                        if (needDownload)
                        {
                            count++;
                        }

                        if (downloadLimit > 0 && count >= downloadLimit)
                        {
                            break;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Passes 500 as the cap, which the ACP load location still replaces with 10.
        /// </summary>
        public void DownloadAllVotableContests()
        {
            _downloadVotableContests(500);
        }

        public void DownloadAllEnterableContests()
        {
            _downloadEnterableContests();
        }

        public void DownloadAllFurtureContests()
        {
            _downloadAllFurtureContests();
        }

        /// <summary>
        /// Caps the finished-contest pass at 1000 contests.
        /// </summary>
        public void DownloadAllFinishedContestItems()
        {
            _downloadFinishedContestAssets(1000);
        }
        /// <summary>
        /// Queued on STP. For each of the three contest tags that the service knows and that are
        /// missing, completion, error and retry handlers are attached before the download is
        /// requested.
        /// </summary>
        public void DownloadContestItem(int contestId)
        {
            STP.QueueWorkItem((() =>
            {
                int count = 0;
                bool needDownload = false;
                string bundleTag = String.Format(ContestBgTag, contestId);

                if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                {
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnComplete += OnDownloadBundleCompleteCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;

                    StartDownloadBundle(bundleTag);

                    _recordDownloadBundle(bundleTag);
                }

                bundleTag = String.Format(ContestAssetTag, contestId);

                if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                {
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnComplete += OnDownloadBundleCompleteCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;
                   
                    StartDownloadBundle(bundleTag);
                    _recordDownloadBundle(bundleTag);
                    needDownload = true;
                }

                bundleTag = String.Format(ContestAssetThumbnailTag, contestId);

                if (AllBundleTags.Contains(bundleTag) && !IsBundleExist(bundleTag))
                {
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnComplete += OnDownloadBundleCompleteCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                    _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;

                    StartDownloadBundle(bundleTag);
                    _recordDownloadBundle(bundleTag);
                    needDownload = true;
                }

                if (needDownload)
                {
                    count++;
                }
            }));
        }

        /// <summary>
        /// Queues one STP work item per contest from the full cheat list.
        /// </summary>
        public void DownloadAllContestItems()
        {
            var contests = GameController.ContestService.GetCheatAllContestList();

            for (int i = 0; i < contests.Count; i++)
            {
                var contest = contests[i];
                DownloadContestItem(contest.ContestId);
            }
        }

        /// <summary>
        /// Downloads the prize item bundles of finished contests, capped at downloadLimit contests
        /// that need something. The prize item id is RewardGreatValue cast to int. On the newer
        /// path, texture and thumbnail tags are fetched when missing from the history or when the
        /// item's files are absent. On the older path they are fetched when the service knows the
        /// tag and the item's files are absent, regardless of history.
        /// </summary>
        private void _downloadFinishedContestAssets(int downloadLimit = 20)
        {
            var allFinishedContests = new List<Contest>(GameController.ContestService.AllFinishContestList);

            int downloadCount = 0;

            if (UseNewBundleUpdateService) {
                for (var index = 0; index < allFinishedContests.Count; index++)
                {
                    var con = allFinishedContests[index];



                    bool needDownload = false;


                    // download contest item
                    string bundleTag = String.Format(ContestAssetTag, con.ContestId);
                    int prizeItemId = (int)con.RewardGreatValue;
                    Item item = GameController.UserDataService.GetItem(prizeItemId);

                    bool itemExist = IsItemExist(item);
                    if (!_pbus.nbus.IsBundleDownloadedByTag(bundleTag) || !itemExist)
                    {
                        DownloadBundleByTag(bundleTag, new NewBundleProgress(), 0, false, false);

                        needDownload = true;
                    }

                    bundleTag = String.Format(ContestAssetThumbnailTag, con.ContestId);

                    if (!_pbus.nbus.IsBundleDownloadedByTag(bundleTag) || !itemExist)
                    {
                        DownloadBundleByTag(bundleTag, new NewBundleProgress(), 0, false, false);
                        needDownload = true;
                    }

                    if (needDownload)
                    {
                        downloadCount += 1;
                    }

                    // With the default of 20, the loop stops once 20 contests have needed
                    // something, even if later contests also lack assets.
                    if (downloadCount >= downloadLimit)
                    {
                        break;
                    }
                }
            }else
            {
                STP.QueueWorkItem((() =>
                {
                    for (var index = 0; index < allFinishedContests.Count; index++)
                    {
                        var con = allFinishedContests[index];



                        bool needDownload = false;

                        // download contest item
                        string bundleTag = String.Format(ContestAssetTag, con.ContestId);
                        int prizeItemId = (int)con.RewardGreatValue;
                        Item item = GameController.UserDataService.GetItem(prizeItemId);

                        bool itemExist = IsItemExist(item);
                        if (AllBundleTags.Contains(bundleTag) && !itemExist)
                        {
                            StartDownloadBundle(bundleTag);
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;
                            _recordDownloadBundle(bundleTag);

                            needDownload = true;
                        }

                        bundleTag = String.Format(ContestAssetThumbnailTag, con.ContestId);

                        if (AllBundleTags.Contains(bundleTag) && !itemExist)
                        {
                            StartDownloadBundle(bundleTag);
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;
                            _recordDownloadBundle(bundleTag);
                            needDownload = true;
                        }

                        if (needDownload)
                        {
                            downloadCount++;
                        }

                        if (downloadCount >= downloadLimit)
                        {
                            break;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Logs a fixed line and does nothing else.
        /// </summary>
        public void DownloadComplete(IStateAndProgress progress)
        {
            Debug.Log("download complete");
        }

        /// <summary>
        /// A finished contest counts as joined when it appears in JoinedFinishContest, in which
        /// case that entry is used, or when the user has unlocked its prize item. The newer path
        /// requests the texture and thumbnail tags of each such contest with a history check and no
        /// cap. The older path requests them when the tag is known and the prize item files are
        /// missing.
        /// </summary>
        private void _downloadJoinedFinishContestAssets()
        {
            var allFinishedContests = new List<Contest>(GameController.ContestService.AllFinishContestList);

            // get all the contest that user has ever join to download
            if (UseNewBundleUpdateService) {
                var joinedFinishedContest = GameController.ContestService.JoinedFinishContest;

                List<Contest> joinedContest = new List<Contest>();

                for (var index = 0; index < allFinishedContests.Count; index++)
                {
                    var contest = allFinishedContests[index];

                    var jContest = joinedFinishedContest.Where(x => x.ContestId == contest.ContestId).FirstOrDefault();

                    if (jContest != null)
                    {
                        joinedContest.Add(jContest);
                    }
                    else
                    {
                        int prizeItemId = (int)contest.RewardGreatValue;

                        if (GameController.UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), prizeItemId))
                        {
                            joinedContest.Add(contest);
                        }
                    }
                }

                for (var index = 0; index < joinedContest.Count; index++)
                {
                    var con = joinedContest[index];
                    int prizeItemId = (int)con.RewardGreatValue;
                    Item item = GameController.UserDataService.GetItem(prizeItemId);

                    bool itemExist = IsItemExist(item);

                    string bundleTag = String.Format(ContestAssetTag, con.ContestId);

                    DownloadBundleByTag(bundleTag, new NewBundleProgress(), 0, false, true);


                    bundleTag = String.Format(ContestAssetThumbnailTag, con.ContestId);

                    DownloadBundleByTag(bundleTag, new NewBundleProgress(), 0, false, true);
                }
            }else
            {
                STP.QueueWorkItem((() =>
                {
                    // get all the contest that user has ever join to download
                    var joinedFinishedContest = GameController.ContestService.JoinedFinishContest;

                    List<Contest> joinedContest = new List<Contest>();

                    for (var index = 0; index < allFinishedContests.Count; index++)
                    {
                        var contest = allFinishedContests[index];

                        var jContest = joinedFinishedContest.Where(x => x.ContestId == contest.ContestId).FirstOrDefault();

                        if (jContest != null)
                        {
                            joinedContest.Add(jContest);
                        }
                        else
                        {
                            int prizeItemId = (int)contest.RewardGreatValue;

                            if (GameController.UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), prizeItemId))
                            {
                                joinedContest.Add(contest);
                            }
                        }
                    }

                    for (var index = 0; index < joinedContest.Count; index++)
                    {
                        var con = joinedContest[index];



                        // download contest item
                        int prizeItemId = (int)con.RewardGreatValue;
                        Item item = GameController.UserDataService.GetItem(prizeItemId);

                        bool itemExist = IsItemExist(item);
                        string bundleTag = String.Format(ContestAssetTag, con.ContestId);
                        if (AllBundleTags.Contains(bundleTag) && !itemExist)
                        {
                            StartDownloadBundle(bundleTag);
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;
                            _recordDownloadBundle(bundleTag);
                        }

                        bundleTag = String.Format(ContestAssetThumbnailTag, con.ContestId);

                        if (AllBundleTags.Contains(bundleTag) && !itemExist)
                        {
                            StartDownloadBundle(bundleTag);
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += OnDownloadBundleErrorCallback;
                            _pbus.GetBundleDownloadProgress(new string[] { bundleTag }).OnError += RetryDownloadBundle;
                            _recordDownloadBundle(bundleTag);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Adds the tag once to UserStatLogger.DownloadingBundles and writes the list back; nothing
        /// is added when the list is null. The tag's progress is added to ProgressList when it
        /// starts and removed when it completes, in both cases unless the state is Error.
        /// ProgressList feeds the older-path GetDownloadProgress.
        /// </summary>
        private void _recordDownloadBundle(string tag)
        {
            ArrayList downloadingBundles = GameController.UserDataService.UserStatLogger.DownloadingBundles;


            if (downloadingBundles != null)
            {
                if (!downloadingBundles.Contains(tag))
                {
                    downloadingBundles.Add(tag);
                }
            }

            GameController.UserDataService.UserStatLogger.DownloadingBundles = downloadingBundles;

            _pbus.GetBundleDownloadProgress(new string[] { tag }).OnStart += (IStateAndProgress progress) =>
            {
                if (progress.State != ProgressState.Error)
                {
                    ProgressList.Add(_pbus.GetBundleDownloadProgress(new string[] { tag }));
                }

            };

            _pbus.GetBundleDownloadProgress(new string[] { tag }).OnComplete += (IStateAndProgress progress) =>
            {
                if (progress.State != ProgressState.Error)
                {
                    // The removal finds the entry only if GetBundleDownloadProgress returns an
                    // equal object for the same tag.
                    ProgressList.Remove(_pbus.GetBundleDownloadProgress(new string[] { tag }));
                }
            };
        }

        /// <summary>
        /// The newer path scans levels from 4 upward and returns the last level of the unbroken
        /// downloaded run, remembered in _lowestNotDownloadedLevel. For example, 4 and 5 downloaded
        /// with 6 missing gives 5, and a missing level 4 returns the stored value, initially 4. The
        /// older path returns the highest cached level, at least 3, plus one: a cache of {5, 9}
        /// gives 10 and an empty cache gives 4.
        /// </summary>
        public int GetLowestNotDownloadedLevelBundle()
        {
            int lvl = 3;
            if (UseNewBundleUpdateService) {
                for (int i = 4; i <= 999; i++)
                {
                    if(!IsLevelBundleDownloaded(i))
                    {
                        return _lowestNotDownloadedLevel;
                    }else
                    {
                        _lowestNotDownloadedLevel = i;
                    }
                }

                return _lowestNotDownloadedLevel;

            }else
            {
                List<int> lstDownloadedLevelbundle = null;

                lock (ILBDDLock)
                {
                    lstDownloadedLevelbundle = IsLevelBundleDownloadedDict.Keys.ToList();
                }

                for (int i = 0; i < lstDownloadedLevelbundle.Count; i++)
                {
                    int downloadedLevel = lstDownloadedLevelbundle[i];

                    if (downloadedLevel > lvl)
                    {
                        lvl = downloadedLevel;
                    }
                }

                return lvl + 1;
            }
        }

        /// <summary>
        /// Levels known to be downloaded. Both paths share it, guarded by ILBDDLock.
        /// </summary>
        Dictionary<int ,bool> IsLevelBundleDownloadedDict = new  Dictionary<int, bool>();

        object ILBDDLock = new object();

        /// <summary>
        /// The last known end of the downloaded level run on the newer path; it persists between
        /// calls.
        /// </summary>
        int _lowestNotDownloadedLevel = 4;

        /// <summary>
        /// Newer-path positive cache, read and written without a lock.
        /// </summary>
        List<int> _LevelBundleDownloaded = new List<int>();


        /// <summary>
        /// Is the level < 4 , then the bundle is downloaded because it is source bundle
        /// </summary>
        /// <param name="level"></param>
        public bool IsLevelBundleDownloaded(int level)
        {
            // Levels below 4 always count as downloaded. The newer path checks the local cache,
            // then the history for "level-N"; a hit fills both caches and raises
            // CurrentBundleLevel if it is lower. The older path consults only the shared
            // dictionary, so a level counts as downloaded once a completion handler or an
            // existence check has recorded it.
            if (UseNewBundleUpdateService)
            {
                if (level < 4)
                {
                    return true;
                }

                if (_LevelBundleDownloaded.Contains(level))
                {
                    return true;
                }

                string bundleTag = string.Format("level-{0}", level);

                bool isDownloaded = _pbus.nbus.IsBundleDownloadedByTag(bundleTag);

                if (isDownloaded)
                {
                    _LevelBundleDownloaded.Add(level);

                    lock (ILBDDLock)
                    {
                        if (!IsLevelBundleDownloadedDict.ContainsKey(level))
                        {
                            IsLevelBundleDownloadedDict.Add(level, true);
                        }
                    }

                    if (GameController.UserDataService.UserStatLogger.CurrentBundleLevel < level)
                    {
                        GameController.UserDataService.UserStatLogger.CurrentBundleLevel = level;
                    }
                }

                   

                return isDownloaded;
            }else
            {
                if (level < 4)
                {
                    return true;
                }
                lock (ILBDDLock)
                {
                    if (IsLevelBundleDownloadedDict.ContainsKey(level))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Check is a file downloaded , use for serviceCenter image file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool IsFileDownloaded(string fileName)
        {
            // Null or empty names count as not downloaded; other names are looked up in the
            // history by file name.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            return _pbus.nbus.IsBundleDownloadedByFileName(fileName);
        }

        /// <summary>
        /// Items, furniture and boutiques are all judged by the level bundle of the given level.
        /// </summary>
        public bool IsItemDownloaded(int level)
        {
            return IsLevelBundleDownloaded(level);
        }

        public bool IsFurnitureDownloaded(int level)
        {
            return IsLevelBundleDownloaded(level);
        }

        public bool IsBoutiqueDownloaded(int level)
        {
            return IsLevelBundleDownloaded(level);
        }

        /// <summary>
        /// Assigned by callers and attached as progress handlers on the older path.
        /// OnRecoveryDownloadBundleErrorCallback receives the errors of the check-and-download
        /// progress.
        /// </summary>
        public System.Action<IStateAndProgress> OnDownloadBundleCompleteCallback { get; set; }
        public System.Action<IStateAndProgress> OnDownloadBundleErrorCallback { get; set; }
        public System.Action<IStateAndProgress> OnRecoveryDownloadBundleErrorCallback { get; set; }

        /// <summary>
        /// On an Error state, background downloading is reactivated at most 20 times per instance,
        /// because RetryCount is shared by every tag. Errors after that are ignored.
        /// </summary>
        public void RetryDownloadBundle(IStateAndProgress progress)
        {
            if (progress.State == ProgressState.Error)
            {
                if (RetryCount < 20)
                {
                    _pbus.ActivateBackgroundDownload();
                    RetryCount++;
                }
            }
        }

        public int RetryCount = 0;

        /// <summary>
        /// Holds the last progress object created by the older CheckAndDownloadBundles.
        /// </summary>
        EvdaFen.WebService.BundleDownloadProgress BackupRestoreProgress;

        /// <summary>
        /// Counts up from 4 while levels are downloaded and stops at the first gap or at 80. Levels
        /// 4, 5 and 6 present with 7 missing gives 6; none present gives 3.
        /// </summary>
        public int CurrentBundleLevel()
        {
            int lvl = 3;

            for (int i = lvl + 1; i <= 80; i++)
            {
                if (IsLevelBundleDownloaded(i))
                {
                    lvl = i;
                }
                else
                {
                    break;
                }
            }

            return lvl;
        }

        /// <summary>
        /// Contest downloads start only from user level 4. The vote list uses the default cap of 2,
        /// or 10 on the ACP load location.
        /// </summary>
        public void EnterGameDownloadContests(int userLevel)
        {
            if (userLevel >= 4)
            {
                _downloadEnterableContests();
                
                _downloadVotableContests();

                _downloadJoinedFinishContestAssets();

                _downloadFinishedContestAssets();
            }

        }

        /// <summary>
        /// Collects what a profile needs: the package file of each worn efa item, the face and body
        /// animation paths unless empty or "none", and an optional background. The newer path
        /// passes the distinct names to DownloadMssingFileByNameList and returns how many there
        /// are, including ones already present. The older path turns only files the service lacks
        /// into tags, downloads them and stores the progress on dialogCharacter; it returns the tag
        /// count, duplicates included, and callback is not used.
        /// </summary>
        public int CheckUserProfileAssetDownload(DialogCharacter dialogCharacter,UserProfile userProfile, string backgroundPath = "", System.Action callback = null)
        {
            List<string> bundleTags = new List<string>();
            List<string> bundleFileNames = new List<string>();
            List<string> wearingList = userProfile.wearing_list;
            for (int i = 0; i < wearingList.Count; i++)
            {
                // find and download all item that user is wearing
                var itemId = wearingList[i];
                // Worn ids are parsed with int.Parse, which throws on non-numeric text.
                var item = GameController.UserDataService.GetItem(int.Parse(itemId));
                if (item.AssetType == "efa")
                {
                    string _keyResult = string.Empty;
                    _keyResult = item.MaterialColorHdPvretc1PackageFileName;

                    if (UseNewBundleUpdateService)
                    {
                        if (!bundleFileNames.Contains(_keyResult))
                        {
                            bundleFileNames.Add(_keyResult);
                        }
                    }
                    else
                    {
                        if (!_pbus.HaveFile(_keyResult))
                        {
                            _keyResult = Path.GetFileName(_keyResult);
                            bundleTags.AddRange(_pbus.GetTags(_keyResult));
                        }
                    }

                        
                }
            }

            if (!string.IsNullOrEmpty(userProfile.face_animation_asset_path) && !string.Equals(userProfile.face_animation_asset_path, "none")) {

                string _key = userProfile.face_animation_asset_path;

                if (UseNewBundleUpdateService)
                {
                    if (!bundleFileNames.Contains(_key))
                    {
                        bundleFileNames.Add(_key);
                    }
                }
                else
                {
                    if (!_pbus.HaveFile(_key))
                    {
                        _key = Path.GetFileName(userProfile.face_animation_asset_path);
                        bundleTags.AddRange(_pbus.GetTags(_key));
                    }
                }

             
            }
            if (!string.IsNullOrEmpty(userProfile.body_animation_asset_path) && !string.Equals(userProfile.body_animation_asset_path, "none")) {
                string _key = userProfile.body_animation_asset_path;

                if (UseNewBundleUpdateService)
                {
                    if (!bundleFileNames.Contains(_key))
                    {
                        bundleFileNames.Add(_key);
                    }
                }
                else
                {
                    if (!_pbus.HaveFile(_key))
                    {
                        _key = Path.GetFileName(userProfile.body_animation_asset_path);
                        bundleTags.AddRange(_pbus.GetTags(_key));
                    }
                }
            }

            if (!string.IsNullOrEmpty(backgroundPath))
            {
                string _key = backgroundPath;
                if (UseNewBundleUpdateService)
                {
                    if (!bundleFileNames.Contains(_key))
                    {
                        bundleFileNames.Add(_key);
                    }
                }
                else
                {
                    if (!_pbus.HaveFile(_key))
                    {
                        _key = Path.GetFileName(backgroundPath);
                        bundleTags.AddRange(_pbus.GetTags(_key));
                    }
                }
                
            }

            if (bundleTags.Count > 0 && !UseNewBundleUpdateService)
            {
                _pbus.DownloadBundle(bundleTags.ToArray());

                BundleDownloadProgress progress = _pbus.GetBundleDownloadProgress(bundleTags.ToArray());
                dialogCharacter.BundleDownloadProgress = progress;
            }else if(UseNewBundleUpdateService)
            {
                DownloadMssingFileByNameList(bundleFileNames, dialogCharacter, callback);
            }
            if(UseNewBundleUpdateService)
            {
                return bundleFileNames.Count;
            }
            return bundleTags.Count;
        }

        /// <summary>
        /// Filters the names through IsFileDownloaded. If none is missing, the character is marked
        /// complete with progress 1 on the main thread and callback runs. Otherwise each missing
        /// name gets its own progress object; completions count up and set DownloadProgress, so 2
        /// of 4 gives 0.5. The last completion marks the character complete and runs callback on
        /// the main thread, but only when callback is not null.
        /// </summary>
        public void DownloadMssingFileByNameList(List<string> fileList,DialogCharacter charactrer ,System.Action callback)
        {
            List<string> needDownloadList = new List<string>();
            for (int i = 0; i < fileList.Count; i++)
            {
                List<string> files = _pbus.nbus.GetOutdatedBundleZipName(string.Empty, fileList[i]);

                string bundleFileInfo = fileList[i];

                if (!IsFileDownloaded(bundleFileInfo))
                {
                    needDownloadList.Add(bundleFileInfo);
                }
            }
            int downloadCount = 0;

            if (needDownloadList.Count == 0)
            {
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
               {
                   charactrer.IsAllItemsDownloaded = true;

                   charactrer.DownloadProgress = 1;
                   if (callback != null)
                   {
                       callback();
                   }
               });
            }
            else
            {
                for (int i = 0; i < needDownloadList.Count; i++)
                {
                    NewBundleProgress progress = new NewBundleProgress();

                    progress.OnComplete += () =>
                        {
                            downloadCount++;
                            charactrer.DownloadProgress = (float)downloadCount / needDownloadList.Count;

                        if(downloadCount == needDownloadList.Count && callback != null)
                            {

                                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=> {
                                    charactrer.IsAllItemsDownloaded = true;
                                   callback();
                                });
                            }
                    };
                    _DownloadBundleByBundleFileInfo(needDownloadList[i],progress);

                     
                }
            }
        }

    

        /// <summary>
        /// Older-path check that returns the distinct tags still needed. These are missing level
        /// tags from 1 to targetLevel, contest texture and thumbnail tags for the user's contests,
        /// and tags behind unlocked items, furniture, wallpapers and poses whose files the service
        /// lacks. The elapsed time is logged together with the level.
        /// </summary>
        public List<string> CheckTags(int targetLevel)
        {
            Stopwatch watch = new Stopwatch();
            watch.Reset();
            watch.Start();
            bool needDownload = false;
            List<string> TagsToDownload = new List<string>();

            for (int i = 1; i <= targetLevel; i++)
            {
                string _key = string.Format("level-{0}", i);
                if (AllBundleTags.Contains(_key))
                {
                    if (!IsBundleExist(_key))
                    {
                        needDownload = true;
                        TagsToDownload.Add(_key);
                    }
                }
            }

            if (GameController.ContestService != null)
            {
                foreach (int contest in GameController.ContestService.UserContestDictionary.Keys)
                {
                    string key = string.Format(ContestAssetTag, contest);
                    if (AllBundleTags.Contains(key))
                    {
                        if (!IsBundleExist(key))
                        {
                            needDownload = true;
                            TagsToDownload.Add(key);


                        }
                    }
                    key = string.Format(ContestAssetThumbnailTag, contest);
                    if (AllBundleTags.Contains(key))
                    {
                        if (!IsBundleExist(key))
                        {
                            needDownload = true;
                            TagsToDownload.Add(key);
                        }
                    }
                }
            }
            else
            {
                Debug.Log("No contest data!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }



            if (GameController.UserDataService.UserUnlockItemDict != null)
            {
                foreach (var kvp in GameController.UserDataService.UserUnlockItemDict)
                {
                    // Items are looked up by the file-name part of
                    // MaterialColorHdPvretc1PackageFileName. A failure inside the lookup is logged
                    // and that entry is skipped.
                    if (kvp.Value.UnlockType == "item")
                    {
                        try
                        {
                            var item = GameController.UserDataService.GetItem(kvp.Value.UnlockId);
                            if (item.AssetType == "efa")
                            {
                                string fileName = item.TemplatePackageFileName;
                                fileName = Path.GetFileName(fileName);

                                string _keyResult = string.Empty;
                                _keyResult = item.MaterialColorHdPvretc1PackageFileName;

                                _keyResult = Path.GetFileName(_keyResult);

                                if (_pbus.HaveFile(_keyResult))
                                {
                                    continue;
                                }

                                List<string> tags = _pbus.GetTags(_keyResult);
                                TagsToDownload.AddRange(tags);
                            }
                        }
                        catch (Exception e) {
                            Debug.LogException(e);
                        }
                        
                    }
                    else if (kvp.Value.UnlockType == "furniture")
                    {
                        var furniture = GameController.UserDataService.GetFurniture(kvp.Value.UnlockId);
                        string _Key = furniture.StreamingBundleGgl;
                        _Key = furniture.StreamingBundleGgl;

                        if (_pbus.HaveFile(_Key))
                        {

                            continue;
                        }

                        List<string> tags = _pbus.GetTags(_Key);
                        TagsToDownload.AddRange(tags);
                    }
                    else if (kvp.Value.UnlockType == "wallpaper")
                    {
                        var wallpaper = GameController.UserDataService.GetWallpaper(kvp.Value.UnlockId);
                        string _key = wallpaper.StreamingBundleGgl;
                        _key = wallpaper.StreamingBundleGgl;
                        if (_pbus.HaveFile(_key))
                        {
                            continue;
                        }

                        List<string> tags = _pbus.GetTags(_key);
                        TagsToDownload.AddRange(tags);
                    }
                    else if (kvp.Value.UnlockType == "pose")
                    {
                        var pose = GameController.UserDataService.GetPose(kvp.Value.UnlockId);
                        // Pose files are named "animation.<BodyAnimationAssetId>.efa", so id 12
                        // gives "animation.12.efa".
                        string _key = "animation." + pose.BodyAnimationAssetId + ".efa";
                        if (_pbus.HaveFile(_key))
                        {
                            continue;
                        }

                        List<string> tags = _pbus.GetTags(_key);
                        TagsToDownload.AddRange(tags);
                    }

                }
            }
            // Removes duplicates while keeping the order of first occurrence.
            List<string> sortedList = new List<string>();
            foreach (string tag in TagsToDownload)
            {
                if (!sortedList.Contains(tag))
                {
                    sortedList.Add(tag);
                }
            }
            watch.Stop();
            Debug.Log("Check took:" + watch.ElapsedMilliseconds + ":" + targetLevel);

            return sortedList;
        }

        /// <summary>
        /// Checks the bundles the user needs and downloads the missing ones on a background thread.
        /// </summary>
        /// <param name="targetLevel"></param>
        /// <param name="callback"></param>
        public void CheckAndDownloadBundles_Threaded(int targetLevel, Action callback)
        {
            // Logs a statistics event, makes sure GameController is set, then runs
            // CheckAndDownloadBundles on a lowest-priority thread. An exception there is logged,
            // and the callback is not invoked.
            Debug.Log("check and download");
            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogEvent("OMGBUS", "{\"Event\":\"CheckAndDownloadBundles Call\"}");
            Debug.Log("Doing the prefetching!!!!!");

            if (GameController == null)
            {
                GameController = GameController.Instance;
            }


            Debug.Log("Checking and download bundles!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

            ThreadService.StartThread("CheckThread", () =>
            {
                try
                {
                    CheckAndDownloadBundles(targetLevel, callback);
                }
                catch (Exception e)
                {
                    Debug.Log("Exception happened:" + e.Message);
                    Debug.LogException(e);
                }

            }, Amib.Threading.WorkItemPriority.Lowest);
        }
        /// <summary>
        /// Stage counter advanced by CheckAndDownloadBundlesNBUS. A full run advances it 9 times,
        /// matching TotalCheckForBundleTask. It is never reset here, so a second run counts past 9.
        /// </summary>
        public int CurrentCompletedCheckForBundleTask = 0;
        public int TotalCheckForBundleTask = 9;

        /// <summary>
        /// Set true when the newer check starts. It is cleared, and the completion flag set, only
        /// when downloads are about to start.
        /// </summary>
        public bool IsCalculatingOutdatedBundle = false;
        public bool IsCalculatingOutdatedBundleComplate = false;


        /// <summary>
        /// An iterator that CheckAndDownloadBundles drives step by step; it yields the stage count
        /// so the driver can stop between stages. It gathers file names from level tags, unlocked
        /// assets, owned props, recent finished contests and special deals, then subtracts files
        /// already downloaded. The rest are grouped into whole archives or single files, registered
        /// in NewBundleDownloadProgressDict and started with one shared progress. That progress
        /// runs callback on the main thread once every name is downloaded.
        /// </summary>
        public IEnumerator CheckAndDownloadBundlesNBUS(int targetLevel,Action callback)
        {
            bool needDownload = false;
            IsCalculatingOutdatedBundle = true;

            

            // Level bundle
            Dictionary<string, int> TagsToDownloadWithDownloadLevl = new Dictionary<string, int>();
            List<string> tagsNeedToDownload = new List<string>();
            string bundleTag = string.Empty;
            // Adds tags level-1 through level-targetLevel; a targetLevel of 0 adds none.
            for (int i = 1; i <= targetLevel; i++) {
                bundleTag = string.Format("level-{0}", i);
                
                if(!TagsToDownloadWithDownloadLevl.ContainsKey(bundleTag))
                {
                    TagsToDownloadWithDownloadLevl.Add(bundleTag, i);
                }

                tagsNeedToDownload.Add(bundleTag);      
            }
            
            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            // unlocked item 
            string fullQuery = "select DISTINCT(tags) from bundle_info where ";
           
            List<string> queries = new List<string>();

            string query1 = string.Empty;
            string unlockedItemQuery = string.Empty;
            // Iterates a copy, so changes to the user's unlock dictionary during the loop do not
            // break the enumeration.
            foreach (var kvp in new Dictionary<string, UserUnlockItem>(GameController.UserDataService.UserUnlockItemDict))
            {
                if (kvp.Value.UnlockType == "item")
                {
                    Item itemModel = GameController.UserDataService.GetItem(kvp.Value.UnlockId);
                    if (itemModel != null && itemModel.AssetType == "efa")
                    {
                        queries.Add(string.Format("{0}", itemModel.EfaFileName));
                        queries.Add(string.Format("{0}", itemModel.Thumbnail));

                        unlockedItemQuery += string.Format("'{0}','{1}',", itemModel.EfaFileName, itemModel.Thumbnail);
                    }
                }
                else if (kvp.Value.UnlockType == "furniture")
                {
                    var furniture = GameController.UserDataService.GetFurniture(kvp.Value.UnlockId);

                    if (furniture!= null)
                    {
                        queries.Add(string.Format("{0}", furniture.StreamingBundlePath));
                        queries.Add(string.Format("{0}", furniture.GetThumbnail()));
                        unlockedItemQuery += string.Format("'{0}','{1}',", furniture.StreamingBundlePath, furniture.GetThumbnail());
                    }
                }
                else if (kvp.Value.UnlockType == "wallpaper")
                {
                    var wallpaper= GameController.UserDataService.GetWallpaper(kvp.Value.UnlockId);
                    if (wallpaper != null)
                    {
                        queries.Add(string.Format("{0}", wallpaper.StreamingBundlePath));
                        queries.Add(string.Format("{0}", wallpaper.WallpaperThumbnail));
                        unlockedItemQuery += string.Format("'{0}','{1}',", wallpaper.StreamingBundlePath, wallpaper.WallpaperThumbnail);
                    }
                }
                else if (kvp.Value.UnlockType == "pose")
                {
                    var pose = GameController.UserDataService.GetPose(kvp.Value.UnlockId);
                    if (pose != null)
                    {
                        queries.Add(string.Format("{0}", pose.StreamingAssetPath()));
                        queries.Add(string.Format("{0}", pose.GetThumbnail()));
                        unlockedItemQuery += string.Format("'{0}','{1}',", pose.StreamingAssetPath(), pose.GetThumbnail());
                    }
                }
                else if (kvp.Value.UnlockType == "occasion")
                {
                    // Occasions contribute only their icon, "Occasions/icon/<id>.png".
                    queries.Add(string.Format("Occasions/icon/{0}.png", kvp.Value.UnlockId));
                    unlockedItemQuery += string.Format("'Occasions/icon/{0}.png',", kvp.Value.UnlockId);
                }
                else if(kvp.Value.UnlockType == "expression")
                {
                    var expression = GameController.UserDataService.GetExpression(kvp.Value.UnlockId);
                    if (expression != null)
                    {
                        queries.Add(string.Format("{0}", expression.StreamingAssetPath()));
                        queries.Add(string.Format("{0}", expression.GetThumbnail()));
                        unlockedItemQuery += string.Format("'{0}','{1}',", expression.StreamingAssetPath(), expression.GetThumbnail());
                    }
                }
            }

            // owned props
            string platform = "ggl";
            foreach (var kvp in GameController.Instance.UserDataService.UserAssetDict)
            {
                var product = GameController.Instance.UserDataService.GetProduct(kvp.Key);
                if (product.PropsId > 0)
                {
                    var props = GameController.Instance.UserDataService.GetProps(product.PropsId);
                    if (props != null)
                    {
                        string bundleNameFormat = "{0}." + platform + ".assetbundle";
                        queries.Add(props.Thumbnail);
                        if (!string.IsNullOrEmpty(props.PropsBundleName1))
                        {
                            queries.Add(string.Format(bundleNameFormat, props.PropsBundleName1));
                        }
                        if (!string.IsNullOrEmpty(props.PropsBundleName2))
                        {
                            queries.Add(string.Format(bundleNameFormat, props.PropsBundleName2));
                        }
                        if (!string.IsNullOrEmpty(props.PropsBundleName3))
                        {
                            queries.Add(string.Format(bundleNameFormat, props.PropsBundleName3));
                        }
                        if (!string.IsNullOrEmpty(props.PropsBundleName4))
                        {
                            queries.Add(string.Format(bundleNameFormat, props.PropsBundleName4));
                        }
                    }
                }
            }

            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            List<string> needDownloadBundleInfoNames = new List<string>();
            List<string> downloadedFileNames = new List<string>();

            // Current And Before Contest
            if (GameController.ContestService != null)
            {
                CurrentUpdateStatus = "start check contest";
                if (GameController.ContestService.AllFinishContestList != null)
                {
                    int finishedCheckCount = 0;
                    // Only the last 21 finished contests are checked, walking backwards. With 30
                    // finished this covers indices 29 down to 9; with 10, all of them.
                    if(GameController.ContestService.AllFinishContestList.Count > 21)
                    {
                        finishedCheckCount = 21;
                    }else
                    {
                        finishedCheckCount = GameController.ContestService.AllFinishContestList.Count;
                    }
                    Debug.Log(string.Format("count:{0},GameController.ContestService.AllFinishContestList.Count:{1}",finishedCheckCount, GameController.ContestService.AllFinishContestList.Count));
                    if(GameController.ContestService.AllFinishContestList.Count > 0 )
                    {
                        for (int i = GameController.ContestService.AllFinishContestList.Count - 1; i >= 0 && i >= GameController.ContestService.AllFinishContestList.Count - finishedCheckCount; i--)
                        {
                            var contest = GameController.ContestService.AllFinishContestList[i];
                            bundleTag = string.Format(ContestItemTag, contest.ContestId);
                            tagsNeedToDownload.Add(bundleTag);
                        }
                    }
                }

                CurrentUpdateStatus = "check contest complete";
            }

            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            // Check Special Deal
            CheckAndDownloadSpecialDeal(tagsNeedToDownload);

            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            // Find which file need to be download
            List<string> allFiles = BundleInfoDB.Instance.GetFileNamesByTags(tagsNeedToDownload);

            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            // check all unlocked items
            query1 = unlockedItemQuery;
            // Unlocked asset files are added when the tag-derived list does not already contain
            // them.
            for (int i = 0; i < queries.Count; i++)
            {
                if (!allFiles.Contains(queries[i]))
                {
                    allFiles.Add(string.Format("{0}", queries[i]));
                }
            }

            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            // Names that the user's download records list as already downloaded.
            downloadedFileNames = UserBundleDownloadInfoController.Instance.GetDownloadedFileNameByFileNames();

            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            // With no downloaded names, this block is skipped and needDownloadBundleInfoNames
            // stays empty, so the run reaches the callback branch below without downloading
            // anything.
            if (downloadedFileNames.Count > 0)
            {
                query1 = string.Empty;
                for (int i = 0; i < downloadedFileNames.Count; i++)
                {
                    allFiles.Remove(downloadedFileNames[i]);
                }

                
                // Everything needed is already present, so the callback runs on the main thread
                // and the iterator stops after 7 of the 9 stages.
                if(allFiles.Count == 0)
                {
                    UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                    {
                        callback();
                    });
                    yield break;
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < allFiles.Count; i++)
                {
                    // Single quotes are doubled for the SQL literal, so a'b becomes 'a''b'.
                    sb.AppendFormat("'{0}',", allFiles[i].Replace("'", "''"));
                }

                if (allFiles.Count > 0)
                {
                    // Drops the trailing comma left by the loop.
                    sb.Remove(sb.Length - 1, 1);
                }
                // Selects the bundle names that have rows for the needed files, grouped per bundle
                // and ordered by row count, ascending.
                fullQuery = string.Format("select bundle_name from bundle_info where bundle_name IN ( select distinct( bundle_name ) where file_name IN ({0}) )  group by bundle_name order by count(bundle_name) ", sb);
                needDownloadBundleInfoNames = BundleInfoDB.Instance.GetStringListByQuery(new List<string> { fullQuery });

                List<BundleInfo> fileInfo = BundleInfoDB.Instance.GetBundleInfoListByBundleNames(needDownloadBundleInfoNames);

                // check if all the file in this bundle has downloaded or not
                Dictionary<string, int> bundleInfoAllCount = new Dictionary<string, int>();
                Dictionary<string, int> bundleInfoDownloadedCount = new Dictionary<string, int>();
                Dictionary<string, List<string>> existFileName = new Dictionary<string, List<string>>();

                List<string> outdatedDownloadList = new List<string>();

                // For each bundle name, counts its total rows and how many of its files are still
                // needed, and keeps the needed file names.
                for (int i = 0; i < fileInfo.Count; i++)
                {
                    BundleInfo info = fileInfo[i];
                    if (!bundleInfoAllCount.ContainsKey(info.BundleName))
                    {
                        bundleInfoAllCount.Add(info.BundleName, 0);
                    }
                    bundleInfoAllCount[info.BundleName]++;

                    if (allFiles.Contains(info.FileName))
                    {
                        if (!bundleInfoDownloadedCount.ContainsKey(info.BundleName))
                        {
                            bundleInfoDownloadedCount.Add(info.BundleName, 0);
                        }

                        if (!existFileName.ContainsKey(info.BundleName))
                        {
                            existFileName.Add(info.BundleName, new List<string>());
                        }
                        existFileName[info.BundleName].Add(info.FileName);


                        bundleInfoDownloadedCount[info.BundleName]++;
                    }
                }

                for (int i = 0; i < fileInfo.Count; i++)
                {
                    string bundleName = fileInfo[i].BundleName;
                    if (!bundleInfoDownloadedCount.ContainsKey(bundleName))
                    {
                        continue;
                    }
                    int totalCount = bundleInfoAllCount[bundleName];
                    int existCount = bundleInfoDownloadedCount[bundleName];
                    // Compares the needed files against half the bundle. 6 of 10 needed (6 > 5)
                    // queues the whole archive name; 5 of 10 queues those five file names instead.
                    if (existCount > totalCount * 0.5f)
                    {
                        // download the entire bundle if exist file is greater than 50%
                        if (!outdatedDownloadList.Contains(bundleName))
                        {
                            outdatedDownloadList.Add(bundleName);
                        }
                    }
                    else
                    {
                        // download the individual file if less than 50%

                        for (int j = 0; j < existFileName[bundleName].Count; j++)
                        {
                            if (!outdatedDownloadList.Contains(existFileName[bundleName][j]))
                            {
                                outdatedDownloadList.Add(existFileName[bundleName][j]);
                            }

                        }
                    }
                }

                needDownloadBundleInfoNames = outdatedDownloadList;
            }

            // More than 200 names raises the update message flag.
            if (needDownloadBundleInfoNames.Count > 200)
            {
                GameController.ShowUpdateMessage = true;

            }
            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            // Names already in the dictionary are removed in place, with i stepped back to revisit
            // the shifted element. A name that another request is handling is therefore neither
            // restarted nor waited on. New names are registered as Outdated.
            lock (_NewBundleDownloadProgressDictLock)
            {
                for (int i = 0; i < needDownloadBundleInfoNames.Count; i++)
                {
                    var tempFileName = needDownloadBundleInfoNames[i];
                    if (!NewBundleDownloadProgressDict.ContainsKey(tempFileName))
                    {
                        NewBundleDownloadProgressDict.Add(tempFileName, new NewBundleDownloadProgress(null, null, null) { DownloadState = NewBundleDownloadProgress.BundleDownloadState.Outdated });
                    }else
                    {
                        needDownloadBundleInfoNames.RemoveAt(i);
                        i--;
                    }
                }
            }
            CurrentCompletedCheckForBundleTask++;
            yield return CurrentCompletedCheckForBundleTask;

            if (needDownloadBundleInfoNames.Count == 0)
            {
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    callback();
                });
            }
            else
            {
                IsCalculatingOutdatedBundleComplate = true;
                IsCalculatingOutdatedBundle = false;
                List<string> contestBundleInfoNames = new List<string>();
                // insert all contest to last and feature item download will proceed before it
                for (int i = 0; i < needDownloadBundleInfoNames.Count; i++)
                {
                    var name = needDownloadBundleInfoNames[i];

                    // Names containing "contest" are moved to the end so the other downloads are
                    // requested first.
                    if (name.Contains("contest"))
                    {
                        needDownloadBundleInfoNames.Remove(name);
                        contestBundleInfoNames.Add(name);
                    }
                }

                needDownloadBundleInfoNames.AddRange(contestBundleInfoNames);

                // Snapshot of the names that the completion check waits for.
                List<string> tempNeedDownloadBundleInfoNames = new List<string>(needDownloadBundleInfoNames);

                NewBundleProgress newBundleProgress = new NewBundleProgress();
                newBundleProgress.OnError += OnBundleDownloadError;
                // Each completion rescans every name under the lock. ExcutedCallback ensures the
                // callback is queued only once, even though many downloads complete.
                newBundleProgress.OnComplete += () =>
                {
                    lock (NeedToDownloadBundleNameLock)
                    {
                        bool checkComplete = true;
                        for (int i = 0; i < tempNeedDownloadBundleInfoNames.Count; i++)
                        {
                            if (!_pbus.nbus.IsBundleDownloadedByBundleName( tempNeedDownloadBundleInfoNames[i]))
                            {
                                checkComplete = false;
                                break;
                            }
                        }

                        if (checkComplete && !newBundleProgress.ExcutedCallback)
                        {
                            newBundleProgress.ExcutedCallback = true;

                            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                            {
                                callback();
                            });
                        }
                    }
                };

                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();


                Debug.Log("call download start");
                for (int i = 0; i < needDownloadBundleInfoNames.Count; i++)
                {
                    var name = needDownloadBundleInfoNames[i];
                    // checkProgressDict is false because the entries were registered above.
                    _DownloadBundleByBundleFileInfo(name, newBundleProgress, false);

                }

                Debug.Log("call download complete : " + sw.ElapsedMilliseconds);
                watch.Stop();
            }

            yield break;
        }

        /// <summary>
        /// Text describing the current stage of the newer check; it is set around the contest
        /// stage.
        /// </summary>
        public string CurrentUpdateStatus = "Preparing update checking";

        /// <summary>
        /// Checks the bundles the user needs and downloads the missing ones.
        /// </summary>
        /// <param name="targetLevel"></param>
        /// <param name="callback"></param>
        public void CheckAndDownloadBundles(int targetLevel, Action callback)
        {
            // The newer path drives CheckAndDownloadBundlesNBUS to the end, stopping between
            // stages when the work item is cancelled or the thread pool is shutting down; callback
            // is then not run. The older path collects missing level tags, contest asset tags and
            // unlocked asset tags, downloads them with one progress object whose completion runs
            // callback, or runs callback at once when nothing is needed.
            bool needDownload = false;

            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogEvent("OMGBUS", "{\"Event\":\"CheckAndDownloadBundles Start:"+targetLevel+"\"}");

            if (UseNewBundleUpdateService)
            {
                var enumer =  CheckAndDownloadBundlesNBUS(targetLevel, callback);
                while (enumer.MoveNext())
                {
                    if (SmartThreadPool.IsWorkItemCanceled || ThreadService.SmartThreadPool.IsShuttingdown)
                    {
                        Debug.Log("Cancelling Check and Download bundles enumer:" + enumer.Current);
                        break;
                    }
                }


                return;
            }

            // Level bundle
            List<string> TagsToDownload = new List<string>();
            List<int> levelBundleToDownload = new List<int>();
            for (int i = 1; i <= targetLevel; i++)
            {
                string _key = string.Format("level-{0}", i);
                if (AllBundleTags.Contains(_key))
                {
                    if (!IsBundleExist(_key))
                    {

                        // needDownload is set only by missing level and contest tags. Tags from
                        // unlocked assets are downloaded only when one of those is also missing.
                        needDownload = true;
                        TagsToDownload.Add(_key);

                        if (!levelBundleToDownload.Contains(i))
                        {
                            levelBundleToDownload.Add(i);
                        }
                    }
                }
            }

            #region Data Related Content
            if (GameController.ContestService != null)
            {
                foreach (int contest in GameController.ContestService.UserContestDictionary.Keys)
                {
                    string key = string.Format(ContestAssetTag, contest);
                    if (AllBundleTags.Contains(key))
                    {
                        if (!IsBundleExist(key))
                        {
                            needDownload = true;
                            TagsToDownload.Add(key);
                        }
                    }
                    key = string.Format(ContestAssetThumbnailTag, contest);
                    if (AllBundleTags.Contains(key))
                    {
                        if (!IsBundleExist(key))
                        {
                            needDownload = true;
                            TagsToDownload.Add(key);
                        }
                    }
                }
            }
            else
            {
                Debug.Log("No contest data!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            }



            if (GameController.UserDataService.UserUnlockItemDict != null)
            {
                foreach (var kvp in GameController.UserDataService.UserUnlockItemDict)
                {
                    if (kvp.Value.UnlockType == "item")
                    {
                        try
                        {
                            var item = GameController.UserDataService.GetItem(kvp.Value.UnlockId);

                            if (item != null)
                            {

                                if (item.AssetType == "efa")
                                {
                                    string fileName = item.TemplatePackageFileName;
                                    fileName = Path.GetFileName(fileName);

                                    string _keyResult = string.Empty;
                                    _keyResult = item.MaterialColorHdPvretc1PackageFileName;

                                    _keyResult = Path.GetFileName(_keyResult);

                                    if (_pbus.HaveFile(_keyResult))
                                    {
                                        continue;
                                    }

                                    List<string> tags = _pbus.GetTags(_keyResult);
                                    TagsToDownload.AddRange(tags);
                                }


                            }

                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }

                    }
                    else if (kvp.Value.UnlockType == "furniture")
                    {
                        var furniture = GameController.UserDataService.GetFurniture(kvp.Value.UnlockId);
                        if (furniture != null)
                        {
                            string _Key = furniture.StreamingBundleGgl;
                            _Key = furniture.StreamingBundleGgl;

                            if (_pbus.HaveFile(_Key))
                            {

                                continue;
                            }

                            List<string> tags = _pbus.GetTags(_Key);
                            TagsToDownload.AddRange(tags);
                        }
                    }
                    else if (kvp.Value.UnlockType == "wallpaper")
                    {
                        var wallpaper = GameController.UserDataService.GetWallpaper(kvp.Value.UnlockId);
                        if (wallpaper != null)
                        {
                            string _key = wallpaper.StreamingBundleGgl;
                            _key = wallpaper.StreamingBundleGgl;
                            if (_pbus.HaveFile(_key))
                            {
                                continue;
                            }

                            List<string> tags = _pbus.GetTags(_key);
                            TagsToDownload.AddRange(tags);
                        }
                    }
                    else if (kvp.Value.UnlockType == "pose")
                    {
                        var pose = GameController.UserDataService.GetPose(kvp.Value.UnlockId);
                        if (pose != null)
                        {
                            string _key = "animation." + pose.BodyAnimationAssetId + ".efa";
                            if (_pbus.HaveFile(_key))
                            {
                                continue;
                            }

                            List<string> tags = _pbus.GetTags(_key);
                            TagsToDownload.AddRange(tags);
                        }
                        else
                        {
                            Debug.LogError("pose is null , pose id " + kvp.Value.UserUnlockItemId);
                        }
                    }
                }
            }
            #endregion

            if (!needDownload)
            {
                UIThreadDispatcher.Instance.EnqueueOnMainThread (()=>{
                    callback();
                });
            }
            else
            {
                Debug.LogError ("Not calling!!! TagsToDownload:" + TagsToDownload.Count);

                List<string> sortedList = new List<string>();
                foreach (string tag in TagsToDownload)
                {
                    if (!sortedList.Contains(tag))
                    {
                        sortedList.Add(tag);
                    }
                }
                Debug.Log ("Filtered:" + sortedList.Count);

                if (sortedList.Count == 0)
                {
                    EvdaFenCrashReporter.Instance.LogBreadCrumbs("why need download but tag list count is 0");
                }
                // One progress object covers the deduplicated tags and is tracked in ProgressList
                // for GetDownloadProgress. Its completion runs callback on the main thread, and
                // its errors go to OnRecoveryDownloadBundleErrorCallback.
                var progress = _pbus.GetBundleDownloadProgress(sortedList.ToArray());

                ProgressList.Add(progress);

                progress.OnComplete += (IStateAndProgress progressTwo) => {

                    UIThreadDispatcher.Instance.EnqueueOnMainThread (()=>{
                        callback();
                    });

                    
                };
                progress.OnError += OnRecoveryDownloadBundleErrorCallback;

                // The tags are requested before background downloading is activated. Levels from
                // targetLevel upward are then queued as well.
                _pbus.DownloadBundle(sortedList.ToArray());
                // start the download straight away
                StartBackgroundDownload();
                BackupRestoreProgress = progress;


                DownloadLevelBundleLevelUp(targetLevel);
                Debug.Log("check and download bundles threaded complete");
            }
            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogEvent("OMGBUS", "{\"Event\":\"CheckAndDownloadBundles Done(Old)\"}");
        }

        /// <summary>
        /// With a list, the tags of bought or seen deals are appended for the caller to resolve;
        /// with null, each deal is downloaded directly. Nothing happens when SpecialDealService is
        /// null.
        /// </summary>
        public void CheckAndDownloadSpecialDeal(List<string> tagsNeedToDownload)
        {
            if (GameController.SpecialDealService != null)
            {
                List<int> specialDeaIds = GameController.SpecialDealService.GetBoughtOrSeenSepcialDeals();

                for (int i = 0; i < specialDeaIds.Count; i++)
                {
                    if (tagsNeedToDownload != null)
                    {
                        tagsNeedToDownload.Add(string.Format(_SpecialDealKey, specialDeaIds[i]));
                    }
                    else
                    {
                        DownloadSpecialDeal(specialDeaIds[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Stage counter over the total, such as "7/9".
        /// </summary>
        public string GetCalculatingProgress()
        {
            string progress = string.Empty;
            progress = string.Format("{0}/{1}", CurrentCompletedCheckForBundleTask, TotalCheckForBundleTask);
            return progress;
        }

        /// <summary>
        /// Completed entries over all entries in the progress dictionary, such as "3/10".
        /// </summary>
        public string GetDownloadFilesStatus()
        {
            string progress = string.Empty;

            lock (_NewBundleDownloadProgressDictLock)
            {
                int compeleteCount = NewBundleDownloadProgressDict.Values.Where(x => x.DownloadState == NewBundleDownloadProgress.BundleDownloadState.Complete).Count();

                progress = string.Format("{0}/{1}", compeleteCount.ToString(), NewBundleDownloadProgressDict.Count.ToString());
            }
            return progress;
        }

        /// <summary>
        /// The newer path returns the share of dictionary entries in Complete state; with an empty
        /// dictionary the float division gives NaN. The older path has each progress contribute the
        /// mean of its file ratio and its Progress, then averages over ProgressList: (2/4 + 0.6)/2
        /// = 0.55 and (1/1 + 1)/2 = 1 average to 0.775. An empty list reports 1, and a non-positive
        /// result returns the last positive value instead.
        /// </summary>
        public float GetDownloadProgress(bool showProgressLog = false)
        {
            float value = 0;

            if (UseNewBundleUpdateService)
            {
                lock (_NewBundleDownloadProgressDictLock)
                {
                    var completedProgress = NewBundleDownloadProgressDict.Values.Where(x => x.DownloadState == NewBundleDownloadProgress.BundleDownloadState.Complete);
                    int completedCount = completedProgress.Count();
                    value = (float)completedCount / NewBundleDownloadProgressDict.Count;
             
                    if (showProgressLog)
                    {
                        Debug.Log(string.Format("complete count:{0} , progress:{1}", completedCount, value));
                    }
                }

                return value;
            }

            for (int i = 0; i < ProgressList.Count; i++)
            {
                value += ((float)ProgressList[i].CompletedBundleFiles / (float)ProgressList[i].TotalBundleFiles + ProgressList[i].Progress) / 2;
            }


            if (ProgressList.Count <= 0)
            {
                value = 1;
            }
            else
            {
                value /= ProgressList.Count;
            }

            GameController.Log("Bundle download Progress : " + value + "::" + ProgressList.Count);

            if (value > 0)
            {
                _PreviousProgress = value;
                return value;
            }
            else
            {
                return _PreviousProgress;
            }

        }

        /// <summary>
        /// The last positive older-path progress, returned so the reported value does not drop back
        /// to 0.
        /// </summary>
        private float _PreviousProgress = 0;

        /// <summary>
        /// Countdown of pending tag downloads, used by MultiTagCompleteCallback.
        /// </summary>
        int DLCount = 0;

        /// <summary>
        /// Decrements DLCount and queues callback on the main thread once the count is 0 or below.
        /// Starting from 0, the first call goes to -1 and runs the callback. The first call made
        /// off the main thread also logs the current stack.
        /// </summary>
        public void MultiTagCompleteCallback(Action callback, BundleDownloadProgress theProgress)
        {
            DLCount--;

            Debug.Log("Download done:Left:" + DLCount);
            if (!ThreadService.IsMainThread && !Done) {
                string stack = StackTraceUtility.ExtractStackTrace();
                Done = true;
                Debug.Log ("Stack:" + stack);
            }

            if (DLCount <= 0)
            {
                Debug.Log("Tag downloaded Done");

                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
                    callback();
                });

            }



        }

        private bool Done = false;

        // Check if all the item are downloaded
        public bool ItemsDownloaded(IEnumerable<Item> items, List<Item> Equipable)
        {
            // Non-efa items are always equipable. Efa items are added only when their package file
            // is present, and any missing one makes the result false while Equipable still
            // collects the available items. Null items are logged and skipped.
            bool Check = true;
            foreach (Item item in items)
            {
                if(item == null )
                {
                    UnityEngine.Debug.LogError("Why item null?");
                    continue;
                }

                if (item.AssetType == "efa")
                {
                    string _key = string.Empty;
                    _key = item.MaterialColorHdPvretc1PackageFileName;

                    _key = Path.GetFileName(_key);
                    
                    if (!_pbus.HaveFile(_key))
                    {
                        Check = false;
                    }
                    else
                    {
                        Equipable.Add(item);
                    }
                }
                else
                {
                    Equipable.Add(item);
                }
            }
            return Check;
        }

        /// <summary>
        /// Returns a background download process for the items that are not downloaded yet, calling back with them once it completes.
        /// </summary>
        /// <returns>The items.</returns>
        /// <param name="items">Items.</param>
        public BundleDownloadProgress DownloadItems(IEnumerable<Item> items, System.Action<List<Item>> Callback = null)
        {

            // Collects the tags behind efa items whose package file is missing and downloads them.
            // On completion, the missing items are passed to Callback on the main thread. When
            // nothing is missing, null is returned, and Callback gets an empty list only if called
            // from the main thread.
            List<Item> NeedDownload = new List<Item>();
            List<string> TagsToDownload = new List<string>();
            foreach (Item item in items)
            {
                if (item.AssetType == "efa")
                {
                    string _key = string.Empty;
                    _key = item.MaterialColorHdPvretc1PackageFileName;
                    _key = Path.GetFileName(_key);
                    if (!_pbus.HaveFile(_key))
                    {
                        NeedDownload.Add(item);
                        TagsToDownload.AddRange(_pbus.GetTags(_key));
                    }
                }
            }

            if (TagsToDownload.Count > 0)
            {
                _pbus.DownloadBundle(TagsToDownload.ToArray());

                BundleDownloadProgress progress = _pbus.GetBundleDownloadProgress(TagsToDownload.ToArray());

                progress.OnComplete += delegate(IStateAndProgress progress2) {
                    
                    Debug.Log("All items downloaded!!! Woohoo");
                    if (Callback != null)
                    {
                        // On the main thread Callback runs directly; from any other thread it is
                        // queued through the dispatcher.
                        if (ThreadService.IsMainThread)
                        {
                            Callback(NeedDownload);
                            
                        }else
                        {
                            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                      {
                          Callback(NeedDownload);
                      });
                        }
                    }
                };

                return progress;
            }
            else
            {
                if (ThreadService.IsMainThread && Callback != null)
                {
                    Callback(NeedDownload);
                }
                return null;
            }
        }

        /// <summary>
        /// Older-path progress objects, averaged by GetDownloadProgress and filled by
        /// _recordDownloadBundle and CheckAndDownloadBundles.
        /// </summary>
        public List<EvdaFen.WebService.BundleDownloadProgress> ProgressList = new List<EvdaFen.WebService.BundleDownloadProgress>();

        /// <summary>
        /// A single shared instance returned by every GetTagToDownload call, so a caller that keeps
        /// it sees later calls overwrite its fields.
        /// </summary>
        TagToDownload _tagToDownload = new TagToDownload(string.Empty, 0);

        /// <summary>
        /// Appends a LIKE fragment to _fullTags. Level tags match exactly and other tags as
        /// substrings, so "seasonal" gives "tags LIKE '%seasonal%' OR ".
        /// </summary>
        private TagToDownload GetTagToDownload(string tag, int level,bool forceDownload = false ,bool checkedHistory = true)
        {
            if (tag.Contains("level"))
            {
                _fullTags.Add(string.Format("tags LIKE '{0}' OR ", tag));
            }else
            {
                _fullTags.Add(string.Format("tags LIKE '%{0}%' OR ", tag));
            }

            _tagToDownload.Tag = tag;
            _tagToDownload.Level = level;
            _tagToDownload.ForceDownload = forceDownload;
            _tagToDownload.CheckedHistory = checkedHistory;

            return _tagToDownload;
        }

        /// <summary>
        /// Replaces the streaming assets copy of fileName with the downloaded file. An empty
        /// downloadedPath defaults to the temporary path for the same name.
        /// </summary>
        public void CopyFileDirectly(string fileName,string downloadedPath = ""){
            string streamingAssetPath = StoragePath.Instance.GetStreamingAssetsPath(fileName);
            string downloadedAssetPath = downloadedPath == String.Empty? StoragePath.Instance.GetTemporaryPath(fileName):downloadedPath;

            // Deletes any existing target, clearing ReadOnly first. A failure is logged and ends
            // the loop; File.Move then fails because the destination still exists, and that
            // failure is logged too.
            while (File.Exists(streamingAssetPath))
            {
                try
                {
                    if ((File.GetAttributes(streamingAssetPath) & System.IO.FileAttributes.ReadOnly) > 0)
                    {
                        File.SetAttributes(streamingAssetPath, System.IO.FileAttributes.Normal);
                    }
                    File.Delete(streamingAssetPath);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
            }

            var fullPath = streamingAssetPath;
            var directory = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            try
            {
                File.Move(downloadedAssetPath, streamingAssetPath);
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Retries the names that DownloadMissingFile deferred because the game had not yet been
        /// entered.
        /// </summary>
        public void CheckForDownloadMissingFile()
        {
            foreach(string missingFileName in WaitForDownloadList)
            {
                DownloadMissingFile(missingFileName);
            }
        }

        /// <summary>
        /// Newer path only. Before the game is entered, the name is deferred. It is skipped when
        /// FurnitureDownloadPath is unset or when the name is "none", ignored or already requested.
        /// Colons become slashes, so "Images:2x:a.png" gives "Images/2x/a.png", and the download
        /// starts on a lowest-priority thread.
        /// </summary>
        public void DownloadMissingFile(string fileName)
        {
            if (!UseNewBundleUpdateService)
            {
                return;
            }

            if(!global::GameController.Instance.IsEnteredGame)
            {
                WaitForDownloadList.Add(fileName);
                return;
            }
            
            if (string.IsNullOrEmpty(global::GameController.Instance.FurnitureDownloadPath) || fileName.Equals("none"))
            {
                return;
            }

            if (IgnoreFileNameList.Contains(fileName) || DownloadedFileNameList.Contains(fileName))
            {
                return;
            }

            if (fileName.Contains(":"))
            {
                fileName = fileName.Replace(':', '/');
            }

            string bundleFileInfo = string.Empty;

            List<string> zipNames = new List<string>();

            zipNames.Add(fileName);

            for (int i = 0; i < zipNames.Count; i ++)
            {

                bundleFileInfo = zipNames[i];

                Debug.Log("Download missing file : " + fileName +" and need to download : " +bundleFileInfo);
                if (!string.IsNullOrEmpty(bundleFileInfo))
                {
                    ThreadService.StartThread("DownloadMissingFile", () =>
                    {
                        EvdaFenCrashReporter.Instance.LogBreadCrumbs("Download missing file , call DownloadBundle , tag:" + bundleFileInfo);
                        _DownloadBundleByBundleFileInfo(bundleFileInfo, null, true);
                        
                    }, Amib.Threading.WorkItemPriority.Lowest);

                    // The name is marked as requested as soon as the thread is started, so a
                    // failed download is not requested again by this method.
                    DownloadedFileNameList.Add(fileName);
                }
                else
                {
                     UnityEngine.Debug.LogError("bundle info is null " + fileName);
                     IgnoreFileNameList.Add(fileName);
                }
            }
        }

        /// <summary>
        /// Guards the completion check in CheckAndDownloadBundlesNBUS.
        /// </summary>
        private object NeedToDownloadBundleNameLock = new object();

        /// <summary>
        /// Per-name state of newer-path downloads, keyed by archive or file name. A name is
        /// Outdated when registered ahead of download, Queued or Downloading while running, and
        /// Complete or DownloadError at the end. Access is guarded by
        /// _NewBundleDownloadProgressDictLock.
        /// </summary>
        public Dictionary<string, NewBundleDownloadProgress> NewBundleDownloadProgressDict = new Dictionary<string, NewBundleDownloadProgress>();
        /// <summary>
        /// Names that DownloadMissingFile never requests; names that resolve to nothing are added
        /// at run time.
        /// </summary>
        List<string> IgnoreFileNameList = new List<string>() { 
            "furniture_type_expand", "Images/2x/Brand/collection_wall_street_small.png"
        };

        /// <summary>
        /// Names that DownloadMissingFile has already requested.
        /// </summary>
        List<string> DownloadedFileNameList = new List<string>();
        /// <summary>
        /// Names deferred until the game is entered.
        /// </summary>
        List<string> WaitForDownloadList= new List<string>();
    }
}
