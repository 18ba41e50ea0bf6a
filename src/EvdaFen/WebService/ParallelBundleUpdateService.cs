using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Net.FileDownloader;

using LaunchStage = EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.LaunchStage;
using StageState = EvdaFen.WebService.BundleUpdateServiceStatisticsCollector.ProgressState;
using Channel = EvdaFen.WebService.ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel;

namespace EvdaFen.WebService
{
	/// <summary>
	/// The bundle update behind a launch, told each stage's outcome to its launching handler:
	/// setup (the saved history, queue and bundle list, and the bundles the app ships), the check
	/// for update (the server's bundle list, its bundle_info database and the remote
	/// configuration), then, unless the new bundle update service takes over, the initial download
	/// of the initial and outdated bundle files, and enter game. Afterwards it downloads bundle
	/// files by tag: its download streams take them from a shared queue, the extraction manager
	/// unpacks them into the streaming assets, and the history keeps the md5 of each file it has.
	/// Its files in the secure documents are named "bundle-[kind].[default tag].[name].[platform]-[texture quality]-[image quality].json".
	/// </summary>
	public class ParallelBundleUpdateService
	{
		public enum BundleTypes
		{
			Initial,
			Outdated,
			Common,
			Level
		}

		private const string GeneralBundleList = "general";
		private const string BundleInfoArchiveName = "bundle_info.bun";
		private const string BundleInfoDbName = "bundle_info.db";

		private readonly AbstractParallelBundleUpdateServiceLaunchingHandler launchingHandler;
		private readonly string appCode;
		private readonly CheckForUpdateSettings settings;
		private readonly string defaultTag;
		private readonly List<IBundleDownloadStream> downloadStreams;
		private readonly List<BundleFileInfo> queue = new List<BundleFileInfo>();
		private readonly BundleUpdateServiceSetupProgress setupProgress = new BundleUpdateServiceSetupProgress();
		private readonly BundleUpdateServiceCheckForUpdateProgress checkForUpdateProgress = new BundleUpdateServiceCheckForUpdateProgress();
		private readonly BundleDownloadProgress initialDownloadProgress;
		private readonly BundleDownloadProgress initialBundleProgress;
		private readonly BundleDownloadProgress updatedBundleProgress;
		private List<BundleFileInfo> initialDownloadFiles = new List<BundleFileInfo>();
		private List<string> savedQueue = new List<string>();
		private int numberOfExtractProcesses;

		public ParallelBundleUpdateService(AbstractParallelBundleUpdateServiceLaunchingHandler launchingHandler, string appCode,
			CheckForUpdateSettings settings, string defaultTag)
		{
			this.launchingHandler = launchingHandler;
			this.appCode = appCode;
			this.settings = settings;
			this.defaultTag = defaultTag;
			UseNewBundleUpdateService = true;
			UseExtractionManager = true;
			MaxExtractProcesses = 1;
			BundleUpdateInfos = new Dictionary<string, BundleUpdateInfo>();
			BundleHistoryInfo = new BundleHistoryInfo();
			BundleFileDownloadProgressManager = new BundleFileDownloadProgressManager();
			BundleDownloadRequestManager = new BundleDownloadRequestManager(this);
			StatisticsCollector = new BundleUpdateServiceStatisticsCollector();
			BundleFileExtractionManager = new BundleFileExtractionManager(this, AllBundleTypes(), MaxExtractProcesses);
			BundleFileExtractionManager.LogCallbackHandler += CustomLog;
			PrimaryDownloadStream = new BundleDownloadStream(this, AllBundleTypes());
			var secondaryDownloadStream = new BundleDownloadStream(this, new List<BundleTypes> { BundleTypes.Common, BundleTypes.Level });
			PrimaryDownloadStream.LogCallbackHandler += CustomLog;
			secondaryDownloadStream.LogCallbackHandler += CustomLog;
			downloadStreams = new List<IBundleDownloadStream> { PrimaryDownloadStream, secondaryDownloadStream };
			initialDownloadProgress = new BundleDownloadProgress(this, () => initialDownloadFiles);
			initialBundleProgress = new BundleDownloadProgress(this, () => InitialDownloadFilesOfType(BundleTypes.Initial));
			updatedBundleProgress = new BundleDownloadProgress(this, () => InitialDownloadFilesOfType(BundleTypes.Outdated));
			initialDownloadProgress.OnComplete += OnInitialDownloadComplete;
			initialDownloadProgress.OnError += OnInitialDownloadFailure;
		}

