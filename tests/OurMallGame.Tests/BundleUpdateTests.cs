/*
 * Tests for the bundle update service: each one starts a local content server on the run folder
 * and drives a launch through its hooks. Launcher records every hook it hears, and Until polls
 * until a chosen hook arrives. The tests then check progress, error types, saved files and the
 * bundle records. FullDevice replaces the shared file utilities with one that reports no free
 * space, so setup or update fails for disk space. Tests also set the internet reachability, and
 * Dispose puts it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.WebService;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class BundleUpdateTests : TestScene
	{
		/// <summary>
		/// Its one member, ggl, is the platform handed to the update settings; the packing-list and
		/// queue file names the tests use carry "ggl".
		/// </summary>
		private enum Platform { ggl }

		/// <summary>Records the launch stages; after setup it checks for update, as the launch screen does.</summary>
		private class Launcher : AbstractParallelBundleUpdateServiceLaunchingHandler
		{
			/// <summary>
			/// Names of the hooks heard, in the order they fired; tests compare it whole with
			/// LaunchHooks or search it through Heard.
			/// </summary>
			public readonly List<string> Hooks = new List<string>();

			/// <summary>
			/// UseNewBundleUpdateService is set here, before any SetupAsync call, so the whole
			/// launch runs on the chosen service.
			/// </summary>
			public Launcher(bool useNewBundleUpdateService)
			{
				ApplySettings("omg", new CheckForUpdateSettings { Platform = BundleUpdateTests.Platform.ggl, IgnoreMinorVersion = true }, "default");
				ParallelBundleUpdateService.UseNewBundleUpdateService = useNewBundleUpdateService;
			}

			public bool Heard(string hook)
			{
				lock (Hooks) return Hooks.Contains(hook);
			}

			private void Hear(string hook)
			{
				lock (Hooks) Hooks.Add(hook);
			}

			public override void OnSetupStart() { Hear("SetupStart"); }
			public override void OnSetupFailure() { Hear("SetupFailure"); }
			/// <summary>
			/// Chaining TryCheckForUpdate here lets one SetupAsync call carry a launch on into the
			/// check-for-update stages, as LaunchHooks expects.
			/// </summary>
			public override void OnSetupComplete() { Hear("SetupComplete"); ParallelBundleUpdateService.TryCheckForUpdate(); }
			public override void OnCheckForUpdateStart() { Hear("CheckForUpdateStart"); }
			public override void OnCheckForUpdateFailure() { Hear("CheckForUpdateFailure"); }
			public override void OnCheckForUpdateComplete() { Hear("CheckForUpdateComplete"); }
			public override void OnInitialDownloadStart() { Hear("InitialDownloadStart"); }
			public override void OnInitialDownloadFailure() { Hear("InitialDownloadFailure"); }
			public override void OnInitialDownloadComplete() { Hear("InitialDownloadComplete"); }
			public override void OnNotEnoughContentToProceedAndNoInternetConnection() { Hear("NotEnoughContent"); }
			public override void OnEnterGame() { Hear("EnterGame"); }
		}

		/// <summary>This device with its storage full.</summary>
		private class FullDevice : PlatformFileUtilities
		{
			/// <summary>
			/// Captured when constructed, so `new FullDevice()` wraps whatever instance is in place
			/// then; file checks and copies still go to that device, and only the free space is
			/// changed to zero.
			/// </summary>
			private readonly PlatformFileUtilities device = PlatformFileUtilities.Instance;

			public static void Use(PlatformFileUtilities device)
			{
				// Replaces the shared instance through reflection; the given device stays in use
				// until Use is called again with another.
				typeof(PlatformFileUtilities).GetProperty("Instance").SetValue(null, device);
			}

			public override bool FileExists(string path) { return device.FileExists(path); }
			public override bool CopyFile(string src, string dest, int overwrite = 0) { return device.CopyFile(src, dest, overwrite); }
			public override long GetAvailableSpaceInBytes(string path) { return 0; }
		}

		/// <summary>
		/// The full order of a launch that meets no failure, from setup to entering the game.
		/// </summary>
		private static readonly string[] LaunchHooks = { "SetupStart", "SetupComplete", "CheckForUpdateStart", "CheckForUpdateComplete",
			"InitialDownloadStart", "InitialDownloadComplete", "EnterGame" };

		public BundleUpdateTests()
		{
			StoragePath.Instantiate(ApplicationDetails.CurrentDetails);
			PlatformFileUtilities.Instantiate();
		}

		/// <summary>
		/// Tests switch reachability to NotReachable, so it is put back to the local network here;
		/// the database connection closes before the base cleanup runs.
		/// </summary>
		public override void Dispose()
		{
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			BundleInfoDB.Instance.CloseConnection();
			base.Dispose();
		}

		/// <summary>
		/// Starts setup and returns once lastHook has been heard; hooks fired after it may still
		/// arrive.
		/// </summary>
		private Launcher Launch(bool useNewBundleUpdateService, string lastHook)
		{
			var launcher = new Launcher(useNewBundleUpdateService);
			launcher.ParallelBundleUpdateService.SetupAsync();
			Until(() => launcher.Heard(lastHook));
			return launcher;
		}

		/// <summary>
		/// Text of a file that was extracted into the streaming-assets storage.
		/// </summary>
		private static string Saved(string name)
		{
			return File.ReadAllText(StoragePath.Instance.GetStreamingAssetsPath(name));
		}

		[Fact]
		public void ALaunchRunsItsStagesInOrderDownloadsTheInitialBundleAndEntersTheGame()
		{
			using (ServerContent.Start(RunFolder))
			{
				ServerContent.Write(Path.Combine(RunFolder, "server"), "configuration.json", "{\"general_setting\": {\"enable_contest_winner_item\": true}}");
				var launcher = new Launcher(false);
				var service = launcher.ParallelBundleUpdateService;
				var progress = new List<float>();
				service.SetupAsync();
				// Progress is sampled on every poll once the download has started; a sequence such
				// as 0.2, 0.6, 1 passes the two checks below, and 0.6, 0.2, 1 fails them.
				Until(() =>
				{
					if (launcher.Heard("InitialDownloadStart"))
						progress.Add(service.GetInitialDownloadProgress().Progress);
					return launcher.Heard("EnterGame");
				});

				Assert.Equal(LaunchHooks, launcher.Hooks);
				Assert.Equal(progress.OrderBy(x => x), progress);
				Assert.Equal(1f, progress.Last());
				Assert.Equal(1f, service.GetSetupProgress().Progress);
				Assert.Equal(ProgressState.Complete, service.GetCheckForUpdateProgress().State);
				Assert.Equal("idle", Saved("Animations/idle.txt"));
				// item-1 is shipped in level-2.bun, as a later test shows, so it is not fetched by
				// the initial download.
				Assert.False(File.Exists(StoragePath.Instance.GetStreamingAssetsPath("Items/item-1.txt")));
				object general;
				Assert.True(BundleUpdateServiceConfiguration.Instance.TryGetValue("general_setting", out general));
				Assert.Equal(true, ((Hashtable)general)["enable_contest_winner_item"]);
			}

			// A later launch without a connection goes on with what the first one saved.
			Application.internetReachability = NetworkReachability.NotReachable;
			// Runs outside the server block, so the launch can only use the files and records the
			// first launch saved.
			var offline = Launch(false, "EnterGame");
			Assert.Equal(LaunchHooks, offline.Hooks);
		}

		[Fact]
		public void LaunchFailuresGiveTheirErrorTypeAndTheFailureHook()
		{
			using (var server = ServerContent.Start(RunFolder))
			{
				// Nothing listens on port 1, so the check fails as a connection error.
				Environment.SetEnvironmentVariable(ServerAddress.Variable, "http://127.0.0.1:1");
				var launcher = Launch(false, "CheckForUpdateFailure");
				var service = launcher.ParallelBundleUpdateService;
				Assert.Equal(BundleErrorType.InternetConnection, service.GetCheckForUpdateProgress().ErrorType);

				Environment.SetEnvironmentVariable(ServerAddress.Variable, server.BaseAddress);
				// Built before Use swaps it in, so it wraps the real device.
				FullDevice.Use(new FullDevice());
				// Cleared so that the wait below ends on the retry's own failure, not on the first
				// one.
				launcher.Hooks.Clear();
				Assert.True(service.RetryCheckForUpdate());
				Until(() => launcher.Heard("CheckForUpdateFailure"));
				var check = service.GetCheckForUpdateProgress();
				Assert.Equal(BundleErrorType.NotEnoughDiskSpace, check.ErrorType);
				// The space asked for equals the initial archive's size on the server.
				Assert.Equal(new FileInfo(Path.Combine(server.SiteFolder, "initial-1.bun")).Length, check.GetDiskSpaceRequired());

				Application.internetReachability = NetworkReachability.NotReachable;
				Assert.False(service.RetryCheckForUpdate());
				service.TryCheckForUpdate();
				// Checked straight after the call with no frames run: without a connection, the
				// check reports too little content at once.
				Assert.True(launcher.Heard("NotEnoughContent"));
			}
		}

		[Fact]
		public void AFailedInitialDownloadIsReportedAndResumed()
		{
			using (var server = ServerContent.Start(RunFolder))
			{
				string archive = Path.Combine(server.SiteFolder, "initial-1.bun");
				// With the archive gone, the download fails with an Unknown error; moving it back
				// lets ResumeDownload finish the launch.
				File.Move(archive, archive + ".away");
				var launcher = Launch(false, "InitialDownloadFailure");
				var service = launcher.ParallelBundleUpdateService;
				Assert.Equal(BundleErrorType.Unknown, service.GetInitialDownloadProgress().ErrorType);
				Assert.Equal(ProgressState.Error, service.GetInitialBundleProgress().State);

				File.Move(archive + ".away", archive);
				Assert.True(service.ResumeDownload());
				Until(() => launcher.Heard("EnterGame"), 20000);
				Assert.Equal("idle", Saved("Animations/idle.txt"));
			}
		}

		[Fact]
		public void TheSetupExtractsTheBundlesTheAppShipsWhenThereIsSpace()
		{
			using (var server = ServerContent.Start(RunFolder))
			{
				// Ships the packing list and the initial archive with the app, so setup tries to
				// extract them locally.
				File.Copy(Path.Combine(server.SiteFolder, GameServer.PackingListName), Path.Combine(Application.streamingAssetsPath, "bundle-package.default.general.ggl-hd_pvretc1-2x.json"));
				File.Copy(Path.Combine(server.SiteFolder, "initial-1.bun"), Path.Combine(Application.streamingAssetsPath, "initial-1.bun"));
				// Kept so the real device can be put back once the full-storage failure has been
				// seen.
				var device = PlatformFileUtilities.Instance;
				FullDevice.Use(new FullDevice());
				var launcher = Launch(false, "SetupFailure");
				var service = launcher.ParallelBundleUpdateService;
				Assert.True(service.ExtractInitialBundlesNotEnoughSpace);
				Assert.Equal(BundleErrorType.NotEnoughDiskSpace, service.GetSetupProgress().ErrorType);
				Assert.Equal(new FileInfo(Path.Combine(server.SiteFolder, "initial-1.bun")).Length, service.InitialBundleRequiredSpace);

				FullDevice.Use(device);
				service.SetupAsync();
				Until(() => launcher.Heard("EnterGame"));
				Assert.Equal("walk", Saved("Animations/walk.txt"));
				// The shipped archive was extracted, so nothing is left for the initial download
				// to fetch.
				Assert.Equal(0, service.GetInitialDownloadProgress().TotalBundleFiles);
			}
		}

		[Fact]
		public void AQueuedBundleIsDownloadedExtractedRecordedAndDequeuedInTheBackground()
		{
			using (ServerContent.Start(RunFolder))
			{
				var service = Launch(false, "EnterGame").ParallelBundleUpdateService;
				// Read before the download, so the check below counts exactly one new extraction.
				int extracted = BundleFileExtractionManager.TotalExtracted;
				var tags = new[] { "level-2" };
				bool complete = false;
				service.ActivateBackgroundDownload();
				service.DownloadBundle(tags);
				service.GetBundleDownloadProgress(tags).OnComplete += progress => complete = true;
				// Streams that have just gone idle look at the queue again within five seconds.
				Until(() => complete, 20000);

				Assert.Equal("item 1", Saved("Items/item-1.txt"));
				Assert.Equal(extracted + 1, BundleFileExtractionManager.TotalExtracted);
				var bundle = BundleUpdateInfo.GetOrCreate(service, "general").BundleFiles.Single(x => x.Name == "level-2.bun");
				// The MD5 from the bundle list is what the history records for the file.
				Assert.Equal(bundle.Md5, service.BundleHistoryInfo.GetMd5("level-2.bun"));
				// A stream looking at the queue again may be rewriting the file at this moment.
				Until(() => File.ReadAllText(StoragePath.Instance.GetSecureDocumentPath("bundle-queue.default.default.ggl-hd_pvretc1-2x.json")) == "{}");
				Assert.True(service.IsBundleReady(tags));
				Assert.True(service.HaveFile("Items/item-1.txt"));
				Assert.Equal(tags, service.GetTags("Items/item-1.txt").ToArray());
				Assert.Equal(1f, service.GetBundleDownloadProgress(tags).Progress);
			}
		}

		[Fact]
		public void TheExtractionManagerExtractsAnArchiveQueuedWithoutACallbackAndShowsTheOneItExtracts()
		{
			using (var server = ServerContent.Start(RunFolder))
			{
				// Setup is never started; the extraction manager is driven on its own.
				var service = new Launcher(false).ParallelBundleUpdateService;
				var manager = service.BundleFileExtractionManager;
				var bundle = new BundleFileInfo("level-2.bun", 0, "md5", new[] { "level-2" }, new[] { "level" });
				// The manager reads the archive from the service's temp path for that name, so it
				// is copied there before each enqueue.
				File.Copy(Path.Combine(server.SiteFolder, "level-2.bun"), service.GetTempPath("level-2.bun"));
				manager.EnqueueBundleFile(bundle);
				Until(() => manager.BundleFileExtractionTasks.Count == 0);
				Assert.Equal("item 1", Saved("Items/item-1.txt"));

				// While an archive extracts, its progress is read from another thread.
				File.Copy(Path.Combine(server.SiteFolder, "level-2.bun"), service.GetTempPath("level-2.bun"));
				var extracting = new ManualResetEventSlim();
				var go = new ManualResetEventSlim();
				try
				{
					// The callback signals once extraction is under way and then blocks on go,
					// holding this archive in progress while the other thread reads it.
					manager.EnqueueBundleFile(bundle, task => { extracting.Set(); go.Wait(); });
					Assert.True(extracting.Wait(10000));
					var progress = System.Threading.Tasks.Task.Run(() => manager.ProcessingBundleProgress);
					// A timeout here means the progress read blocked while extraction was held.
					Assert.True(progress.Wait(5000));
					Assert.Single(progress.Result);
				}
				finally
				{
					// Released in finally so the manager is never left blocked, even when an
					// assertion above fails.
					go.Set();
				}
				Until(() => manager.BundleFileExtractionTasks.Count == 0);
			}
		}

		[Fact]
		public void WithTheNewServiceTheCheckForUpdateHandsTheBundleListAndHistoryOver()
		{
			using (var server = ServerContent.Start(RunFolder))
			{
				// With the new service the launch stops at CheckForUpdateComplete; the new service
				// holds the version hash and the bundle database maps each file to its bundle.
				var launcher = Launch(true, "CheckForUpdateComplete");
				var nbus = launcher.ParallelBundleUpdateService.nbus;
				Assert.Equal(server.VersionHash, nbus.VersionHash);
				Assert.False(nbus.IsInitialBundleDownloaded);
				Assert.Equal("initial-1.bun", BundleInfoDB.Instance.GetBundleInfoByFileName("Animations/walk.txt").BundleName);
				// A few more frames show the initial download never starts.
				Frames(5);
				Assert.False(launcher.Heard("InitialDownloadStart"));
			}
		}
	}
}
