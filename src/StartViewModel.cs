using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Timers;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using OurMallGame.Services;
using UnityEngine;
using Debug = UnityEngine.Debug;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

using EvdaFen;
using EvdaFen.Data;
using EvdaFen.Loader;
using EvdaFen.Threading;
using EvdaFen.IO;
using EvdaFen.Net;
using EvdaFen.Services;
using EvdaFen.WebService;
using EvdaFen.Services.Iap;
using EvdaFen.Diagnostics;

using Cirrious.MvvmCross.Plugins;
using Cirrious.MvvmCross.Plugins.UserInteraction;
using OurMallGame.Models.DB;


/// <summary>
/// Implements IOmgBundleUpdateServiceCallback, so the On... methods below are invoked by the bundle
/// service once StartBundleUpdate has registered this instance; several of them do their UI work by
/// queueing onto the main thread rather than assuming they already run there.
/// </summary>
public class StartViewModel : BaseViewModel, IOmgBundleUpdateServiceCallback
{
	
	
	/// <summary>
	/// IDS starts at WaitCallback and is moved to Error or Complete by OnInitialDownloadFailure and
	/// OnInitialDownloadComplete; within this class the value is read by CheckOnEnterGame's log
	/// line.
	/// </summary>
	public enum InitialDownloadState
	{
		InitialDownload_WaitCallback,
		InitialDownload_Error,
		InitialDownload_Complete,
	}
	
	/// <summary>
	/// CFU follows the same pattern for the check-for-update phase, set by OnCheckForUpdateFailure
	/// and OnCheckForUpdateComplete and printed by CheckOnEnterGame.
	/// </summary>
	public enum CheckForUpdateState
	{
		CheckForUpdate_WaitCallback,
		CheckForUpdate_Error,
		CheckForUpdate_Complete,
	}
	
	private string _LabelText;
	/// <summary>
	/// The setter raises the change notification on every assignment, including a repeat of the
	/// current value, because it writes the field directly instead of going through an equality
	/// check.
	/// </summary>
	public string LabelText
	{
		get { return _LabelText; }
		private set
		{
			_LabelText = value; // No need for SetProperty()
			RaisePropertyChanged(() => LabelText);
		}
	}
	
	private ICommand _PostInitCommand;
	/// <summary>
	/// Created on first read and cached, so every binding receives the same MvxCommand instance,
	/// which runs PostInit when executed.
	/// </summary>
	public ICommand PostInitCommand
	{
		get
		{
			return _PostInitCommand
				?? (_PostInitCommand = new MvxCommand(PostInit));
		}
	}
	
	/// <summary>
	/// Backing stream and writer for the Loading.dbg trace; sw being non-null is the test LogState
	/// and CloseLogger use for whether the trace is active.
	/// </summary>
	private FileStream fs;
	private StreamWriter sw;