		/// <summary>
		/// The game's new bundle update service (nbus) takes over after the check for update: it
		/// reads the bundle list and history this service saved, and the handler downloads with it.
		/// </summary>
		public bool UseNewBundleUpdateService;

		/// <summary>Made by the first check for update while UseNewBundleUpdateService is set.</summary>
		public NewBundleUpdateService nbus;

		/// <summary>Downloaded archives go to the extraction manager; else the stream extracts them itself.</summary>
		public bool UseExtractionManager;

		public int MaxExtractProcesses;

		public int NumberOfExtractProcesses
		{
			get { return numberOfExtractProcesses; }
		}

		public Action<string> LogCallbackHandler;

		/// <summary>Set once background download is activated: the streams then keep polling the queue.</summary>
		public bool IsBackgroundDownloading { get; private set; }

		public BundleHistoryInfo BundleHistoryInfo { get; private set; }

		public BundleFileDownloadProgressManager BundleFileDownloadProgressManager { get; private set; }

		public BundleDownloadRequestManager BundleDownloadRequestManager { get; private set; }

		public BundleFileExtractionManager BundleFileExtractionManager { get; private set; }

		public BundleUpdateServiceStatisticsCollector StatisticsCollector { get; private set; }

		/// <summary>Takes every type; a second stream takes common and level bundles beside it.</summary>
		public BundleDownloadStream PrimaryDownloadStream { get; private set; }

		/// <summary>What the setup knows when it failed extracting the bundles the app ships.</summary>
		public bool ExtractInitialBundlesNotEnoughSpace { get; private set; }

		public long InitialBundleRequiredSpace { get; private set; }

		public string ExtractInitialBundleExceptionMessage { get; private set; }

		/// <summary>The step the setup was at.</summary>
		public string ExtractInitialBundleErrorMsg { get; private set; }

		internal Dictionary<string, BundleUpdateInfo> BundleUpdateInfos { get; private set; }

		#region Launch stages

		public BundleUpdateServiceSetupProgress GetSetupProgress()
		{
			return setupProgress;
		}

		public BundleUpdateServiceCheckForUpdateProgress GetCheckForUpdateProgress()
		{
			return checkForUpdateProgress;
		}

		/// <summary>The initial and outdated bundle files the last check for update found missing.</summary>
		public BundleDownloadProgress GetInitialDownloadProgress()
		{
			return initialDownloadProgress;
		}

		public BundleDownloadProgress GetInitialBundleProgress()
		{
			return initialBundleProgress;
		}

		public BundleDownloadProgress GetUpdatedBundleProgress()
		{
			return updatedBundleProgress;
		}

		public void SetupAsync()
		{
			setupProgress.Begin(ProgressState.Extracting);
			StatisticsCollector.LogLaunchingStage(LaunchStage.Setup, StageState.Start, 0f);
			launchingHandler.OnSetupStart();
			ParallelBundleUpdateServiceThreadManager.StartThread(Channel.Download, Setup);
		}

		private void Setup()
		{
			bool complete = false;
			try
			{
				ExtractInitialBundlesNotEnoughSpace = false;
				ExtractInitialBundleExceptionMessage = null;
				ExtractInitialBundleErrorMsg = "Reading the saved bundle state";
				Directory.CreateDirectory(StoragePath.Instance.TemporaryPath);
				BundleHistoryInfo.Load(GetSecureDocumentFilePath("bundle-history", GeneralBundleList));
				var saved = ReadJsonObject(GetSecureDocumentFilePath("bundle-queue", defaultTag));
				savedQueue = saved != null ? saved.Keys.Cast<object>().Select(x => x.ToString()).ToList() : new List<string>();
				setupProgress.Progress = 0.5f;
				ExtractInitialBundles();
				setupProgress.Complete();
				complete = true;
			}
			catch (Exception exception)
			{
				ExtractInitialBundleExceptionMessage = exception.Message;
				setupProgress.Fail(ExtractInitialBundlesNotEnoughSpace ? BundleErrorType.NotEnoughDiskSpace : GetErrorType(exception),
					exception, InitialBundleRequiredSpace);
			}
			if (complete)
			{
				StatisticsCollector.LogLaunchingStage(LaunchStage.Setup, StageState.Complete, 1f);
				launchingHandler.OnSetupComplete();
			}
			else
			{
				StatisticsCollector.LogLaunchingStage(LaunchStage.Setup, StageState.Failure, setupProgress.Progress);
				launchingHandler.OnSetupFailure();
			}
		}

		/// <summary>
		/// The app may ship its first bundles in its streaming assets: the bundle list of its build,
		/// named as the saved one, and the files of that list typed "initial". While no list is
		/// saved yet, those files are extracted (or copied) as if downloaded, and then the list is saved.
		/// </summary>
		private void ExtractInitialBundles()
		{
			var general = BundleUpdateInfo.GetOrCreate(this, GeneralBundleList);
			string listName = Path.GetFileName(general.FilePath);
			if (general.VersionHash != null || !PlatformFileUtilities.Instance.FileExists(listName))
			{
				return;
			}
			ExtractInitialBundleErrorMsg = "Copying " + listName;
			string listCopy = GetTempPath(listName);
			PlatformFileUtilities.Instance.CopyFile(listName, listCopy, 1);
			Hashtable shippedList = ReadJsonObject(listCopy);
			var files = BundleUpdateInfo.ReadBundleFiles(shippedList).Where(x => x.ContainsType("initial") && !IsBundleFileDownloaded(x)
				&& PlatformFileUtilities.Instance.FileExists(x.Name)).ToList();
			InitialBundleRequiredSpace = files.Sum(x => x.Size);
			if (InitialBundleRequiredSpace > BundleUpdateService.DiskSpaceAvailable)
			{
				ExtractInitialBundlesNotEnoughSpace = true;
				throw new ParallelBundleUpdateServiceException("Not enough disk space to extract the initial bundles");
			}
			for (int i = 0; i < files.Count; i++)
			{
				BundleFileInfo bundleFile = files[i];
				ExtractInitialBundleErrorMsg = "Copying " + bundleFile.Name;
				if (!PlatformFileUtilities.Instance.CopyFile(bundleFile.Name, GetTempPath(bundleFile.Name), 1))
				{
					throw new ParallelBundleUpdateServiceException("Cannot copy the initial bundle " + bundleFile.Name);
				}
				ExtractInitialBundleErrorMsg = "Extracting " + bundleFile.Name;
				if (bundleFile.DirectMode)
				{
					CopyFileDirectly(bundleFile);
				}
				else
				{
					ExtractBundle(bundleFile);
				}
				BundleHistoryInfo.SetOrRemoveMd5(bundleFile.Name, bundleFile.Md5);
				setupProgress.Progress = 0.5f + 0.5f * (i + 1) / files.Count;
			}
			general.SetBundleList(shippedList, true);
			File.Delete(listCopy);
		}