	/// <summary>
	/// Opens the trace once: while fs is non-null further calls do nothing. Any exception in the
	/// open sequence is logged to the Unity console and leaves sw null, so LogState silently writes
	/// nothing for the rest of the run.
	/// </summary>
	public void InitFileLogger()
	{

		if (fs == null)
		{
			try
			{
				string FilePath = string.Empty;
				FilePath = StoragePath.Instance.GetSecureDocumentPath();
				FilePath += "/Loading.dbg";
				
				
				// Size cap: a trace larger than 32 * 1024 = 32768 bytes is deleted and a new one
				// started, so an install's trace cannot grow without bound across many launches.
				if (File.Exists(FilePath))
				{
					
					FileInfo fi = new FileInfo(FilePath);
					if (fi.Length > 32 * 1024)
						File.Delete(FilePath);
				}
				
				// FileMode.Append keeps earlier sessions' lines below the cap, and FileShare.Read
				// allows other readers to open the file while this handle holds it for writing.
				fs = File.Open(FilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
				if (fs != null)
				{
					sw = new StreamWriter(fs);
					sw.WriteLine("Date Start:" + DateTime.Now);
					// Flushed right away so the start stamp reaches disk even if loading crashes
					// before the next write.
					sw.Flush();
				}
			}
			catch (Exception e)
			{
				Debug.Log("Something happened:" + e.Message);
				sw = null;
			}
		}


	}
	/// <summary>
	/// Keyed on sw: the writer is flushed and closed before the stream. fs itself is left assigned,
	/// so a later InitFileLogger call sees it non-null and does not reopen the trace.
	/// </summary>
	public void CloseLogger()
	{
		if (sw != null)
		{
			sw.Flush();
			sw.Close();
			if (fs != null)
				fs.Close();
			sw = null;
		}
	}
	
	/// <summary>
	/// Prefixes each line with "message:" and flushes immediately; null or empty messages are
	/// skipped, and any write exception is swallowed so tracing can never interrupt loading.
	/// </summary>
	public void LogState(string message)
	{
		try
		{
			if (sw != null && !string.IsNullOrEmpty(message))
			{
				sw.WriteLine("message:" + message);
				sw.Flush();
			}
		}
		catch (Exception e)
		{
			
		}
		
	}
	
	private string _loadState = "Uninit";
	/// <summary>
	/// Every assignment is echoed to the trace through LogState; BundleState and FinishBundleUpdate
	/// route their values through here, so the trace records the sequence of loading phases.
	/// </summary>
	public string LoadState
	{
		get { return _loadState; }
		set 
		{
			_loadState = value;
			LogState(_loadState);
		}
	}
	
	private bool _isRecoveryMode;
	/// <summary>
	/// In-memory copy of the "RecoveryMode" preference. The persisted preference is what survives a
	/// restart, and OnEnterGame's continuation reloads this field from it before deciding which
	/// loading path to take.
	/// </summary>
	private bool IsRecoveryMode
	{
		get { return _isRecoveryMode; }
		set
		{
			_isRecoveryMode = value;
		}
	}
	
	public StartViewModel()
	{
		
	}
	
	/// <summary>
	/// Created in Init and handed to the UserDataService built in StartLoadDB; its stopwatches time
	/// the session, the loading and any initial bundle download.
	/// </summary>
	public UserStatLogger TempUserStatLogger;
	
	/// <summary>
	/// Set by Init when this is the first session on a new calendar day; GetConfig uses it to send
	/// daily events and OnEnterGame's continuation to reset daily assist counters.
	/// </summary>
	public bool IsNewDay;
	
	
	/// <summary>
	/// Runs from PostInitCommand. Character and furniture data is registered before their list view
	/// models are shown, and the file trace is closed here, after which LoadState changes are no
	/// longer written to disk.
	/// </summary>
	private void PostInit()
	{
		
		// Blocks on both UserDataService initialisation waits before any registration below reads
		// data; StartLog and StopLog bracket the rest of the method.
		UserDataService.Instance.WaitThreadInit();
		UserDataService.Instance.WaitThreadInit2();
		UserDataService.Instance.StartLog();
		// 註冊角色、家具、VM
		OurMallGame.Data.DataRepo.RegisterCharacters();
		OurMallGame.Data.DataRepo.RegisterFurnitures();
		
		ShowViewModel<CharacterListViewModel>();
		ShowViewModel<FurnitureListViewModel>();
		Clear();
		
		// GameController Init -> MainMenuViewModel
		ShowViewModel<MainMenuViewModel>();
		// After the main menu's, so its pause saves before this closes the database (resume: start first).
		Subscribe<PauseGameMessage>(PauseGame);
		StatisticsService.LogEnterGame();
		// From here on LogState writes nothing, because CloseLogger nulls the writer.
		CloseLogger();
		UserDataService.Instance.StopLog();
		UserDataService.Instance.ListAccess();
	}
	
	public static bool UseETC2
	{
		get
		{
			return false;
		}
	}
	
	// Call at first time
	public void Init()
	{
		// The trace must be open before anything assigns LoadState or BundleState, otherwise those
		// phase names are not recorded.
		InitFileLogger();
		TempUserStatLogger = new UserStatLogger();
		// SessionNumber is bumped on every Init call, while DaysPlayed below only changes on the
		// first session of a day.
		TempUserStatLogger.SessionNumber++;
		
		var now = UnbiasedTime.Instance.Now();
		
		// The day is compared as a "month_day_year" string built from UnbiasedTime; the first
		// session on a new day bumps DaysPlayed, stores the new string, logs the new-day event,
		// clears both contest shown-today flags and sets IsNewDay, while later sessions the same
		// day skip the block.
		var today = now.ToString("M_d_yyyy");
		if (TempUserStatLogger.LastPlayDate != today)
		{
			TempUserStatLogger.DaysPlayed++;
			TempUserStatLogger.LastPlayDate = today;
			
			
			Mvx.Resolve<StatisticsService>().LogNewDayFirstSession();
			
			ContestService.BoutiqueContestShownToday = false;
			ContestService.FashionContestShownToday = false;
			
			IsNewDay = true;
		}
		
		// SessionTime and LoadingTime start here; DownloadingBundleTime is started separately,
		// only when an initial download actually reports progress.
		TempUserStatLogger.SessionTime.Start();
		TempUserStatLogger.LoadingTime.Start();
		Mvx.Resolve<StatisticsService>().LogLoadingStart();
		
		OmgGoogleAnalyticsService.Instance.SetUserID(string.Empty);
		OmgGoogleAnalyticsService.Instance.LogScreen("Loading");
		OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Loading Start", null, 1);
		OmgGoogleAnalyticsService.Instance.StartLoadTimer();
		
		FileRequestManager.Instantiate(StoragePath.Instantiate(ApplicationDetails.CurrentDetails), PlatformFileUtilities.Instantiate());
		
		// Platform ggl receives the "Masked" variants of the eyelash, hair, default and eye
		// shaders; every other platform gets the unmasked variants. The limb, skin and face
		// shaders are "Diffuse" in both branches.
		if(BuildPlatform.GetCurrentPlatform() == BuildPlatform.Platform.ggl)
		{
			EvdaFen.Efa.EfaLoader.DefaultEyeLashShader	=	"Transparent/Cutout/Diffuse TwoSided Masked B";
			EvdaFen.Efa.EfaLoader.DefaultHairShader		=	"Transparent/Cutout/Diffuse TwoSided Masked";
			EvdaFen.Efa.EfaLoader.DefaultShader			=	"Transparent/Cutout/Diffuse TwoSided Masked B";
			EvdaFen.Efa.EfaLoader.DefaultEyeShader		=	"Elvoria/Surface/Eye Masked";
			
			EvdaFen.Efa.EfaLoader.DefaultLowerLimbsShader	=	"Diffuse";
			EvdaFen.Efa.EfaLoader.DefaultSkinShader			=	"Diffuse";
			EvdaFen.Efa.EfaLoader.DefaultUpperLimbsShader	=	"Diffuse";
			EvdaFen.Efa.EfaLoader.DefaultFaceShader			=	"Diffuse";
		}
		else
		{
			//Custom shaders for avatar: Two Sided Transparent Cutout + Two Sided Transparent Cutout + Eye
			EvdaFen.Efa.EfaLoader.DefaultEyeLashShader	=	"Transparent/Cutout/Diffuse TwoSided B";
			EvdaFen.Efa.EfaLoader.DefaultHairShader		=	"Transparent/Cutout/Diffuse TwoSided";
			EvdaFen.Efa.EfaLoader.DefaultShader			=	"Transparent/Cutout/Diffuse TwoSided B";
			EvdaFen.Efa.EfaLoader.DefaultEyeShader		=	"Elvoria/Surface/Eye";
			
			EvdaFen.Efa.EfaLoader.DefaultLowerLimbsShader	=	"Diffuse";
			EvdaFen.Efa.EfaLoader.DefaultSkinShader			=	"Diffuse";
			EvdaFen.Efa.EfaLoader.DefaultUpperLimbsShader	=	"Diffuse";
			EvdaFen.Efa.EfaLoader.DefaultFaceShader			=	"Diffuse";
		}
		
		if (UseETC2)
		{
			EvdaFen.Efa.EfaLoader.DefaultEyeShader			=	"Elvoria/Surface/Eye";
			EvdaFen.Efa.EfaLoader.DefaultEyeLashShader		=	"Transparent/Diffuse TwoSided";
			EvdaFen.Efa.EfaLoader.DefaultFaceShader			=	"Standard (Specular setup)";
			EvdaFen.Efa.EfaLoader.DefaultHairShader			=	"Standard (Specular setup)";
			

			
			EvdaFen.Efa.EfaLoader.DefaultLowerLimbsShader	=	"Standard (Specular setup)";
			EvdaFen.Efa.EfaLoader.DefaultShader				=	"Standard (Specular setup)";
			EvdaFen.Efa.EfaLoader.DefaultSkinShader			=	"Standard (Specular setup)";
			EvdaFen.Efa.EfaLoader.DefaultUpperLimbsShader	=	"Standard (Specular setup)";
		}
		
		EvdaFen.Efa.EfaLoader.PrewarmShaders();
		
		
		
		
		// The pool is started before the bundle update begins; InitGameController later queues
		// PreloadContestAndCheck onto it.
		ThreadService.SmartThreadPool.Start();
		try
		{
			if(Preferences.Instance.ApplicationPreferences.IsAppVersionChanged && !Preferences.Instance.ApplicationPreferences.IsNewlyInstalled)
			{
			}
		}
		catch(Exception e)
		{
			
		}
		
		// Loading now continues through the bundle service callbacks below rather than returning
		// to Init.
		StartBundleUpdate();
	}
	
	/// <summary>
	/// Final startup stage, reached from OnEnterGame's continuation when not in recovery mode or
	/// from WaitForPackingList once the recovery download finishes; it needs the database connected
	/// and UserDataService initialised.
	/// </summary>
	private void InitGameController()
	{
		
		using(new UnityAutoProfiler("SVM InitGame User unlock check") )
		{
			// Only oversized unlock tables are reported: 5001 rows logs an event with ItemsCount
			// 5001, while exactly 5000 logs nothing.
			var userUnlockCount =  UserDataService.Connection.Table<UserUnlockItem>().Count();
			if (userUnlockCount > 5000)
			{
				var logData = new Dictionary<string, object> ();
				logData.Add("ItemsCount",userUnlockCount);
				StatisticsService.LogEvent("UserUnlock",logData);
			}
		}
		
		using(new UnityAutoProfiler("SVM InitGame UserDataService") )
		{
			BundleState = "Starting";
			
			// ResumeGame reconnects the DatabaseManager that PauseGame disconnects; it is
			// subscribed here, after the database is ready, so a resume before this point does
			// nothing in this class.
			Subscribe<ResumeGameMessage>(ResumeGame);
			
			GameController.Instance.Init(UserDataService);
			
			// Runs after GameController.Init but before the game-time recalculation below, so the
			// booster caps are based on the GameTime value that was loaded from the save.
			CheckBoostTimer();
			
			//OMG-2786
			if (UserDataService.UserData.IsFirstLaunch)
			{
				// On a first launch the sign-out time is passed as both the second and the third
				// argument, so no gap between sign-out and now is counted; otherwise the current
				// unbiased time in UTC is the third argument.
				UserDataService.SaveGameTime ();
				GameTime.Calculate (UserDataService.UserData.GameTime, UserDataService.UserData.SignOutTime, UserDataService.UserData.SignOutTime);
			} else {
				GameTime.Calculate (UserDataService.UserData.GameTime, UserDataService.UserData.SignOutTime, UnbiasedTime.Instance.Now ().ToUniversalTime ());
			}
		}
		
		// The tick uses the CurrentGameTime just produced by GameTime.Calculate, so it has to stay
		// after that call.
		UserDataService.GameTick(GameTime.CurrentGameTime);
		
		// Offline-time logging is deferred to the main-thread queue instead of being called inline
		// here.
		UIThreadDispatcher.Instance.EnqueueOnMainThread (() => {
			StatisticsService.LogOfflineTime();
		});
		
		// Contest data is refreshed only outside challenge maintenance. On success
		// PreloadContestAndCheck runs on a pool thread; a single MoveNext executes its whole body
		// because its only yield is the final yield break. A failed refresh is ignored, so the
		// contest service is not marked ready in that case.
		if (!GameController.Instance.IsChallengeMaintain)
		{
			using(new UnityAutoProfiler("SVM InitGame challenge maintenance") )
			{
				GameController.Instance.ContestService.InitUpdate(
					(bool success, int errorCode) =>
					{
						if (success)
						{
							ThreadService.SmartThreadPool.QueueWorkItem(() =>{
								PreloadContestAndCheck().MoveNext();
							});
							
						}
					});
			}
		}
		
		// Checks which bundles are already present once the controller and contest refresh have
		// been started.
		GameController.Instance.OmgBundleUpdateService.PreCheckBundleDownloaded();
		
		// aTimer and swstart are started in OnEnterGame, which is the only route into this method,
		// so they are set here; stopping the AutoReset-false timer cancels the EnterGameTimeout
		// report when startup completes within its 120000 ms interval.
		aTimer.Stop();
		swstart.Stop();
		
		// The elapsed milliseconds since OnEnterGame are logged as GameStartTime; any failure
		// while logging is swallowed so it cannot abort startup.
		try{
			var logData = new Dictionary<string,object>();
			logData.Add("GameStartTime",swstart.ElapsedMilliseconds);
			StatisticsService.LogEvent("GameStartTime",logData);
		}catch(Exception e){
		}
	}
	
	/// <summary>
	/// Chooses between a winner popup for players who cannot join a contest and the player's own
	/// result popup otherwise, then marks the contest service ready, refreshes the enterable
	/// contest count and resumes an active boutique contest when that service exists.
	/// </summary>
	IEnumerator PreloadContestAndCheck()
	{
		using(new UnityAutoProfiler("SVM PreloadContestCheck") )
		{
			
			if (!GameController.Instance.ContestService.CanJoinContest)
			{
				PreloadContestWinner();
			}
			else
			{
				PreloadContestResult ();
			}
			
			
			GameController.Instance.ContestService.IsContestServiceReady = true;
			UserDataService.UserData.UserContestCount = GameController.Instance.ContestService.GetCanEnterCount();
			
			if(GameController.Instance.ContestRequirementService != null){
				GameController.Instance.ContestRequirementService.ResumeActiveBoutiqueContest();
			}
			
			yield break;
		}
	}
	
	/// <summary>
	/// Caps cloud restores: the counter drops on each backup download, so calls one to three
	/// proceed (3 to 2 to 1 to 0) and a fourth call logs an error and returns without invoking its
	/// continuation.
	/// </summary>
	private int retryCount = 3;
	
	/// <summary>
	/// Downloads the latest cloud backup to a folder, then on the main thread copies each
	/// downloaded file into the secure document path, overwriting existing files, and finally
	/// reruns StartLoadDB with the same continuation so the restored database passes through
	/// Upgrade and CheckRecovery again.
	/// </summary>
	public void TryRestoreFromCloud(System.Action ContinueLoadCallback = null){
		
		if(retryCount <= 0){
			Debug.LogError("Truly I feel for you!!!!!!");
			return;
		}
		StandardCloudBackupManager.GetLatestBackup((path)=>{
			
			Debug.LogError("downloaded:" + path);
			retryCount --;
			UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
				var files = System.IO.Directory.GetFiles(path);
				Debug.Log("Numfile downloaded for backup:" + files.Length);
				
				foreach (var file in files)
				{
					var realName = System.IO.Path.GetFileName(file);
					Debug.Log("Doing downloaded file:" + realName);
					try
					{
						var toPath = StoragePath.Instance.GetSecureDocumentPath(realName);
						File.Copy(file, toPath,true);
						// Preferences is re-created after each successful copy before RecoveryMode
						// is set and saved, so the flag is written after whatever file has just
						// been copied into place; a failed copy skips the flag for that file.
						Preferences.Instantiate(StoragePath.Instance, ApplicationDetails.CurrentDetails);
						Preferences.Instance.SetBool("RecoveryMode", true);
						Preferences.Instance.Save();
					
						IsRecoveryMode = true;
						
					}
					catch(System.Exception e){
						Debug.LogError("File copy failed:" + e.Message);
					}
					if(realName.EndsWith(".db")){
						Debug.Log("Copying:" + realName);
						var toPath = StoragePath.Instance.GetSecureDocumentPath(realName);
						
						try
						{
							File.Copy(file, toPath,true);
						}
						catch(System.Exception e){
							Debug.LogError("File copy failed:" + e.Message);
						}
						if(realName.Equals("user.db")){
							try{
								var dbn = new DatabaseManager();
								dbn.Name = "user.db";
								dbn.AttachmentNames = new string[]{"app.db"};
								dbn.Connected += connection => 
								{
									dbn.Upgrade(ApplicationDetails.CurrentDetails.GetApplicationVersion());
									dbn.Disconnect();
								};
							}
							catch(Exception e){
								Debug.LogError("user db connect error " + e.Message);
							}
						}
						
					}
				}
				Debug.LogError("Enqueue restart:" + retryCount);
				// Reached once after all files are handled, even if some copies failed.
				StartLoadDB(ContinueLoadCallback);
			});
		});
	}
	
	/// <summary>
	/// Invokes the continuation synchronously, so StartLoadDB's whole body runs inline inside this
	/// call.
	/// </summary>
	private void CheckStreamingAssetsUpdate(System.Action ContinueLoadCallback = null)
	{
		ContinueLoadCallback.Invoke();
	}
	
	
	
	/// <summary>
	/// May run several times per launch (from OnEnterGame, TryRestoreFromCloud and ShowWaitAlert);
	/// each run builds a new UserDataService and DatabaseManager and re-registers both as
	/// singletons, replacing earlier registrations. The continuation only runs if CheckRecovery is
	/// reached and queues it.
	/// </summary>
	private void StartLoadDB(System.Action ContinueLoadCallback = null)
	{
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:StartLoadDB started");
		
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:CheckStreamingAssetsUpdate");
		CheckStreamingAssetsUpdate(()=>{
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("CheckStreamingAssets Callback");
			// This must be created here
			// This is because database depends on userstatstuff
			var userDataService = new UserDataService();
			// The stat logger is attached before the singleton is registered, as the existing note
			// requires, so anything resolving UserDataService already sees the session's logger.
			userDataService.UserStatLogger = TempUserStatLogger;
			Mvx.RegisterSingleton<UserDataService>(userDataService);
			UserDataService = userDataService;
			
			
			// Register DatabaseManager
			
			// Check if the database is a pre-saved file.
			// We need to copy a file form permstore to document.
			var databaseManager = new DatabaseManager();
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Check USerDB");
			
			databaseManager.CheckUserDB();
			databaseManager.Name = "user.db";
			databaseManager.AttachmentNames = new string[] {"app.db"};
			try
			{
				// Fires on every connect, including the reconnect at the end of Upgrade, the one
				// in the OnEnterGame continuation and resumes: it publishes the connection
				// globally and to UserDataService, unpauses the main menu when it exists, and runs
				// at most one queued IAP action, so with two queued actions the second waits for a
				// later connect.
				databaseManager.Connected += connection => {
					EvdaFenCrashReporter.StaticLogBreadCrumbs("DBManager Connected");
					EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = connection;
					userDataService.Connection = connection;
					
					if (GameController.Instance != null && GameController.Instance.MainMenuViewModel != null) {
						GameController.Instance.MainMenuViewModel.IsPaused = false;
					}
					if (userDataService.IapQueue.Count > 0) {
						var dbAction = userDataService.IapQueue.Dequeue();
						if (dbAction != null)
							dbAction.Invoke();
					}
					
				};
				
				// Clears both connection references so they stay null until the next Connected.
				databaseManager.Disconnected += () => {
					EvdaFenCrashReporter.StaticLogBreadCrumbs("DBManager Disconnected");
					EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = null;
					userDataService.Connection = null;
				};
				
				Mvx.RegisterSingleton<DatabaseManager>(databaseManager);
			} catch (Exception ex) {
				var ex2 = new Exception("StartupError E1:" + ex.Message);
				Debug.LogException(ex2);
			}
			try
			{
				
				// Upgrade disconnects, edits the database files over direct connections and
				// reconnects at the end. An exception from it, GetConfig, social setup or
				// CheckRecovery lands in the catch below, which disconnects and leaves loading
				// stopped because the continuation is never queued.
				Upgrade(databaseManager);
				
				EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Register SocialMedia");
				GetConfig();
				Setup.RegisterSocialMediaService();
				
				EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Database Check Recovery");
				CheckRecovery(ContinueLoadCallback);
				
			}
			catch(Exception e){
				var ex2 = new Exception("StartupError E2:" + e.Message);
				Debug.LogException(ex2);
				Debug.LogException(e);
				
				// Disconnect is only attempted while connected, and any error from it is ignored
				// so the original exception stays the one logged.
				try{ 
					if(databaseManager.IsConnected){
						databaseManager.Disconnect();
					}
				}catch{}
			}
			
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:CheckStreamingAssetsUpdate done");
			
		});
		
	}
	
	/// <summary>
	/// Decides whether to offer a cloud restore. It disconnects the manager and reads user row 1
	/// through its own read-only SQLite connection; the continuation is always queued on the main
	/// thread rather than called directly, unless the player accepts the restore, in which case
	/// TryRestoreFromCloud takes over.
	/// </summary>
	void CheckRecovery(System.Action ContinueLoadCallback = null)
	{
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup StartCheck Recovery");
		BundleState = "Check Recovery";
		
		var enableRecovery = true;
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup RecoveryCheck Disconnecting DBManager");
		var databaseManager = Mvx.Resolve<DatabaseManager>();
		databaseManager.Disconnect();
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup RecoveryCheck Checking cloud");
		
		// The prompt is only possible when the cloud backup metadata exists and carries a
		// user_level value.
		if(enableRecovery && StandardCloudBackupManager.latestData != null && StandardCloudBackupManager.latestData["user_level"] != null){
			//Need to compare a local
			
			var clouduserlevel = 0;
			// TryParse leaves 0 on failure, so an unparsable cloud level only triggers the prompt
			// if the local level is below 0; for example cloud "12" against local level 8 prompts,
			// cloud "12" against 15 does not.
			int.TryParse(StandardCloudBackupManager.latestData["user_level"].ToString(),out clouduserlevel);
				
			var dbPath = EvdaFen.IO.StoragePath.Instance.GetSecureDocumentPath("user.db");
			using (var dbCon = new SQLite.SQLiteConnection(dbPath, readOnly: true))
			{
				var userData = dbCon.Find<UserData>(1);
				
				if(userData.UserLevel < clouduserlevel){
					// WaitAndShowAlertAction delays the dialog until no other alert is open,
					// polling every half second.
					UIThreadDispatcher.Instance.EnqueueOnMainThread(WaitAndShowAlertAction(()=>{
						// The shown backup time is the parsed upload_time when present, otherwise
						// LastBackupDateTime.
						var dialog = AlertFactory.CreateCloudBackupConfrimAlert(
							clouduserlevel, userData.UserLevel,
							StandardCloudBackupManager.latestData!=null && StandardCloudBackupManager.latestData["upload_time"]!=null? StandardCloudBackupManager.StringToDateTime(StandardCloudBackupManager.latestData["upload_time"].ToString()):StandardCloudBackupManager.LastBackupDateTime
						);
						// The first callback starts the restore, transfers player preferences and
						// records recovery mode and a new backup time; the second skips the
						// restore and continues loading on the main thread.
						ShowAlert(dialog, ()=>{
							TryRestoreFromCloud(ContinueLoadCallback);
							StatisticsService.LogTransferPlayerPreferences ("startviewmodel-checkRecoverymode");
							Setup.TransferPlayerPreferences(true);
							
							// Make sure next time it won't be displayed again
							// In case user crash before finish cloud restoration.
							Preferences.Instance.SetBool("RecoveryMode", true);
							Preferences.Instance.Save();
							
							IsRecoveryMode = true;
							// Stamped in UTC, the same form used when comparing or displaying
							// backup times elsewhere in this flow.
							StandardCloudBackupManager.LastBackupDateTime = DateTime.Now.ToUniversalTime();
							OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Recovery Mode Start", "1", 1);
						}, ()=>{
							
							UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
								ContinueLoadCallback.Invoke();
							});
						});
					}));
					
				}
				else{
					EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup StartCheck Recovery Done 1");
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
						ContinueLoadCallback.Invoke();
					});
				}
				
			}
		}else{
			EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup StartCheck Recovery Done 2");
			UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
				ContinueLoadCallback.Invoke();
			});
		}
		
		
	}
	
	/// <summary>
	/// Polls every half second until no alert is open, then shows the backup-unavailable dialog;
	/// one choice continues loading, the other reruns StartLoadDB with the same continuation so the
	/// whole load is attempted again.
	/// </summary>
	public IEnumerator ShowWaitAlert(System.Action ContinueLoadCallback)
	{
		IMvxUserInteraction userDialog = Mvx.Resolve<IMvxUserInteraction>();
		while(userDialog.IsAlertExist)
		{
			yield return new ContinueAfterSeconds(0.5f);
		}
		var dialog = AlertFactory.Create("Database Backup Unavailable", "Continue with game?", true, "Okay");
		Debug.Log("Showing the alert!!!!");
		ShowAlert(dialog, ()=>{
			
			UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
				ContinueLoadCallback.Invoke();
			});
		}, ()=>{
			
			Debug.Log("We want to wait!!!!!!");
			UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
				StartLoadDB(ContinueLoadCallback);
			});
		});
		yield break;
	}
	
	/// <summary>
	/// Walks the finished contest ids in order, skipping ids missing from ContestDictionary and
	/// contests already viewed. A contest whose type already had its popup today is passed over and
	/// the loop moves on; the first unviewed contest that may show a popup gets an update request
	/// and the loop breaks, so at most one request is made per call.
	/// </summary>
	void PreloadContestWinner()
	{
		List<int> finishedContestIdList = GameController.Instance.ContestService.FinishedContestIdList;
		foreach (var finishedContestId in finishedContestIdList)
		{
			if (GameController.Instance.ContestService.ContestDictionary.ContainsKey(finishedContestId))
			{
				var finishedContest = GameController.Instance.ContestService.ContestDictionary[finishedContestId];
				bool canShowPopup = true;
				
				
				// Each flag suppresses only its own contest type; a contest marked as both
				// boutique and fashion is suppressed if either flag is set.
				if (finishedContest.IsBoutiqueContest && ContestService.BoutiqueContestShownToday)
				{
					canShowPopup = false;
				}
				
				
				if (finishedContest.IsFashionContest && ContestService.FashionContestShownToday)
				{
					canShowPopup = false;
				}
				
				if (!finishedContest.IsViewed)
				{
					if (canShowPopup)
					{
						GameController.Instance.ContestService.UpdateContestAndTopTen(finishedContest, delegate(bool success, int errorCode) {
							if (success)
							{
								// Both branches do the same work, but off the main thread the
								// whole block is queued to the main thread first, so GetTopTenList
								// and the image load are always started from the main thread.
								if (EvdaFen.Threading.ThreadService.IsMainThread)
								{
									List<OurMallGame.Services.ContestService.TopTenData> topTenList = GameController.Instance.ContestService.GetTopTenList(finishedContest);
									if (topTenList != null && topTenList.Count > 0)
									{
										
										// Only the first top-ten entry is used as the winner; an
										// empty or null list queues nothing.
										OurMallGame.Services.ContestService.TopTenData topTenData = topTenList[0];
										
										OurMallGame.Services.ContestService.ResultPopupData resultPopupData = new OurMallGame.Services.ContestService.ResultPopupData();
										resultPopupData.Contest = finishedContest;
										resultPopupData.WinnerData = topTenData;
										
										
										EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(OurMallGame.Services.ContestService.LoadImageAsyncEnumerator(topTenData.RecordId, topTenData.ImagePath, delegate(int rid, bool load_success, byte[] rawData) {
											
											// The popup is added to the winner queue only after
											// the winner image loads; a failed load drops it.
											if(load_success)
											{
												resultPopupData.WinnerImageRaw = rawData;
												GameController.Instance.ContestService.ContestWinneropupDataQueue.Add(resultPopupData);
											}
										}));
									}
								}
								else
								{
									EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
										
										List<OurMallGame.Services.ContestService.TopTenData> topTenList = GameController.Instance.ContestService.GetTopTenList(finishedContest);
										if (topTenList != null && topTenList.Count > 0)
										{
											
											OurMallGame.Services.ContestService.TopTenData topTenData = topTenList[0];
											
											OurMallGame.Services.ContestService.ResultPopupData resultPopupData = new OurMallGame.Services.ContestService.ResultPopupData();
											resultPopupData.Contest = finishedContest;
											resultPopupData.WinnerData = topTenData;
											
											
											EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(OurMallGame.Services.ContestService.LoadImageAsyncEnumerator(topTenData.RecordId, topTenData.ImagePath, delegate(int rid, bool load_success, byte[] rawData) {
												
												if(load_success)
												{
													resultPopupData.WinnerImageRaw = rawData;
													GameController.Instance.ContestService.ContestWinneropupDataQueue.Add(resultPopupData);
												}
											}));
										}
									});
								}
							}
						}, false);
						break;
					}
					
				}
			}
		}
	}
	
	/// <summary>
	/// Handles only the first uncollected contest, and only when the player has a UserContest
	/// record for it. After a successful update it builds result popup data with the score, reward
	/// flags and reward item, then loads two images before queueing the popup.
	/// </summary>
	void PreloadContestResult()
	{
		Stopwatch sw = new Stopwatch();
		sw.Start();
		
		List<OurMallGame.Models.DB.Contest> contestList = GameController.Instance.ContestService.GetUncollectedContestList();
		
		if (contestList.Count > 0)
		{
			
			OurMallGame.Models.DB.Contest contest = contestList[0];
			OurMallGame.Models.DB.UserContest userContest = GameController.Instance.ContestService.GetUserContest(contest.ContestId);
			
			if (userContest != null)
			{
				
				GameController.Instance.ContestService.UpdateContestAndTopTen(contest, delegate(bool success, int errorCode) {
					if (success)
					{
						// Score comes from the player's ranking, the total entrant count and the
						// contest's base percent; the contest-reward fix in Upgrade compares the
						// same function's result against GreatResultPercent.
						int score = OurMallGame.Services.ContestService.GetScore(userContest.Ranking, userContest.TotalUser, contest.BasePercent);
						
						List<OurMallGame.Services.ContestService.TopTenData> topTenList = GameController.Instance.ContestService.GetTopTenList(contest);
						
						if (topTenList != null && topTenList.Count > 0)
						{
							
							OurMallGame.Services.ContestService.TopTenData topTenData = topTenList[0];
							
							OurMallGame.Services.ContestService.ResultPopupData resultPopupData = new OurMallGame.Services.ContestService.ResultPopupData();
							resultPopupData.Contest = contest;
							resultPopupData.UserContest = userContest;
							resultPopupData.WinnerData = topTenData;
							resultPopupData.Score = score;
							// The argument selects the reward kind here: 0 fills IsGemRewarded, 2
							// IsCoinRewarded and 1 IsItemRewarded.
							resultPopupData.IsGemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest,0);
							resultPopupData.IsCoinRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest,2);
							resultPopupData.IsItemRewarded = GameController.Instance.ContestService.CanShowGoodGreatRewardInResult(contest,1);
							
							Item rewardItem = this.UserDataService.GetItem(contest.RewardGreatValue);
							resultPopupData.RewardItem = rewardItem;
							
							
							// Shared by both image callbacks: whichever successful load arrives
							// second sees 2 and queues the popup, provided the contest background
							// is already downloaded at that moment. If either load fails the count
							// never reaches 2 and nothing is queued.
							int loadedCount = 0;
							
							EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(OurMallGame.Services.ContestService.LoadImageAsyncEnumerator(userContest.ServerRecordId, userContest.SubmittedPath, delegate(int rid, bool load_success, byte[] rawData) {
								
								if(load_success)
								{
									loadedCount ++;
									
									resultPopupData.UserSubmittedImageRaw = rawData;
									
									if (loadedCount == 2 && GameController.Instance.OmgBundleUpdateService.IsContestBgDownloaded(contest))
									{
										GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(resultPopupData);
									}
								}
							}));
							
							EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(OurMallGame.Services.ContestService.LoadImageAsyncEnumerator(topTenData.RecordId, topTenData.ImagePath, delegate(int rid, bool load_success, byte[] rawData) {
								
								if(load_success)
								{
									loadedCount ++;
									
									resultPopupData.WinnerImageRaw = rawData;
									
									if (loadedCount == 2 && GameController.Instance.OmgBundleUpdateService.IsContestBgDownloaded(contest))
									{
										GameController.Instance.ContestService.ContestResultPopupDataQueue.Add(resultPopupData);
									}
								}
							}));
						}
					}
				}, false);
				
			}
		}
		
		sw.Stop();
	}
	
	
	
	
	/// <summary>
	/// Stash for the global DAO connection and unit of work while Upgrade points them at a direct
	/// SQLite connection. Save and restore must pair one level deep: a second SaveDAOStatics before
	/// a restore would overwrite the stash, and the first saved connection would be lost.
	/// </summary>
	static private SQLite.ISQLiteConnection OldDAOConn;
	static private EvdaFen.Data.IUnitOfWork OldUOW;
	
	/// <summary>
	/// Points every DAO operation at the given connection and clears the unit of work, so record
	/// Save calls inside Upgrade write through that connection directly.
	/// </summary>
	static void SaveDAOStatics(SQLite.SQLiteConnection conn)
	{
		OldDAOConn = EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection;
		EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = conn;
		OldUOW = EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork;
		EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork = null;
	}

	/// <summary>
	/// Puts back what SaveDAOStatics stashed and clears the stash, ready for the next pair.
	/// </summary>
	static void RestoreDAOStatics()
	{
		EvdaFen.Data.IDataAccessObjectExtensionMethods.Connection = OldDAOConn;
		OldDAOConn = null;
		EvdaFen.Data.IDataAccessObjectExtensionMethods.UnitOfWork = OldUOW;
		OldUOW = null;
	}
	
	/// <summary>
	/// Runs with the manager disconnected and works on the files through its own SQLite
	/// connections. In order it prepares app.db, applies a one-time worn-item cleanup on three
	/// specific versions, recreates user.db when it is missing or was never played past first
	/// launch, ensures every user table and the user row exist, applies contest reward, VIP and
	/// game-time repairs, then reconnects the manager and transfers player preferences.
	/// </summary>
	static private void Upgrade (DatabaseManager databaseManager)
	{
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database started");
		
		databaseManager.Disconnect();
		
		Stopwatch sw = new Stopwatch();
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:DBManager Disconnected");
		
		var appDbPath = StoragePath.Instance.GetStreamingAssetsPath ("app.db");
		
		string appDbPathT;
		appDbPathT = StoragePath.Instance.GetApplicationStreamingAssetsPath ("app.db");
		
		var tempDbPath = StoragePath.Instance.GetTemporaryPath("app.db");
		
		// A copy in the temporary path takes priority over the shipped app.db and replaces the
		// working copy.
		if (File.Exists(tempDbPath))
		{
			sw.Reset();
			sw.Start();
			
			// While a temporary app.db exists it overwrites the working copy on every start, with
			// or without an existing working copy.
			File.Copy(tempDbPath, appDbPath, true);
			
			Debug.Log ("copy test app db=" + sw.Elapsed.TotalSeconds + "s");
		}
		else
		{
			sw.Reset();
			sw.Start();
			
			
			// The shipped app.db is copied only when no working copy exists yet, so an existing
			// working copy is not refreshed by this branch.
			if (File.Exists(appDbPathT) && !File.Exists(appDbPath))
			{
				PlatformFileUtilities.Instance.CopyFile("app.db", appDbPath);
				
				Debug.Log ("copy app db=" + sw.Elapsed.TotalSeconds + "s");
			}
		}
		
		
		var userDbPath = StoragePath.Instance.GetSecureDocumentPath("user.db");
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:SuperHack");
		
		// Limited to three exact application version strings, and guarded by a preference key so
		// the cleanup runs once per install; the key is only written when user.db exists at that
		// point.
		if (EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion == "2.34.0" || EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion == "4.34.0" || EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion == "3.33.4")
		{
			
			if (!Preferences.Instance.HasKey("jenny_conflict") && File.Exists(userDbPath))
			{
				using (SQLite.SQLiteConnection userDBConnection = new SQLite.SQLiteConnection(userDbPath, readOnly: false))
				{
					SaveDAOStatics(userDBConnection);
					
					// Looks up the save's character with CharacterId 11 and deletes its worn-item
					// rows for items 737 and 743; without that character nothing is deleted but
					// the preference key is still set.
					UserCharacter jenny = userDBConnection.Table<OurMallGame.Models.DB.UserCharacter>().Where(x => x.CharacterId == 11).FirstOrDefault();
					if (jenny != null)
					{
						var userCharacterWornItemCtrl = userDBConnection.Table<OurMallGame.Models.DB.UserCharacterWornItem>();
						var jennyUserCharacterWornItem = userCharacterWornItemCtrl.Where(x => x.UserCharacterId == jenny.UserCharacterId && (x.ItemId == 737 || x.ItemId == 743));
						if (jennyUserCharacterWornItem != null && jennyUserCharacterWornItem.Count() > 0)
						{
							foreach (UserCharacterWornItem record in jennyUserCharacterWornItem)
							{
								var itemId = record.ItemId;
								userDBConnection.Delete(record);
							}
						}
						
					}
					
					userDBConnection.Close();
					
					RestoreDAOStatics();
				}
				
				Preferences.Instance.SetInt("jenny_conflict", 1);
				Preferences.Instance.Save();
			}
			
		}
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Rebuild UserDB");
		
		
		if (File.Exists(userDbPath))
		{
			
			sw.Reset();
			sw.Start();
			
			OurMallGame.Models.DB.UserData userData;
			using (SQLite.SQLiteConnection userDBConnection = new SQLite.SQLiteConnection(userDbPath, readOnly: true))
			{
				
				userData = userDBConnection.Find<OurMallGame.Models.DB.UserData>(1);
				
				userDBConnection.Close();
			}
			
			
			// A missing row 1 or a save still flagged as first launch causes the file to be
			// deleted so the block below creates a fresh one; progress in such a save is
			// discarded.
			if (userData == null || userData.IsFirstLaunch)
			{
				File.Delete(userDbPath);
			}
		}
		
		if (!File.Exists(userDbPath))
		{
			
			sw.Reset();
			sw.Start();
			
			// Only reached for a new install or after the deletion above.
			databaseManager.CreateUserDb(userDbPath);
			
			Debug.Log ("create user db=" + sw.Elapsed.TotalSeconds + "s");
		}
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Reconnecting DBManager");
		
		sw.Reset();
		sw.Start();
		using (SQLite.SQLiteConnection userDBConnection = new SQLite.SQLiteConnection(userDbPath, readOnly: false))
		{
			SaveDAOStatics(userDBConnection);
			
			// CreateTable creates any missing table, so an older user.db gains tables added since
			// it was created; the full list has to be kept in step with the model classes.
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserCharacter>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserCharacterWornItem>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserData>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserFurniture>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserFurnitureInventory>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserSlot>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserProduct>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserQuest>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserTask>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserBoutique>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserWallpaperInventory>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserFloorTileInventory>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserUnlockItem>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserUnlockCharacter>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserContest>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserMannequinWornItem>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserCharacterEquipped>();	
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserSpecialDeal>();			
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserConfig>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserVIPRewardItem>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserMysteryBox>();
			userDBConnection.CreateTable<OurMallGame.Models.DB.UserMysterySet>();
			
			// A new save starts with its one user_data row: level 1, on its first launch.
			if (userDBConnection.Table<OurMallGame.Models.DB.UserData>().Count() == 0)
			{
				userDBConnection.Insert(new OurMallGame.Models.DB.UserData());
			}
			
			RestoreDAOStatics();
			
		}
		
		// Remember to handle reward item replace here.
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:check contest reward replace");
		{
			// Each entry maps a contest to the reward item that should replace its old reward.
			// Entries whose pref key is absent are always selected; entries whose key exists are
			// selected again only when ForceFixAgain is set and their FixCount exceeds the stored
			// count.
			var contestFixAll = new List<ContestFix>();
			
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny173, OldRewardItemId = 5265, NewRewardItemId = 10977 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny171, OldRewardItemId = 5249, NewRewardItemId = 11559 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny172, OldRewardItemId = 5286, NewRewardItemId = 11560 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny181, OldRewardItemId = 10976, NewRewardItemId = 5547 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.AllJenny212, OldRewardItemId = 11625, NewRewardItemId = 9492, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.AllJenny213, OldRewardItemId = 11625, NewRewardItemId = 9338, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny210, OldRewardItemId = 11625, NewRewardItemId = 9451, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny211, OldRewardItemId = 11625, NewRewardItemId = 9193, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny220, OldRewardItemId = 11625, NewRewardItemId = 9556, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny221, OldRewardItemId = 11625, NewRewardItemId = 9353, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny226, OldRewardItemId = 11625, NewRewardItemId = 9507, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny227, OldRewardItemId = 11625, NewRewardItemId = 9540, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny210, OldRewardItemId = 11625, NewRewardItemId = 9458, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny259, OldRewardItemId = 11625, NewRewardItemId = 9746, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.AllJenny214, OldRewardItemId = 11625, NewRewardItemId = 13401, FixCount=2 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny252, OldRewardItemId = 9434, NewRewardItemId = 13190 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny271, OldRewardItemId = 9434, NewRewardItemId = 13190 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny262, OldRewardItemId = 11779, NewRewardItemId = 13195 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny203, OldRewardItemId = 9756, NewRewardItemId = 13212 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny225, OldRewardItemId = 4382, NewRewardItemId = 13239 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny280, OldRewardItemId = 9626, NewRewardItemId = 13186 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny276, OldRewardItemId = 9318, NewRewardItemId = 13183 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny207, OldRewardItemId = 10089, NewRewardItemId = 13220 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny279, OldRewardItemId = 9632, NewRewardItemId = 13211 });
			contestFixAll.Add(new ContestFix{ ContestId = ContestId.Jenny283, OldRewardItemId = 9677, NewRewardItemId = 13245 });
			
			var contestFix = new List<ContestFix>();
			var rewardIdList = new List<int>();
			
			if (File.Exists(userDbPath))
			{
				foreach (var fix in contestFixAll)
				{
					// One preference key per contest id, formatted as fix_contest_ followed by the
					// numeric id.
					var prefKey = string.Format("fix_contest_{0}", (int)fix.ContestId);
					
					if (!Preferences.Instance.HasKey(prefKey))
					{
						contestFix.Add(fix);
					}
					else
					{
						if (fix.ForceFixAgain)
						{
							var nowCount = Preferences.Instance.GetInt(prefKey);
							if (fix.FixCount > nowCount)
							{
								contestFix.Add(fix);
							}
						}
					}
				}
				
				using (SQLite.SQLiteConnection userDBConnection = new SQLite.SQLiteConnection(userDbPath, readOnly: false))
				{
					SaveDAOStatics(userDBConnection);
					
					// The contest list is read from app.db while UserUnlockItem rows are read from
					// user.db; both are snapshots taken before any fix is applied.
					SQLite.SQLiteConnection appDBConnection = new SQLite.SQLiteConnection(appDbPath);
					var contestArray = appDBConnection.Table<OurMallGame.Models.DB.Contest>().ToList();
					
					var userUnlockItemArray = userDBConnection.Table<OurMallGame.Models.DB.UserUnlockItem>().ToList();
					
					// A fix only does anything when the player has a UserContest row; without one
					// the preference key is not written, so that fix is selected again on every
					// start.
					foreach (var fix in contestFix)
					{
						var prefKey = string.Format("fix_contest_{0}", (int)fix.ContestId);
						
						var contestId = (int)fix.ContestId;
						var userContestRecord = userDBConnection.Table<OurMallGame.Models.DB.UserContest>().Where(x => x.ContestId == contestId).FirstOrDefault();
						if (userContestRecord != null)
						{
							// rewardIdList stops the same replacement item from being granted
							// twice in one run: 13190 is the new item for two contests, so after
							// the first is handled the second still records its preference key but
							// skips the replacement.
							if (!rewardIdList.Contains(fix.NewRewardItemId))
							{
								var contestRecord = contestArray.Where(x => x.ContestId == contestId).FirstOrDefault();
								
								if (contestRecord != null)
								{
									var score = OurMallGame.Services.ContestService.GetScore(userContestRecord.Ranking, userContestRecord.TotalUser, contestRecord.BasePercent);
									
									// The replacement only applies when the player's score reached
									// the contest's great-result threshold; below it the fix is
									// still marked done.
									if (score >= (float)contestRecord.GreatResultPercent)
									{
										
										var unlockItemRecord = userUnlockItemArray.Where(x => x.UnlockId == fix.OldRewardItemId && x.UnlockType == "item").FirstOrDefault();
										
										//case: Unlock + Not reward					-> delete Unlock and add Replace Unlock
										//case: not Unlock + Rewarded				-> ignore Rewarded and add Replace Unlock
										//case: Unlock + Rewarded					-> delete Unlock and add Replace Unlock
										//case: not Unlock + not Rewarded			-> ignore
										
										if (unlockItemRecord != null || userContestRecord.Rewarded == 1)
										{
											if (unlockItemRecord != null)
											{
												userDBConnection.Delete(unlockItemRecord);
											}
											
											unlockItemRecord = new UserUnlockItem();
											
											unlockItemRecord.UnlockType = "item";
											unlockItemRecord.UnlockId = fix.NewRewardItemId;
											
											userDBConnection.Insert(unlockItemRecord);
										}
									}
								}
							}
							
							rewardIdList.Add(fix.NewRewardItemId);
							
							// Stores FixCount rather than 1, so a fix with FixCount 2 is only
							// redone by a ForceFixAgain entry whose FixCount is higher than 2.
							Preferences.Instance.SetInt(prefKey, fix.FixCount);
						}
					}
					
					Preferences.Instance.Save();
					
					appDBConnection.Close();
					
					userDBConnection.Close();
					
					RestoreDAOStatics();
				}
			}
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:check user vip point");
			
			if (File.Exists(userDbPath))
			{
				using (SQLite.SQLiteConnection userDBConnection = new SQLite.SQLiteConnection(userDbPath, readOnly: false))
				{
					SaveDAOStatics(userDBConnection);
					
					// One-time VIP repair: points from 1000 to 1500 inclusive are raised to 1500,
					// so 1200 becomes 1500 while 999 and 1501 are left alone. The key is saved
					// even if no user row exists.
					var prefKey = "fix_vip_level_v63";
					
					if (!Preferences.Instance.HasKey(prefKey))
					{
						var userData = userDBConnection.Table<OurMallGame.Models.DB.UserData>().FirstOrDefault();
						if (userData != null)
						{
							if (userData.UserVIP_Pt >= 1000 && userData.UserVIP_Pt <= 1500)
							{
								userData.UserVIP_Pt = 1500;
								userDBConnection.Update(userData);
							}
						}
						
						Preferences.Instance.SetInt(prefKey, 1);
						Preferences.Instance.Save();
					}
					
					userDBConnection.Close();
					
					RestoreDAOStatics();
				}
			}
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:fix game time and furnitures");
			
			if (File.Exists(userDbPath))
			{
				using (SQLite.SQLiteConnection userDbConn = new SQLite.SQLiteConnection(userDbPath, readOnly: false))
				{
					SaveDAOStatics(userDbConn);
					
					EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix part 1");
					
					//1583 Bad Hair day
					var userHair = userDbConn.Table<OurMallGame.Models.DB.UserCharacterWornItem>().Where(x => x.ItemId == 1583);
					if (userHair != null)
					{
						foreach (var hair in userHair)
						{
							hair.ItemId = 2885;
							hair.Save();
						}
					}
					
					EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix part 2");
					
					var userData = userDbConn.Table<OurMallGame.Models.DB.UserData>().FirstOrDefault();
					if (userData != null)
					{
						// When GameTime exceeds 10000000 the clock is rebased to zero and stored
						// furniture clean-up and slot receive times shift by the same amount,
						// clamped at 0. With GameTime 10000500, a NextCleanUpTime of 10000800
						// becomes 300 and a ReceiveTime of 10000000 becomes 0.
						var bug_limit = 10000000;
						if(userData.GameTime > bug_limit)
						{
							
							Dictionary<string,object> logData = new Dictionary<string, object>();
							var savedGameTime = userData.GameTime;
							logData.Add("user_data_game_time",userData.GameTime);
							var userFurniture = userDbConn.Table<OurMallGame.Models.DB.UserFurniture>().Where(x => x.NextCleanUpTime > 0).ToList();
							
							logData.Add("user_furnitures",userFurniture.Count);
							
							
							EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix Furniture time:" + userFurniture.Count);
							var count = 0;
							try{
								foreach (var record in userFurniture)
								{
									count++;
									record.NextCleanUpTime -= savedGameTime;
									if (record.NextCleanUpTime < 0)
									{
										record.NextCleanUpTime = 0;
									}
									record.Save();
								}
							}
							catch(Exception e){
								EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix Furniture done count error:" + userFurniture.Count);
								// The exception propagates out of Upgrade to StartLoadDB's catch,
								// which disconnects the manager and leaves loading stopped.
								throw e;
							}
							
							var userSlotArray = new List<OurMallGame.Models.DB.UserSlot>();
							
							var userSlot = userDbConn.Table<OurMallGame.Models.DB.UserSlot>().Where(x => x.ReceiveTime > 0).ToList();
							
							logData.Add("user_slots",userSlot.Count);
							userSlotArray.AddRange(userSlot);
							
							EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Fix UserSlot time");
							
							foreach (var record in userSlotArray)
							{
								record.ReceiveTime -= savedGameTime;
								if (record.ReceiveTime < 0)
								{
									record.ReceiveTime = 0;
								}
								record.Save();
							}
							
							// GameTime is only zeroed after furniture and slots are shifted, since
							// both loops subtract the saved value.
							userData.GameTime = 0;
							userData.Save();
							
							Mvx.Resolve<StatisticsService>().LogUpdateGameTime(logData);
						}
					}
					
					EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:Furniture fix done");
					userDbConn.Close();
					
					RestoreDAOStatics();
				}
			}
			
		}
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:DBManager Reconnecting");
		
		// Raises the Connected handler wired in StartLoadDB, which republishes the manager's
		// connection to the DAO layer and UserDataService; CheckRecovery disconnects again, and
		// the OnEnterGame continuation connects once more.
		databaseManager.Connect();
		
		EvdaFenCrashReporter.StaticLogBreadCrumbs("Startup Upgrading database:DBManager Transfer Player Preferences");
		databaseManager.TransferPlayerPreference(databaseManager.Connection);
		
		
	}
	
	
	/// <summary>
	/// Clamps three stored booster times to 259200 beyond the current GameTime: with GameTime 1000
	/// the limit is 260200, so a stored 300000 is lowered to 260200 while 250000 is kept. Each
	/// clamp is saved at once.
	/// </summary>
	private void CheckBoostTimer()
	{
		var boostTime = Preferences.Instance.GetFloat (UserConfigKey.TipsBoosterTime);
		double maxBoostTime = 259200d + UserDataService.UserData.GameTime;
		if(boostTime > maxBoostTime)
		{
			Preferences.Instance.SetFloat(UserConfigKey.TipsBoosterTime,(float)maxBoostTime);
			Preferences.Instance.Save();
		}
		
		var cookingTime = Preferences.Instance.GetFloat(UserConfigKey.SoldOutBoosterTime);
		if(cookingTime > maxBoostTime)
		{
			Preferences.Instance.SetFloat(UserConfigKey.SoldOutBoosterTime,(float)maxBoostTime);
			Preferences.Instance.Save();
		}
		
		var unuseSoldOutTimer = Preferences.Instance.GetFloat(UserConfigKey.UnuseSoldOutBoosterTime);
		if(unuseSoldOutTimer > maxBoostTime)
		{
			Preferences.Instance.SetFloat(UserConfigKey.UnuseSoldOutBoosterTime,(float)maxBoostTime);
			Preferences.Instance.Save();
		}
	}
	
	/// <summary>
	/// Disconnects the database if a manager is registered and connected; TryResolve means nothing
	/// happens, and nothing throws, when none is registered.
	/// </summary>
	void PauseGame(PauseGameMessage message)
	{
		Debug.LogError("PauseGame called");
		// If it's a wrapper that gets disposed, DBManager wold be removed.
		DatabaseManager dbcon;
		if (Mvx.TryResolve<DatabaseManager>(out dbcon))
		{
			if (dbcon.IsConnected)
			{
				EvdaFenCrashReporter.StaticLogBreadCrumbs("PauseGame:Disconnecting Database");
				Debug.LogError("PauseGame:Disconnecting Database");
				dbcon.Disconnect();
			}
		}
	}
	
	/// <summary>
	/// Reconnects a registered, disconnected manager, which triggers its Connected handler and so
	/// may run one queued IAP action.
	/// </summary>
	void ResumeGame(ResumeGameMessage message)
	{
		Debug.LogError("ResumeGame called");
		// If it's a wrapper that gets disposed, DBManager wold be removed.
		DatabaseManager dbcon;
		if (Mvx.TryResolve<DatabaseManager>(out dbcon))
		{
			if (!dbcon.IsConnected)
			{
				dbcon.Connect();
				
				Debug.LogError("ResumeGame:Connect Database");
				EvdaFenCrashReporter.StaticLogBreadCrumbs("ResumeGame:Connect Database");
				
			}
		}
	}
	
	
	private bool _finishBundleUpdate = false;
	/// <summary>
	/// Setting true records "Finish Bundle" in the trace; setting false only stores the value.
	/// </summary>
	public bool FinishBundleUpdate
	{
		get{ return _finishBundleUpdate; }
		set {
			if (value) {
				LoadState = "Finish Bundle";
			}
			_finishBundleUpdate = value;
		} 
	}
	
	private OmgBundleUpdateService _bus;
	
	/// <summary>
	/// On devices with two or fewer processor cores the new bundle service is limited to one worker
	/// thread before setup starts; registering this instance is what makes the callbacks below
	/// fire.
	/// </summary>
	public void StartBundleUpdate()
	{
		_bus = Mvx.Resolve<OmgBundleUpdateService>();
		
		if (UnityEngine.SystemInfo.processorCount <= 2)
			NewBundleUpdateService.MaxWorkerThread = 1;
		
		if (_bus != null)
			_bus.SetupBundleUpdateService(this);
	}
	
	/// <summary>
	/// The three ratios split the loading bar into 20, 5 and 75 points, adding up to 100.
	/// _finishedProcess holds the start of the current phase and each progress callback adds its
	/// fraction times that phase's ratio.
	/// </summary>
	const int SetupRatio = 20;
	private float _finishedProcess = 0;
	public float FinishedProcess
	{
		get { return _finishedProcess; }
	}
	
	const int CheckForUpdateRatio = 5;
	
	const int DownloadRatio = 75;
	
	private int _loadingProcess = 0;
	/// <summary>
	/// Integer percentage derived from _finishedProcess, truncated by the int casts in the progress
	/// callbacks.
	/// </summary>
	public int LoadingProcess
	{
		get { return _loadingProcess; }
	}
	
	private string _downloadFilesStats;
	public string DownloadFilesStats
	{
		get { return _downloadFilesStats; }
	}
	
	private string _bundleState = string.Empty;
	/// <summary>
	/// Only a changed value is forwarded to LoadState, so ProgressChecker's repeated assignments
	/// every half second record each phase once.
	/// </summary>
	public string BundleState
	{
		get { return _bundleState; }
		set
		{
			if (_bundleState != value)
			{
				_bundleState = value; // No need for SetProperty()
				LoadState = _bundleState;
			}
		}
	}
	
	/// <summary>
	/// Filled by ProgressChecker during recovery downloads to explain the longer wait.
	/// </summary>
	public string UpdateMessage = string.Empty;
	
	/// <summary>
	/// Flips on the first initial-download progress report, so download statistics are only logged
	/// when a download actually happened.
	/// </summary>
	private bool needDownload = false;
	
	public InitialDownloadState IDS = InitialDownloadState.InitialDownload_WaitCallback;
	public CheckForUpdateState CFU = CheckForUpdateState.CheckForUpdate_WaitCallback;
	
	/// <summary>
	/// Resets both progress values, so setup progress starts from 0.
	/// </summary>
	public void OnSetupStart()
	{
		_finishedProcess = 0;
		_loadingProcess = 0;
		BundleState = "Setup";
	}
	
	// IOmgBundleUpdateServiceCallback
	public void OnSetupFailure()
	{
		// All failure handling runs on the main thread, and every alert here closes the game when
		// its callback fires. With the new service the checks run in order: not enough space
		// (3002), no connection (3001), then an extraction exception (3003A when some disk space
		// is reported, else 3003); if none applies no alert appears. Otherwise the old service's
		// error type picks the alert.
		UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
			if (_bus != null)
			{
				if (_bus.BundleUpdaterService.UseNewBundleUpdateService)
				{
					if (_bus.BundleUpdaterService.ExtractInitialBundlesNotEnoughSpace)
					{
						ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("3002", _bus.BundleUpdaterService.InitialBundleRequiredSpace), ForceCloseGame);
					}
					else if (!HttpRequest.IsInternetConnectionAvailable)
					{
						ShowAlert(AlertFactory.CreateConnectionFailedAlert("3001"), ForceCloseGame);
					}
					else if (!string.IsNullOrEmpty(_bus.BundleUpdaterService.ExtractInitialBundleExceptionMessage))
					{
						
						// The extraction error, last status and available space are logged before
						// the alert, so the report is sent even though the game then quits.
						if(StatisticsService != null){
							var logData = new Dictionary<string,object>();
							logData.Add("error_msg",_bus.BundleUpdaterService.ExtractInitialBundleExceptionMessage);
							logData.Add("last_status",_bus.BundleUpdaterService.ExtractInitialBundleErrorMsg);
							logData.Add("available space",BundleUpdateService.DiskSpaceAvailable);
							StatisticsService.LogEvent("setup_3003",logData);
						}
						if(BundleUpdateService.DiskSpaceAvailable > 0){
							ShowAlert(AlertFactory.CreateUnknownFailedAlert("3003A"), ForceCloseGame);
						}
						else
						{
							ShowAlert(AlertFactory.CreateUnknownFailedAlert("3003"), ForceCloseGame);
						}
					}
				}
				else
				{
					
					BundleUpdateServiceSetupProgress setupProgress = _bus.ParallelBundleUpdateService.GetSetupProgress();
					switch (setupProgress.ErrorType)
					{
					case BundleErrorType.InternetConnection:
						ShowAlert(AlertFactory.CreateConnectionFailedAlert("3001"), ForceCloseGame);
						break;
					case BundleErrorType.NotEnoughDiskSpace:
						ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("3002", setupProgress.GetDiskSpaceRequired()), ForceCloseGame);
						break;
					case BundleErrorType.Unknown:
						if(StatisticsService != null){
							var logData = new Dictionary<string,object>();
							logData.Add("error_msg",_bus.BundleUpdaterService.ExtractInitialBundleExceptionMessage);
							StatisticsService.LogEvent("setup_3003",logData);
						}
						ShowAlert(AlertFactory.CreateUnknownFailedAlert("3003"), ForceCloseGame);
						break;
					}
				}
			}
		});
	}
	
	/// <summary>
	/// Setup success moves straight on to the check-for-update phase.
	/// </summary>
	public void OnSetupComplete()
	{
		if (_bus != null)
			_bus.TryCheckForUpdate();
	}
	
	/// <summary>
	/// With _finishedProcess at 0 and process 0.5, the bar shows 0 + 0.5 * 20 = 10.
	/// </summary>
	public void OnSetupUpdateProcess(float process)
	{
		_loadingProcess = (int)(_finishedProcess + process * SetupRatio);
	}
	
	public void OnCheckForUpdateStart()
	{
		BundleState = "Connecting";
		// The check phase starts at 20, the full setup share.
		_finishedProcess = SetupRatio;
		OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Check For Update Start", "1", 1);
	}
	
	private IEnumerator CheckForInitialBundleComplete(){
		
		for(;;)	{
			if (_bus != null)
			{
				
				BundleUpdateServiceCheckForUpdateProgress checkProgress = _bus.ParallelBundleUpdateService.GetCheckForUpdateProgress();
				
				switch (checkProgress.ErrorType)
				{
				case BundleErrorType.InternetConnection:
					ShowAlert(AlertFactory.CreateConnectionFailedAlert("4001"), _bus.CheckForUpdateRetry);
					break;
				case BundleErrorType.NotEnoughDiskSpace:
					ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("4002", checkProgress.GetDiskSpaceRequired()), _bus.CheckForUpdateRetry);
					break;
				case BundleErrorType.Unknown:
					BundleDownloadProgress downloadProgress = _bus.ParallelBundleUpdateService.GetInitialBundleProgress();
					if(downloadProgress.ErrorType == BundleErrorType.Unknown){
						ShowAlert(AlertFactory.CreateUnknownFailedAlert("4003"), ForceCloseGame);
					}
					else{
						Console.Out.WriteLine("No info yet!!!! Re-Enqueue");
					}
					break;
				}
				
				yield return new ContinueAfterSeconds(1);
				
			}
			else break;
			
		}
		yield break;
	}
	
	/// <summary>
	/// Records the error state, then shows an alert on the main thread chosen by the check's error
	/// type: connection and disk-space problems offer CheckForUpdateRetry, while an unknown error
	/// closes the game if the initial bundle progress is also unknown and otherwise shows a retry
	/// alert and starts a new check at once.
	/// </summary>
	public void OnCheckForUpdateFailure()
	{
		Debug.Log("Check for update failure!!");
		CFU = CheckForUpdateState.CheckForUpdate_Error;
		CheckOnEnterGame();
		
		Debug.LogError("SVM:Check update failure");
		UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
			Debug.LogError("SVM:Check update failure enqueue running");
			
			if (_bus != null)
			{
				
				BundleUpdateServiceCheckForUpdateProgress checkProgress = _bus.ParallelBundleUpdateService.GetCheckForUpdateProgress();
				switch (checkProgress.ErrorType)
				{
				case BundleErrorType.InternetConnection:
					ShowAlert(AlertFactory.CreateConnectionFailedAlert("4001"), _bus.CheckForUpdateRetry);
					break;
				case BundleErrorType.NotEnoughDiskSpace:
					ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("4002", checkProgress.GetDiskSpaceRequired()), _bus.CheckForUpdateRetry);
					break;
				case BundleErrorType.Unknown:
					BundleDownloadProgress indownloadProgress = _bus.ParallelBundleUpdateService.GetInitialBundleProgress();
					Debug.LogError("GetInitialDownloadProgress:" + indownloadProgress.ErrorType);
					BundleDownloadProgress downloadProgress = _bus.ParallelBundleUpdateService.GetInitialBundleProgress();
					if(downloadProgress.ErrorType == BundleErrorType.Unknown){
						ShowAlert(AlertFactory.CreateUnknownFailedAlert("4003"), ForceCloseGame);
					}
					else{
						ShowAlert(AlertFactory.CreateRetryAlert("4004"));
						_bus.TryCheckForUpdate();
					}
					break;
				}
			}
		});
	}
	
	/// <summary>
	/// Applies remote configuration sections one after another; most sit in their own try block, so
	/// a malformed section is logged and the following sections still run. The tracking
	/// initialisation and new-day events are outside any try, and the final social section can
	/// return early.
	/// </summary>
	private void GetConfig(){
		try{
			object socialFeatureConfig = null;
			if (BundleUpdateServiceConfiguration.Instance.TryGetValue("social_feature_config", out socialFeatureConfig))
			{
				if (socialFeatureConfig is Hashtable)
				{
					Hashtable config = socialFeatureConfig as Hashtable;
					if (config != null)
					{
						VersionController.UpdateFromConfigJson(config);
					}
				}
			}
			else
			{
				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
					Debug.LogError("not social_feature_config");
				});
			}
			
		}
		catch(System.Exception e){
			Debug.LogError(e);
		}
		try{
			object bundleDownloadSetting = null;
			var percent = 0;
			var rollout = false;
			if (BundleUpdateServiceConfiguration.Instance.TryGetValue("bundle_download_setting", out bundleDownloadSetting))
			{
				if (bundleDownloadSetting is Hashtable)
				{
					Hashtable config = bundleDownloadSetting as Hashtable;
					if (config != null && config.ContainsKey("enabled"))
					{
						if(bool.TryParse(config["enabled"].ToString(),out rollout)){
							//set rollout
							if(rollout)
							{
								// A device joins the rollout when DeviceIdNum is below the percent
								// or the percent is at least 100: with rollout 30, device number
								// 12 joins and 45 does not. A joined device also takes
								// bundle_download_level when it parses.
								if(int.TryParse(config["rollout"].ToString(),out percent) )
								{
									if(GameController.Instance.DeviceIdNum < percent || percent >= 100)
									{
										//Rollout
										GameController.Instance.IsBundleDownloadLevelABTest = true;
										var level = 0;
										if(int.TryParse(config["bundle_download_level"].ToString(),out level) )
										{
											GameController.Instance.BundleDownloadABTestLevel = level;
										}
										
									}
								}
							}
						}
					}
				}
			}
			else
			{
				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
					Debug.LogError("not social_feature_config");
				});
			}
			// Logged whether or not the rollout applied, showing the parsed flag, percent and this
			// device's number.
			var checkString = string.Format("Bundle AB Test is running? :{0} \nBundle download N level:{1} \nRollout %:{2} \nYour number:{3} \n",
			                         rollout, GameController.Instance.BundleDownloadLevel,percent,GameController.Instance.DeviceIdNum);
			GameController.Instance.LogWarning(checkString);
		}
		catch(System.Exception e){
			Debug.LogError(e);
		}
		try{
			object iap_keycheck = null;
			var keycheckEnable = false;
			if (BundleUpdateServiceConfiguration.Instance.TryGetValue("iap_android_keycheck", out iap_keycheck))
			{
				if (iap_keycheck is Hashtable)
				{
					Hashtable config = iap_keycheck as Hashtable;
					
					if (config != null && config.ContainsKey("enabled"))
					{
						// keycheckEnable is applied whenever "enabled" parses; the key string is
						// only replaced when present, and the log prints only whether a key is
						// set, not the key itself.
						if(bool.TryParse(config["enabled"].ToString(),out keycheckEnable)){
							IapService.Instance.keycheckEnable = keycheckEnable;
							
							if (config.ContainsKey("keycheck"))
							{
								IapService.Instance.keycheck = config["keycheck"].ToString();
							}
							Debug.Log("IapService.Instance.keycheck set:" + !string.IsNullOrEmpty(IapService.Instance.keycheck));
							Debug.Log("keycheck Enable" + IapService.Instance.keycheckEnable);
						}
					}
				}
			}
		}
		catch(System.Exception e){
			Debug.LogError(e);
		}
		
		// Runs between the IAP and general settings, so AB test groups are assigned on every load.
		SetUpABTestConfig();
		try{
			object configObj = null;
			
			if (BundleUpdateServiceConfiguration.Instance.TryGetValue("general_setting", out configObj))
			{
				if (configObj is Hashtable)
				{
					Hashtable config = configObj as Hashtable;
					// The bool entries are unboxed with direct casts, so a value stored as
					// anything but a boolean throws; the catch below logs it and every key after
					// the failing one in this section is skipped.
					if (config != null && config.ContainsKey(UserConfigKey.AssetIconLabel))
					{
						Preferences.Instance.SetString(UserConfigKey.AssetIconLabel, config[UserConfigKey.AssetIconLabel].ToString());
					}
					if (config != null && config.ContainsKey("enable_contest_winner_item"))
					{
						GameController.Instance.EnableContestWinnerItem = (bool)config["enable_contest_winner_item"];
					}
					if (config != null && config.ContainsKey("enable_contest_winner_name"))
					{
						GameController.Instance.EnableContestWinnerName = (bool)config["enable_contest_winner_name"];
					}
					if (config != null && config.ContainsKey(UserConfigKey.FurnitureDownloadPath))
					{
						GameController.Instance.FurnitureDownloadPath = config[UserConfigKey.FurnitureDownloadPath].ToString();
					}
					
					if (config != null && config.ContainsKey(UserConfigKey.Enable2018Xmas))
					{
						GameController.Instance.Is2018XmasEnabled = (bool)config[UserConfigKey.Enable2018Xmas];
					}
					
					if (config != null && config.ContainsKey(UserConfigKey.Clear2018Xmas))
					{
						GameController.Instance.Is2018XmasClearBoutiqueEnabled = (bool)config[UserConfigKey.Clear2018Xmas];
					}
					
					if (config != null && config.ContainsKey(UserConfigKey.SpawnCustomerExtraTimer))
					{
						GameController.Instance.SpwanCustomerExtraTimer = float.Parse(config[UserConfigKey.SpawnCustomerExtraTimer].ToString());
					}
					
					if (config != null && config.ContainsKey(UserConfigKey.CustomerSpawnLimit))
					{
						// Only a positive limit is applied; 0 or a negative value leaves both the
						// limit and its enable flag unchanged.
						var count = int.Parse(config[UserConfigKey.CustomerSpawnLimit].ToString());
						if(count > 0)
						{
							GameController.Instance.CustomerSpawnLimit = count;
							GameController.Instance.UseCustomerSpawnLimit = true;
						}
					}
					if (config != null && config.ContainsKey(UserConfigKey.TextureQualityControl))
					{
						GameController.Instance.TextureQualityControl = (bool)config[UserConfigKey.TextureQualityControl];
					}
				}
			}
			else
			{
				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
				});
			}
		}
		catch(System.Exception e){
			Debug.LogError(e.Message);
		}
		
		try{
			object configObj = null;
			
			if (BundleUpdateServiceConfiguration.Instance.TryGetValue("daily_limited_config", out configObj))
			{
				if (configObj is Hashtable)
				{
					Hashtable config = configObj as Hashtable;
					if (config != null)
					{
						var innerenabled = false;
						if(config.ContainsKey("enabled") && bool.TryParse(config["enabled"].ToString(),out innerenabled))
						{
							if(innerenabled)
							{
								var percent = 0;
								if(int.TryParse(config["rollout_control"].ToString(),out percent) )
								{
									// Unlike the bundle rollout, only exactly 100 enables every
									// device here: with rollout_control 150, only device numbers
									// below 150 are enabled.
									if(GameController.Instance.DeviceIdNum < percent || percent == 100)
									{
										GameController.Instance.DailySpecialFeature = true;
									}
									else
									{
										GameController.Instance.DailySpecialFeature = false;
									}
								}
							}
						}
					}
				}
			}
		}
		catch(System.Exception e){
			Debug.LogError(e.Message);
		}
		
		try{
			object configObj = null;
			
			if (BundleUpdateServiceConfiguration.Instance.TryGetValue("video_ad_customer", out configObj))
			{
				if (configObj is Hashtable)
				{
					Hashtable config = configObj as Hashtable;
					if (config != null)
					{
						var innerenabled = false;
						if(config.ContainsKey("enabled") && bool.TryParse(config["enabled"].ToString(),out innerenabled))
						{
							if(innerenabled)
							{
								var percent = 0;
								if(int.TryParse(config["rollout_control"].ToString(),out percent) )
								{
									if(GameController.Instance.DeviceIdNum < percent || percent == 100)
									{
										GameController.Instance.EableVideoAdByRemote = true;
									}
									else
									{
										GameController.Instance.EableVideoAdByRemote = false;
									}
								}
								
								// On a parse failure TryParse writes false into
								// EnableVideoAdDialog, so an unparsable enable_dialog turns the
								// dialog off.
								bool.TryParse(config["enable_dialog"].ToString(),out GameController.Instance.EnableVideoAdDialog);
							}
						}
					}
				}
			}
		}
		catch(System.Exception e){
			Debug.LogError(e.Message);
		}
		
		// The tracking service is initialised and connected only when GameController enables it,
		// and before the new-day events below are sent.
		if(GameController.Instance.EnableTenjin){
			TenjinService.InitializeTenjin ("YOUR_TENJIN_API_KEY");
			var isNonOrganic = TenjinService.IsOrganicUser();
			
			TenjinService.EnableSendEvent = true;
			TenjinService.Connect ();
			Debug.Log ("Referrer - non-organic user: " + isNonOrganic);
		}
		
		
		
		// Sent on the first session of a day, independently of the EnableTenjin check above.
		if(IsNewDay){
			TenjinService.SendEvent("DailyFirstSession",1);
			TenjinService.SendEvent("DeviceModel",EvdaFen.SystemInfo.DeviceModel);
			TenjinService.SendEvent("GraphicsDeviceName",EvdaFen.SystemInfo.GraphicsDeviceName);
			
			TenjinService.SendEvent("GraphicsDeviceType",EvdaFen.SystemInfo.GraphicsDeviceType.ToString());            
		}
		
		try{
			object socialConfig = null;
			if (BundleUpdateServiceConfiguration.Instance.TryGetValue("social", out socialConfig))
			{
				if (socialConfig is Hashtable)
				{
					Hashtable config = socialConfig as Hashtable;
					if (config != null)
					{
						// enabled must be a boxed boolean and is_maintain must be present when
						// enabled, otherwise the cast throws and the catch leaves the social flags
						// as they were.
						var socialEnabled = config.ContainsKey("enabled") && (bool)config["enabled"];
						if(socialEnabled)
						{
							GameController.Instance.IsMaintain = (bool)config["is_maintain"];
							if (config.ContainsKey("social_msg"))
							{
								GameController.Instance.SocialMsg = (string)config["social_msg"];
							}
							
							if (config.ContainsKey("blocked_device_id"))
							{
								// Precedence: a blocked device is put in maintenance with social
								// features off, a development device gets them on, otherwise the
								// version list decides; each of the first two returns immediately.
								var blockedDevices = config["blocked_device_id"].ToString().Split(',');
								if (blockedDevices.Contains(EvdaFen.SystemInfo.DeviceUniqueIdentifier))
								{
									GameController.Instance.IsMaintain = true;
									GameController.Instance.IsSocialFeatureEnabled = false;
									return;
								}
							}
							
							if (config.ContainsKey("development_device"))
							{
								var developmentDevices = config["development_device"].ToString().Split(',');
								if (developmentDevices.Contains(EvdaFen.SystemInfo.DeviceUniqueIdentifier))
								{
									GameController.Instance.IsSocialFeatureEnabled = true;
									return;
								}
							}
							
							if (config.ContainsKey("version_enable"))
							{
								var enabledVersions = config["version_enable"].ToString().Split(',');
								// Only the third dot-separated component of the application
								// version is compared: with version_enable "1,3", a version a.b.3
								// passes and a.b.2 switches social features off.
								var patchVersion = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion.Split('.')[2];
								if (!enabledVersions.Contains(patchVersion))
								{
									GameController.Instance.IsSocialFeatureEnabled = false;
									return;
								}
							}
							
							GameController.Instance.IsSocialFeatureEnabled = true;
						}
					}
				}
			}
		}
		catch(System.Exception e){
			Debug.LogError(e);
		}
	}
	
	
	/// <summary>
	/// Each of the four settings is initialised in turn; when InitSetting reports true the chosen
	/// group is sent as a tracking event named group_usergroup and logged to statistics.
	/// </summary>
	private void SetUpABTestConfig(){
		
		{
			ABTestSetting testSetting = new ABTestSetting("NUXNewYou_setting", ABTestGroup.NUXNewYou);
			if(testSetting.InitSetting()){
				TenjinService.SendEvent(testSetting.ABTestGroup + "_" + testSetting.UserGroupName,1);
				StatisticsService.LogABTestGroup(testSetting.ABTestGroup, testSetting.UserGroupName);
			}
		}
		{
			ABTestSetting testSetting1 = new ABTestSetting("NUXInitCoin_setting", ABTestGroup.NUXInitCoin);
			if(testSetting1.InitSetting()){
				TenjinService.SendEvent(testSetting1.ABTestGroup + "_" + testSetting1.UserGroupName,1);
				StatisticsService.LogABTestGroup(testSetting1.ABTestGroup, testSetting1.UserGroupName);
			}
		}
		{
			ABTestSetting testSetting2 = new ABTestSetting("NUXInitGem_setting", ABTestGroup.NuxInitGem);
			if(testSetting2.InitSetting()){
				TenjinService.SendEvent(testSetting2.ABTestGroup + "_" + testSetting2.UserGroupName,1);
				StatisticsService.LogABTestGroup(testSetting2.ABTestGroup, testSetting2.UserGroupName);
			}
		}
		{
			ABTestSetting testSetting3 = new ABTestSetting("NUXFirstOrderTime_setting", ABTestGroup.NUXFirstOrderTime);
			if(testSetting3.InitSetting()){
				TenjinService.SendEvent(testSetting3.ABTestGroup + "_" + testSetting3.UserGroupName,1);
				StatisticsService.LogABTestGroup(testSetting3.ABTestGroup, testSetting3.UserGroupName);
			}
		}
	}
	
	public void OnCheckForUpdateComplete()
	{
		// Success only records the state and logs it; the initial download phase is started by the
		// bundle service, not from here.
		CFU = CheckForUpdateState.CheckForUpdate_Complete;
		CheckOnEnterGame();
		OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Check For Update Complete", "1", 1);
	}
	
	public void OnCheckForUpdateProcess(float process)
	{
		// After OnCheckForUpdateStart the base is 20, so process 0.4 gives 20 + 0.4 * 5 = 22.
		_loadingProcess = (int)(_finishedProcess + process * CheckForUpdateRatio);
	}
	
	public void OnInitialDownloadStart()
	{
		BundleState = "Downloading";
		// The download phase starts at 20 + 5 = 25.
		_finishedProcess = SetupRatio + CheckForUpdateRatio;
		OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Initial Download Start", "1", 1);
	}
	
	/// <summary>
	/// Records the error, then on the main thread shows an alert chosen by the initial download's
	/// error type; all three offer InitialDownloadRetry. The updated-bundle progress is read only
	/// for the log line.
	/// </summary>
	public void OnInitialDownloadFailure()
	{
		IDS = InitialDownloadState.InitialDownload_Error;
		CheckOnEnterGame();
		
		UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
			Stopwatch sw = new Stopwatch();
			sw.Start();
			
			if (_bus != null)
			{
				BundleDownloadProgress updateProgress = _bus.ParallelBundleUpdateService.GetUpdatedBundleProgress();
				BundleDownloadProgress indownloadProgress = _bus.ParallelBundleUpdateService.GetInitialDownloadProgress();
				Debug.Log("Initial Download error:" + indownloadProgress.ErrorType + ":" + indownloadProgress.Progress);
				Debug.Log("update Download error:" + updateProgress.ErrorType + ":" + updateProgress.Progress);
				
				switch (indownloadProgress.ErrorType)
				{
				case BundleErrorType.InternetConnection:
					ShowAlert(AlertFactory.CreateConnectionFailedAlert("5001"), _bus.InitialDownloadRetry);
					break;
				case BundleErrorType.NotEnoughDiskSpace:
					ShowAlert(AlertFactory.CreateNotEnoughDiskSpaceAlert("5002", indownloadProgress.GetDiskSpaceRequired()), _bus.InitialDownloadRetry);
					break;
				case BundleErrorType.Unknown:
					ShowAlert(AlertFactory.CreateUnknownFailedAlert("5003"), _bus.InitialDownloadRetry);
					break;
				}
			}
			
			sw.Stop();
		});
	}
	
	public void OnInitialDownloadComplete()
	{
		IDS = InitialDownloadState.InitialDownload_Complete;
		CheckOnEnterGame();
		// Download time is only stopped and logged when OnInitialDownloadProcess started the
		// timer; an install that needed no download logs nothing here.
		if (needDownload)
		{
			TempUserStatLogger.DownloadingBundleTime.Stop();
			int time = (int)TempUserStatLogger.DownloadingBundleTime.Elapsed.TotalSeconds;
			Mvx.Resolve<StatisticsService>().LogBundleDownloadFinished(time);
			OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Initial Download Complete", time.ToString(), 1);
		}
	}
	
	public void OnInitialDownloadProcess(float process)
	{
		if (!needDownload)
		{
			TempUserStatLogger.DownloadingBundleTime.Start(); 
			Mvx.Resolve<StatisticsService>().LogBundleDownloadStart();
			needDownload = true;
		}
		// From the base of 25, process 0.5 gives 25 + 37.5 = 62.5, shown as 62.
		_loadingProcess = (int)(_finishedProcess + process * DownloadRatio);
	}
	
	public void OnNotEnoughContentToProceedAndNoInternetConnection()
	{
		Debug.Log("Not enough content to proceed and no internet connection");
		UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
			// Error 2001; the alert's callback is handed back to the bundle service to decide what
			// happens next.
			ShowAlert(AlertFactory.CreateConnectionFailedAlert("2001"), _bus.NotEnoughContentToProceedAndNoInternetConnection);
		});
	}
	
	public void CheckOnEnterGame()
	{
		// Only logs the two phase states; it does not itself start entering the game.
		Debug.Log("<color=cyan>EnterGameCheck:" + IDS + ":" + CFU + "</color>");
	}
	/// <summary>
	/// Startup watchdog: OnEnterGame starts both, InitGameController stops both, and if the timer
	/// fires first, OnTimedEvent reports the crash breadcrumbs and the interval as
	/// EnterGameTimeout. System.Timers.Timer raises Elapsed on a thread-pool thread.
	/// </summary>
	private Timer aTimer;
	private Stopwatch swstart = new Stopwatch();
	private void OnTimedEvent(object source, ElapsedEventArgs e)
	{
		var logData = new Dictionary<string,object>();
		var breadCrumbs = EvdaFenCrashReporter.Instance.GetBreadCrumbsString();
		logData.Add("BreadCrumbs",breadCrumbs);
		logData.Add("TimeoutValue",((Timer)source).Interval);
		StatisticsService.LogEvent("EnterGameTimeout",logData);
	}
	
	/// <summary>
	/// Ends ProgressChecker's loop; set when loading proceeds to InitGameController, either
	/// directly or after the recovery download.
	/// </summary>
	public bool Breakout;
	
	int OnEnterGameCount = 0;
	/// <summary>
	/// The EnterGame statistic is logged on every call, but the loading sequence below runs only on
	/// the first call.
	/// </summary>
	public void OnEnterGame()
	{
		Mvx.Resolve<StatisticsService>().LogEvent ("EnterGame", "{\"Event\":\"EnterGame\"}");
		if(OnEnterGameCount >= 1){
			Debug.Log("On Enter Game called more than once");
			return;
		}
		OnEnterGameCount ++;
		aTimer = new Timer();
		aTimer.Elapsed +=new ElapsedEventHandler(OnTimedEvent);

		aTimer.Stop();

		aTimer.Interval = 120000d;
		// AutoReset false makes the watchdog fire at most once, 120000 ms after start.
		aTimer.AutoReset = false;
		aTimer.Start();
		swstart.Start();
		
		_finishedProcess = 100;
		_bus.RemoveCB();
		BundleState = "Loading Database";
		// The backup zip is made before the database is loaded; when its path is non-empty the
		// continuation passes it to DailyBackup.
		GameController.Instance.UserBackupZipPath = StandardCloudBackupManager.ZipBackup();
		EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:StartLoadDB");
		
		// Runs after Upgrade, configuration and the recovery check, queued on the main thread by
		// CheckRecovery.
		StartLoadDB(()=>{
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:StartLoadDBCallback_Continue Load");
			
			var databaseManager = Mvx.Resolve<DatabaseManager>();
			// CheckRecovery left the manager disconnected, so it is reconnected before the version
			// upgrade and UserDataService.Init, which need the database.
			databaseManager.Connect();
			
			databaseManager.Upgrade(ApplicationDetails.CurrentDetails.GetApplicationVersion());
			
			BundleState = "Database Loaded";
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:Init UserData Service");
			UserDataService.Init();
			if(UserDataService != null)
			{
				if (Mvx.CanResolve<OmgCrossPromoService>())
				{
					var cp = Mvx.Resolve<OmgCrossPromoService>();
					
					cp.Init();
				}
			}
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:Check and start daily backup");
			if(!string.IsNullOrEmpty(GameController.Instance.UserBackupZipPath)){
				StandardCloudBackupManager.DailyBackup(this.UserDataService.UserData.UserLevel, FacebookService.FacebookId, GameController.Instance.UserBackupZipPath);
			}
			
			
			GameController.Instance.UserDataService = this.UserDataService;
			GameController.Instance.OmgBundleUpdateService = _bus;
			
			if (GameController.Instance.ContestService == null){
				GameController.Instance.ContestService = new ContestService(this.UserDataService);
			}
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:Start background downloading");
			// Background downloading only starts for players above level 1.
			if(this.UserDataService.UserData.UserLevel > 1){
				_bus.StartBackgroundDownload();
			}
			
			// Reloaded from preferences because a cloud restore in this launch sets only the
			// persisted flag on some paths.
			IsRecoveryMode = Preferences.Instance.GetBool ("RecoveryMode");
			
			var additionalBundleCount = GameController.Instance.OmgBundleUpdateService.ProgressList.Count;
			
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:RecoveryModeFlag:" + IsRecoveryMode);
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:ProgressListCount:" + additionalBundleCount);
			//This is a recovery patch cause 2.86 did a bad version (included social maintenance)
			if(UserDataService.UserData.PreviousVersion == "2.86.0" || UserDataService.UserData.PreviousVersion == "2.86.1")
			{
				// For saves whose PreviousVersion is one of the two listed, a pending recovery is
				// cancelled in memory and in preferences, and outdated bundle records are updated
				// instead of running the recovery download.
				if(IsRecoveryMode){
					IsRecoveryMode = false;
					Preferences.Instance.SetBool("RecoveryMode", false);
					UserBundleDownloadInfoController.Instance.UpdateAllOutdatedRecord ();
				}
			}
			
			// Recovery mode holds the bar at 25 and queues the packing-list wait and the progress
			// checker, deferring InitGameController until the download finishes; the normal path
			// sets Breakout so no checker runs and initialises the game controller at once.
			if (IsRecoveryMode)
			{
				_finishedProcess = SetupRatio + CheckForUpdateRatio;
				_loadingProcess = (int)(_finishedProcess);
				BundleState = "Updating";
				EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:RecoveryMode started");
				UIThreadDispatcher.Instance.EnqueueOnMainThread(WaitForPackingList());
				UIThreadDispatcher.Instance.EnqueueOnMainThread(ProgressChecker());
			}
			else
			{
				Breakout = true;
				FinishBundleUpdate = true;
				
				EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:InitGameController");
				
				InitGameController();
			}
			
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:DB Callback stage 1");
			// PreviousVersion is updated only after the recovery check above has read it, so that
			// check sees the version from before this launch.
			if(UserDataService.UserData.PreviousVersion != ApplicationDetails.CurrentDetails.ApplicationVersion)
			{
				StatisticsService.LogUpgradedUserEnterGame();
				UserDataService.UserData.PreviousVersion = ApplicationDetails.CurrentDetails.ApplicationVersion;
				UserDataService.UserData.Save();	
			}	
			
			// A texture that fails to load asks the bundle service to download the missing file.
			UITextureLoader.ExceptionCallback = delegate(string s) 
			{GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(s);};
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:DB Callback stage 2");
			// On the first session of a day the VIP status is logged, the assist counter is reset
			// for every started task of type "34", and the user's SuccessfulAssistCount is set
			// back to 0.
			if (IsNewDay)
			{
				OmgGoogleAnalyticsService.Instance.LogEvent("VIP_Point", 
				                                            string.Format("VIP_{0}",UserDataService.UserData.UserVIP_Level), 
				                                            string.Format("LEVEL_{0}", UserDataService.UserData.UserLevel), 
				                                            UserDataService.UserData.UserVIP_Pt);
				UserTask[] old_task = UserDataService.GetUserTaskTable().ToArray<UserTask>();
				foreach (var task in old_task)
				{
					if(UserDataService.HasTask(task.TaskId))
					{
						if(UserDataService.GetTask(task.TaskId).TaskType == "34")
						{
							if(task.State == "started")
							{
								task.SuccessAssistTaskCount = 0;
								task.Save();
							}
						}
					}
				}
				UserDataService.UserData.SuccessfulAssistCount = 0;
				UserDataService.UserData.Save();
			}
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:DB Callback done");
			
		});
	}
	
	
	/// <summary>
	/// Its body runs entirely on the first step, because the only yield is the final yield break.
	/// With the new bundle service the completion action runs after the threaded download when
	/// still in recovery, or immediately otherwise; the old service always downloads first. The
	/// completion clears RecoveryMode, sets Breakout and FinishBundleUpdate and calls
	/// InitGameController.
	/// </summary>
	IEnumerable WaitForPackingList()
	{
		if (GameController.Instance.OmgBundleUpdateService.UseNewBundleUpdateService)
		{
			var sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			
			Debug.Log("PackingList Downloaded and created!!! and is recovery mode? " + IsRecoveryMode);
			Action action = () =>{
				Debug.Log("callback");
				sw.Stop();
				Debug.LogError("wait for packing list callback");
				Preferences.Instance.SetBool("RecoveryMode", false);
				Preferences.Instance.Save();
				IsRecoveryMode = false;
				Breakout = true;
				FinishBundleUpdate = true;
				InitGameController();
				
				OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Recovery Mode End", "1", 1);
			};

			if (IsRecoveryMode)
				GameController.Instance.OmgBundleUpdateService.CheckAndDownloadBundles_Threaded(UserDataService.UserData.UserLevel, action);
			else
				action.Invoke();
		}
		else
		{
			var sw = new Stopwatch();
			sw.Reset();
			sw.Start();
			
			Debug.Log("PackingList Downloaded and created!!!");
			
			
			EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Started");
			GameController.Instance.OmgBundleUpdateService.CheckAndDownloadBundles_Threaded(UserDataService.UserData.UserLevel, () => {
				
				sw.Stop();
				
				EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Ended Callback");
				
				Preferences.Instance.SetBool("RecoveryMode", false);
				Preferences.Instance.Save();
				IsRecoveryMode = false;
				Breakout = true;
				FinishBundleUpdate = true;
				
				EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Ended InitGame Controller");			
				
				InitGameController();
				
				OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Recovery Mode End", "1", 1);
				
				EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:WaitForPackingList Ended InitGame Controller Done");
			});
		}
		yield break;
	}
	
	/// <summary>
	/// Updates the loading state every half second until Breakout is set. With the new service the
	/// bar moves only once the outdated-bundle calculation has completed, as 25 + 75 * download
	/// progress (0.4 gives 55); before that it shows calculation status. With the old service the
	/// bar moves only while ProgressList is non-empty.
	/// </summary>
	private IEnumerable ProgressChecker()
	{
		EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:ProgressChecker Started");
		while(!Breakout)
		{
			
			if (GameController.Instance.OmgBundleUpdateService.BundleUpdaterService.UseNewBundleUpdateService)
			{
				if (!GameController.Instance.OmgBundleUpdateService.IsCalculatingOutdatedBundle && 
				    GameController.Instance.OmgBundleUpdateService.IsCalculatingOutdatedBundleComplate)
				{
					BundleState = "Downloading";
					
					UpdateMessage = "This update is special and will take longer than usual.\nThanks for your patience!";
					_finishedProcess = SetupRatio + CheckForUpdateRatio + DownloadRatio * GameController.Instance.OmgBundleUpdateService.GetDownloadProgress();
					_downloadFilesStats = GameController.Instance.OmgBundleUpdateService.GetDownloadFilesStatus();
					_loadingProcess = (int)(_finishedProcess);
				}
				else
				{
					BundleState = "Calculating";
					UpdateMessage = "This update is special and will take longer than usual.\nThanks for your patience!";
					_downloadFilesStats = GameController.Instance.OmgBundleUpdateService.GetCalculatingProgress();
				}
			}
			else
			{
				if (GameController.Instance.OmgBundleUpdateService.ProgressList.Count > 0)
				{
					BundleState = "Downloading";
					_finishedProcess = SetupRatio + CheckForUpdateRatio + DownloadRatio * GameController.Instance.OmgBundleUpdateService.GetDownloadProgress();
					_loadingProcess = (int)(_finishedProcess);
				}
			}
			
			
			
			
			yield return new ContinueAfterSeconds(0.5f);
		}
		EvdaFenCrashReporter.StaticLogBreadCrumbs("SVM:ProgressChecker Ended");
		yield break;
	}
	
	/// <summary>
	/// Used as the callback of alerts that cannot be recovered from.
	/// </summary>
	private void ForceCloseGame()
	{
		Application.Quit();
	}
	
	private void ShowMoreGames()
	{
		Application.Quit();
	}
	
	/// <summary>
	/// Polls every half second until no alert is open, then runs the action once, so a new dialog
	/// is never shown on top of an existing one.
	/// </summary>
	IEnumerable WaitAndShowAlertAction(Action action){
		IMvxUserInteraction userDialog = Mvx.Resolve<IMvxUserInteraction>();
		while(userDialog.IsAlertExist){
			yield return new ContinueAfterSeconds(0.5f);
		}
		action();
		yield break;
	}
}