		/// <summary>
		/// Checks with the server when there is a connection; without one, goes on with the saved
		/// bundle list when the content of earlier launches is enough to play, and else tells the
		/// handler there is not enough content.
		/// </summary>
		public void TryCheckForUpdate()
		{
			if (HttpRequest.IsInternetConnectionAvailable)
			{
				AsyncCheckForUpdate();
			}
			else if (HasContentToProceed())
			{
				StartCheckForUpdate(false);
			}
			else
			{
				launchingHandler.OnNotEnoughContentToProceedAndNoInternetConnection();
			}
		}

		public void AsyncCheckForUpdate()
		{
			StartCheckForUpdate(true);
		}

		/// <summary>False, and nothing starts, while there is no connection.</summary>
		public bool RetryCheckForUpdate()
		{
			if (!HttpRequest.IsInternetConnectionAvailable)
			{
				return false;
			}
			AsyncCheckForUpdate();
			return true;
		}

		private bool HasContentToProceed()
		{
			var general = BundleUpdateInfo.GetOrCreate(this, GeneralBundleList);
			if (general.VersionHash == null)
			{
				return false;
			}
			if (UseNewBundleUpdateService)
			{
				return File.Exists(StoragePath.Instance.GetStreamingAssetsPath(BundleInfoDbName));
			}
			return general.BundleFiles.Where(x => x.ContainsType("initial")).All(IsBundleFileDownloaded);
		}

		private void StartCheckForUpdate(bool online)
		{
			checkForUpdateProgress.Begin(ProgressState.Downloading);
			StatisticsCollector.LogLaunchingStage(LaunchStage.CheckForUpdate, StageState.Start, 0f);
			launchingHandler.OnCheckForUpdateStart();
			ParallelBundleUpdateServiceThreadManager.StartThread(Channel.Download, () => CheckForUpdate(online));
		}

		/// <summary>
		/// Online: the server's answer gives the remote configuration and the bundle list, which is
		/// saved, and its bundle_info database is downloaded into the streaming assets. Then the
		/// new bundle update service is set up from them, or the missing initial and outdated
		/// bundle files are queued for the initial download (offline only the initial ones).
		/// </summary>
		private void CheckForUpdate(bool online)
		{
			bool complete = false;
			try
			{
				var general = BundleUpdateInfo.GetOrCreate(this, GeneralBundleList);
				if (online)
				{
					if (!HttpRequest.IsInternetConnectionAvailable)
					{
						throw new ParallelBundleUpdateServiceException("No internet connection!");
					}
					Hashtable answer = GeneralBundleUpdateServiceWebService.CheckForUpdate(appCode, settings);
					checkForUpdateProgress.Progress = 0.3f;
					BundleUpdateServiceConfiguration.Instance.SetConfiguration(answer["configuration"] as Hashtable);
					answer.Remove("configuration");
					general.SetBundleList(answer, true);
					DownloadBundleInfoDb(general);
					checkForUpdateProgress.Progress = 0.7f;
				}
				foreach (BundleFileInfo bundleFile in general.BundleFiles)
				{
					string md5 = BundleHistoryInfo.GetMd5(bundleFile.Name);
					if (md5 != null && md5 != bundleFile.Md5)
					{
						bundleFile.AddType("outdated");
					}
				}
				if (UseNewBundleUpdateService)
				{
					if (nbus == null)
					{
						nbus = new NewBundleUpdateService(StoragePath.Instance.SecureDocumentPath, StoragePath.Instance.StreamingAssetsPath);
					}
					else
					{
						nbus.SetPackingList();
					}
					nbus.CheckOutdatedBundles();
					complete = true;
				}
				else
				{
					if (!online && File.Exists(StoragePath.Instance.GetStreamingAssetsPath(BundleInfoDbName)))
					{
						BundleInfoDB.Instance.SetupBundleInfoDb(StoragePath.Instance.GetStreamingAssetsPath(BundleInfoDbName));
					}
					var missing = general.BundleFiles.Where(x => !IsBundleFileDownloaded(x)
						&& (x.ContainsType("initial") || (online && x.ContainsType("outdated")))).ToList();
					long required = missing.Sum(x => x.Size);
					if (required > BundleUpdateService.DiskSpaceAvailable)
					{
						checkForUpdateProgress.Fail(BundleErrorType.NotEnoughDiskSpace,
							new ParallelBundleUpdateServiceException("Not enough disk space for the initial download"), required);
					}
					else
					{
						initialDownloadFiles = missing;
						foreach (BundleFileInfo bundleFile in general.BundleFiles.Where(x => missing.Contains(x) || savedQueue.Contains(x.Name)))
						{
							EnqueueBundleFile(bundleFile);
						}
						complete = true;
					}
				}
				if (complete)
				{
					checkForUpdateProgress.Complete();
				}
			}
			catch (Exception exception)
			{
				checkForUpdateProgress.Fail(GetErrorType(exception), exception);
			}
			if (complete)
			{
				StatisticsCollector.LogLaunchingStage(LaunchStage.CheckForUpdate, StageState.Complete, 1f);
				launchingHandler.OnCheckForUpdateComplete();
				if (!UseNewBundleUpdateService)
				{
					AsyncCheckInitialBundle();
				}
			}
			else
			{
				StatisticsCollector.LogLaunchingStage(LaunchStage.CheckForUpdate, StageState.Failure, checkForUpdateProgress.Progress);
				launchingHandler.OnCheckForUpdateFailure();
			}
		}

		/// <summary>The database of every file in every bundle (bundle_info.bun beside the bundles), into the streaming assets.</summary>
		private void DownloadBundleInfoDb(BundleUpdateInfo bundleUpdateInfo)
		{
			var archive = new BundleFileInfo(BundleInfoArchiveName, 0, bundleUpdateInfo.VersionHash, new string[0], new string[0]);
			DownloadEachBundle(archive, bundleUpdateInfo, false);
			BundleInfoDB.Instance.CloseConnection();
			ExtractBundle(archive);
			if (!UseNewBundleUpdateService)
			{
				BundleInfoDB.Instance.SetupBundleInfoDb(StoragePath.Instance.GetStreamingAssetsPath(BundleInfoDbName));
			}
		}

		/// <summary>Downloads what the last check for update found missing; the handler hears its start, then its completion and enter game, or its failure.</summary>
		public void AsyncCheckInitialBundle()
		{
			StatisticsCollector.LogLaunchingStage(LaunchStage.InitialBundle, StageState.Start, 0f);
			launchingHandler.OnInitialDownloadStart();
			foreach (BundleFileInfo bundleFile in initialDownloadFiles)
			{
				EnqueueBundleFile(bundleFile);
			}
			initialDownloadProgress.StartTrackStateChange();
			ActivateDownloadStreams();
		}

		/// <summary>Retries the failed files of the initial download; false, and nothing starts, while there is no connection.</summary>
		public bool ResumeDownload()
		{
			if (!HttpRequest.IsInternetConnectionAvailable)
			{
				return false;
			}
			RequeueFailedBundleFiles();
			initialDownloadProgress.StartTrackStateChange();
			ActivateDownloadStreams();
			return true;
		}

		private void OnInitialDownloadComplete(IStateAndProgress progress)
		{
			StatisticsCollector.LogLaunchingStage(LaunchStage.InitialBundle, StageState.Complete, 1f);
			launchingHandler.OnInitialDownloadComplete();
			StatisticsCollector.LogLaunchingStage(LaunchStage.EnterGame, StageState.Start, 0f);
			launchingHandler.OnEnterGame();
			StatisticsCollector.LogLaunchingStage(LaunchStage.EnterGame, StageState.Complete, 1f);
		}

		private void OnInitialDownloadFailure(IStateAndProgress progress)
		{
			StatisticsCollector.LogLaunchingStage(LaunchStage.InitialBundle, StageState.Failure, progress.Progress);
			launchingHandler.OnInitialDownloadFailure();
		}

		private List<BundleFileInfo> InitialDownloadFilesOfType(BundleTypes type)
		{
			return initialDownloadFiles.Where(x => x.ContainsType(type.ToString().ToLower())).ToList();
		}

		#endregion

		#region Downloads by tag and the queue

		/// <summary>Queues the bundle files of the tags that are not downloaded and starts the streams.</summary>
		public void DownloadBundle(string[] tags)
		{
			foreach (BundleFileInfo bundleFile in GetBundleFilesByTags(tags))
			{
				EnqueueBundleFile(bundleFile);
			}
			BundleDownloadRequestManager.GetOrCreate(tags).GetProgress().StartTrackStateChange();
			ActivateDownloadStreams();
		}

		public BundleDownloadProgress GetBundleDownloadProgress(string[] tags)
		{
			return BundleDownloadRequestManager.GetOrCreate(tags).GetProgress();
		}

		/// <summary>Retries failed files, and keeps the streams polling the queue from now on.</summary>
		public void ActivateBackgroundDownload()
		{
			IsBackgroundDownloading = true;
			RequeueFailedBundleFiles();
			ActivateDownloadStreams();
		}

		/// <summary>Activates the streams while files wait in the queue or background download is on; else lets them stop.</summary>
		public void ActivateDownloadStreams()
		{
			bool work;
			lock (queue)
			{
				work = IsBackgroundDownloading || queue.Any(x => BundleFileDownloadProgressManager.GetOrCreate(x).State == ProgressState.Idle);
			}
			foreach (IBundleDownloadStream stream in downloadStreams)
			{
				if (work)
				{
					stream.Activate();
				}
				else
				{
					stream.Deactivate();
				}
			}
		}

		/// <summary>The first queued file of the first type that has one, marked as downloading.</summary>
		internal BundleFileInfo TakeNextBundleFile(List<BundleTypes> types)
		{
			lock (queue)
			{
				foreach (BundleTypes type in types)
				{
					string typeName = type.ToString().ToLower();
					foreach (BundleFileInfo bundleFile in queue)
					{
						var progress = BundleFileDownloadProgressManager.GetOrCreate(bundleFile);
						if (progress.State == ProgressState.Idle && bundleFile.ContainsType(typeName))
						{
							progress.State = ProgressState.Downloading;
							return bundleFile;
						}
					}
				}
			}
			return null;
		}

		/// <summary>Queues a file that is not downloaded, again if it failed.</summary>
		internal void EnqueueBundleFile(BundleFileInfo bundleFile)
		{
			if (IsBundleFileDownloaded(bundleFile))
			{
				return;
			}
			lock (queue)
			{
				var progress = BundleFileDownloadProgressManager.GetOrCreate(bundleFile);
				if (progress.State == ProgressState.Error)
				{
					progress.State = ProgressState.Idle;
				}
				int index = queue.FindIndex(x => x.Name == bundleFile.Name);
				if (index < 0)
				{
					queue.Add(bundleFile);
				}
				else
				{
					queue[index] = bundleFile;
				}
				SaveQueue();
			}
		}

		/// <summary>Takes the file off the queue and sets its progress to the state.</summary>
		public void DequeueBundleFile(BundleFileInfo bundleFile, bool save, ProgressState state)
		{
			lock (queue)
			{
				queue.RemoveAll(x => x.Name == bundleFile.Name);
				BundleFileDownloadProgressManager.GetOrCreate(bundleFile).State = state;
				if (save)
				{
					SaveQueue();
				}
			}
		}

		internal int GetQueuePosition(BundleFileInfo bundleFile)
		{
			lock (queue)
			{
				int index = queue.FindIndex(x => x.Name == bundleFile.Name);
				return index < 0 ? int.MaxValue : index;
			}
		}

		private void RequeueFailedBundleFiles()
		{
			lock (queue)
			{
				foreach (BundleFileInfo bundleFile in queue)
				{
					var progress = BundleFileDownloadProgressManager.GetOrCreate(bundleFile);
					if (progress.State == ProgressState.Error)
					{
						progress.State = ProgressState.Idle;
					}
				}
			}
		}

		/// <summary>{ "name": "New" or "Outdated" } (the states NewBundleUpdateService reads).</summary>
		private void SaveQueue()
		{
			var saved = queue.ToDictionary(x => x.Name, x => x.ContainsType("outdated") ? "Outdated" : "New");
			File.WriteAllText(GetSecureDocumentFilePath("bundle-queue", defaultTag), fastJSON.JSON.ToJSON(saved));
		}

		#endregion

		#region Bundle files

		/// <summary>
		/// Downloads the file from the bundle list's base address into its temporary path, on the
		/// calling thread, continuing a partial download unless resume is false. Throws when the
		/// download fails.
		/// </summary>
		public FileDownloader DownloadEachBundle(BundleFileInfo bundleFile, BundleUpdateInfo bundleUpdateInfo, bool resume = true)
		{
			string path = GetTempPath(bundleFile.Name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var progress = BundleFileDownloadProgressManager.GetOrCreate(bundleFile);
			Exception error = null;
			using (var output = new FileStream(path, resume ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite))
			{
				output.Seek(0, SeekOrigin.End);
				var downloader = new HTTPRequestFileDownloader(bundleUpdateInfo.BaseUrl + bundleFile.Name, output);
				downloader.OnProgressChanged += x => progress.DownloadedBytes = x.DownloadedLength;
				downloader.OnError += (x, exception) => error = exception;
				downloader.Download();
				progress.DownloadedBytes = downloader.DownloadedLength;
				if (error != null)
				{
					throw error;
				}
				return downloader;
			}
		}

		/// <summary>Moves a downloaded file that is no archive into the streaming assets.</summary>
		public void CopyFileDirectly(BundleFileInfo bundleFile)
		{
			string target = StoragePath.Instance.GetStreamingAssetsPath(bundleFile.Name);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Move(GetTempPath(bundleFile.Name), target, true);
		}

		/// <summary>
		/// Extracts a downloaded archive on the calling thread: into "[name].tmp" beside it, then
		/// into the streaming assets. Throws when it could not be extracted.
		/// </summary>
		public void ExtractBundle(BundleFileInfo bundleFile)
		{
			Interlocked.Increment(ref numberOfExtractProcesses);
			try
			{
				string extracted = GetTempPath(bundleFile.Name + ".tmp");
				BundleFileExtractionManager.ExtractBundleFile(bundleFile);
				if (File.Exists(GetTempPath(bundleFile.Name)) || !Directory.Exists(extracted))
				{
					throw new ParallelBundleUpdateServiceException("Bundle file could not be extracted: " + bundleFile.Name);
				}
				var progress = BundleFileDownloadProgressManager.GetOrCreate(bundleFile);
				int count = 0;
				CopyDirectoriesAndFiles(extracted, StoragePath.Instance.StreamingAssetsPath, ref count,
					Directory.GetFiles(extracted, "*", SearchOption.AllDirectories).Length, (moved, total) =>
					{
						progress.TotalFilesToMove = total;
						progress.TotalFilesMoved = moved;
					});
				Directory.Delete(extracted, true);
			}
			finally
			{
				Interlocked.Decrement(ref numberOfExtractProcesses);
			}
		}

		/// <summary>Copies the folder's files and folders into target, replacing files; count goes up by one for each file copied.</summary>
		public void CopyDirectoriesAndFiles(string source, string target, ref int count, int total, Action<int, int> onProgress)
		{
			Directory.CreateDirectory(target);
			foreach (string folder in Directory.GetDirectories(source))
			{
				CopyDirectoriesAndFiles(folder, Path.Combine(target, Path.GetFileName(folder)), ref count, total, onProgress);
			}
			foreach (string file in Directory.GetFiles(source))
			{
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
				count++;
				if (onProgress != null)
				{
					onProgress(count, total);
				}
			}
		}

		public string GetTempPath(string fileName)
		{
			return StoragePath.Instance.GetTemporaryPath(fileName);
		}

		/// <summary>The history holds the md5 the bundle list gives for the file.</summary>
		public bool IsBundleFileDownloaded(BundleFileInfo bundleFile)
		{
			return BundleHistoryInfo.GetMd5(bundleFile.Name) == bundleFile.Md5;
		}

		internal IList<BundleFileInfo> GetBundleFilesByTags(IEnumerable<string> tags)
		{
			return BundleUpdateInfo.GetOrCreate(this, GeneralBundleList).BundleFiles.Where(x => x.Tags.Intersect(tags).Any()).ToList();
		}

		#endregion

		#region Tags and files

		public List<string> GetAllTags()
		{
			return BundleUpdateInfo.GetOrCreate(this, GeneralBundleList).BundleFiles.SelectMany(x => x.Tags).Distinct().ToList();
		}

		public bool CheckTag(string tag)
		{
			return GetAllTags().Contains(tag);
		}

		/// <summary>Every bundle file of the tags is downloaded.</summary>
		public bool IsBundleReady(string[] tags)
		{
			return GetBundleFilesByTags(tags).All(IsBundleFileDownloaded);
		}

		/// <summary>The tags of the bundle that holds the file (by its name in bundle_info).</summary>
		public List<string> GetTags(string fileName)
		{
			BundleInfo info = BundleInfoDB.Instance.GetBundleInfoByFileName(fileName);
			if (info.BundleInfoId <= 0)
			{
				return new List<string>();
			}
			return info.Tags.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
		}

		/// <summary>The bundle that holds the file is downloaded; a file in no bundle is looked for in the streaming assets.</summary>
		public bool HaveFile(string fileName)
		{
			BundleInfo info = BundleInfoDB.Instance.GetBundleInfoByFileName(fileName);
			if (info.BundleInfoId <= 0)
			{
				return File.Exists(StoragePath.Instance.GetStreamingAssetsPath(fileName));
			}
			var bundleFile = BundleUpdateInfo.GetOrCreate(this, GeneralBundleList).BundleFiles.FirstOrDefault(x => x.Name == info.BundleName);
			return bundleFile == null || IsBundleFileDownloaded(bundleFile);
		}

		#endregion

		/// <summary>"bundle-history.default.general.ggl-hd_pvretc1-2x.json" in the secure documents.</summary>
		internal string GetSecureDocumentFilePath(string kind, string name)
		{
			return StoragePath.Instance.GetSecureDocumentPath(string.Format("{0}.{1}.{2}.{3}.json", kind, defaultTag, name, settings.FileSuffix));
		}

		/// <summary>The JSON object in the file; null when there is no file or it holds no object.</summary>
		internal static Hashtable ReadJsonObject(string path)
		{
			string text = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
			return text.Trim().Length > 0 ? fastJSON.JSON.Parse(text) as Hashtable : null;
		}

		/// <summary>No connection when the device has none or the server could not be reached; else unknown.</summary>
		internal static BundleErrorType GetErrorType(Exception exception)
		{
			if (!HttpRequest.IsInternetConnectionAvailable)
			{
				return BundleErrorType.InternetConnection;
			}
			for (Exception cause = exception; cause != null; cause = cause.InnerException)
			{
				if (cause is SocketException)
				{
					return BundleErrorType.InternetConnection;
				}
			}
			return BundleErrorType.Unknown;
		}

		private static List<BundleTypes> AllBundleTypes()
		{
			return new List<BundleTypes> { BundleTypes.Initial, BundleTypes.Outdated, BundleTypes.Common, BundleTypes.Level };
		}

		private void CustomLog(string message)
		{
			if (LogCallbackHandler != null)
			{
				LogCallbackHandler(message);
			}
		}
	}
}
