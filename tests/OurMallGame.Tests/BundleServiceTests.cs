/*
 * Each test starts a ServerContent server on the run folder and builds the service over that
 * server's storage folders. The download history and the bundle info database are singletons,
 * reached through History and BundleInfoDB.Instance, so what one call writes is visible to the
 * next within a test. Background work reports through callbacks that set nullable flags, and each
 * test waits on those flags with Until before asserting. Each test that starts the service shuts
 * its thread pools down with ShutDownThreadPools, and tests that open the database close it with
 * CloseConnection.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	/// <summary>NewBundleUpdateService's jobs, and its NBUSTester harness, against the server stand-in.</summary>
	public class BundleServiceTests : TestScene
	{
		/// <summary>
		/// The shared download-history singleton that every test here reads and writes.
		/// </summary>
		private static UserBundleDownloadInfoController History
		{
			get { return UserBundleDownloadInfoController.Instance; }
		}

		/// <summary>
		/// Status of one history record by name. The tests expect null for a name that was never
		/// imported or enqueued.
		/// </summary>
		private static string Status(string name)
		{
			return History.GetUserBundleDownloadInfoByBundleInfoName(name).Status;
		}

		[Fact]
		public void NewBundleUpdateServiceSetsUpFromThePackingListAndTheHistory()
		{
			using (var server = ServerContent.Start(RunFolder))
			{
				var storage = ServerContent.Storage(server);
				// A history cut off mid-write by an older version loses its broken last line.
				File.WriteAllText(storage.GetSecureDocumentPath(ServerContent.HistoryFile), "{\n\"Animations/idle.txt\":\"md5-idle\",\n\"Items/item-1.txt\":\"md5-item\",\n\"Animations/wa");
				// The queue file maps bundle names to states. The asserts below expect "Outdated"
				// and "Downloading" to read back unchanged, and "New" to read back as "Queued".
				File.WriteAllText(storage.GetSecureDocumentPath(ServerContent.QueueFile), "{\"level-2.bun\": \"Outdated\", \"x.bun\": \"Downloading\", \"y.bun\": \"New\"}");
				var nbus = new NewBundleUpdateService(storage.SecureDocumentPath, storage.StreamingAssetsPath);
				// fastJSON's Parse returns numbers as long, hence the cast on initial_file_size
				// below.
				var packingList = (Hashtable)fastJSON.JSON.Parse(File.ReadAllText(Path.Combine(server.SiteFolder, GameServer.PackingListName)));
				Assert.Equal(server.VersionHash, nbus.VersionHash);
				Assert.Equal(packingList["base_url"], nbus.BaseUrl);
				Assert.Equal((long)packingList["initial_file_size"], nbus.InitialBundleSize);
				// False on this first construction, which is the one that imports the history
				// file.
				Assert.False(History.IsDBCreatedBefore);
				Assert.Equal("md5-item", History.GetUserBundleDownloadInfoByBundleInfoName("Items/item-1.txt").Md5);
				Assert.Equal("Downloaded", Status("Animations/idle.txt"));
				Assert.Null(Status("Animations/wa"));
				Assert.Equal("Outdated", Status("level-2.bun"));
				Assert.Equal("Downloading", Status("x.bun"));
				Assert.Equal("Queued", Status("y.bun"));

				// The service reports its packing list valid only after SetPackingList is given
				// the parsed table.
				Assert.False(nbus.IsPackingListValid);
				nbus.SetPackingList(packingList);
				Assert.True(nbus.IsPackingListValid);

				bool? done = null;
				// SetBundleInfoDb fetches the named archive from the server and passes true to the
				// callback once the database answers lookups.
				nbus.SetBundleInfoDb(GameServer.BundleInfoArchiveName, ok => done = ok);
				Until(() => done != null);
				Assert.True(done);
				// The served database places item-1.txt in level-2.bun.
				Assert.Equal("level-2.bun", BundleInfoDB.Instance.GetBundleInfoByFileName("Items/item-1.txt").BundleName);
				nbus.ShutDownThreadPools();

				// The history is imported only into a new database.
				File.WriteAllText(storage.GetSecureDocumentPath(ServerContent.HistoryFile), "{\"Animations/run.txt\":\"md5-run\"}");
				// The second service is shut down at once; only its constructor's effect on the
				// history is checked.
				new NewBundleUpdateService(storage.SecureDocumentPath, storage.StreamingAssetsPath).ShutDownThreadPools();
				Assert.True(History.IsDBCreatedBefore);
				Assert.Null(Status("Animations/run.txt"));
				BundleInfoDB.Instance.CloseConnection();
			}
		}

		[Fact]
		public void NewBundleUpdateServiceDecidesWhatIsOutdated()
		{
			using (var server = ServerContent.Start(RunFolder, false))
			{
				var storage = ServerContent.Storage(server);
				var nbus = new NewBundleUpdateService(storage.SecureDocumentPath, storage.StreamingAssetsPath);
				var db = BundleInfoDB.Instance;
				// The database is opened straight from the server's site folder, without going
				// through SetBundleInfoDb.
				db.SetupBundleInfoDb(Path.Combine(server.SiteFolder, GameServer.BundleInfoDbName));
				try
				{
					string idle = db.GetBundleInfoByFileName("Animations/idle.txt").FileMd5;
					string walk = db.GetBundleInfoByFileName("Animations/walk.txt").FileMd5;
					// Nothing downloaded: the whole archive is due.
					Assert.Equal(new[] { "initial-1.bun" }, nbus.GetOutdatedBundleZipName("initial-1.bun", ""));
					// A tag that matches no bundle counts as downloaded, while the real
					// initial-bundle tag does not yet.
					Assert.True(nbus.IsBundleDownloadedByTag("no-such-tag"));
					Assert.False(nbus.IsBundleDownloadedByTags(new List<string> { "initial-bundle" }));

					// Saving all three files of initial-1.bun with the database's hashes makes the
					// whole archive current.
					nbus.SaveToHistory("Animations/idle.txt", idle);
					nbus.SaveToHistory("Animations/walk.txt", walk);
					nbus.SaveToHistory("Animations/run.txt", db.GetBundleInfoByFileName("Animations/run.txt").FileMd5);
					Assert.Empty(nbus.GetOutdatedBundleZipName("", "Animations/idle.txt"));
					Assert.True(nbus.IsBundleDownloadedByBundleName("initial-1.bun"));
					Assert.True(nbus.IsBundleDownloadedByTag("initial-bundle"));

					// Fewer than half of the archive's files outdated: just those files.
					nbus.SaveToHistory("Animations/run.txt");
					// Saved without a hash, run.txt still counts as downloaded but is now
					// outdated. That is 1 of the 3 files, under half.
					Assert.True(nbus.IsBundleDownloadedByFileName("Animations/run.txt"));
					Assert.Equal(new[] { "Animations/run.txt" }, nbus.GetOutdatedBundleZipName("initial-1.bun", ""));
					Assert.Equal(new[] { "Animations/run.txt" }, nbus.GetOutdatedBundleZipName("", "Animations/run.txt"));

					// Half or more: the archive. The check marks it outdated for the initial download.
					nbus.SaveToHistory("Animations/walk.txt", "old");
					// Now run.txt has no hash, walk.txt a wrong one and idle.txt no record: 3 of 3
					// files outdated. So the archive is returned even when only one file is asked
					// about.
					History.RemoveRecord("Animations/idle.txt");
					Assert.Equal(new[] { "initial-1.bun" }, nbus.GetOutdatedBundleZipName("", "Animations/run.txt"));
					nbus.CheckOutdatedBundles();
					Assert.False(nbus.IsInitialBundleDownloaded);
					Assert.Equal("Outdated", History.GetQueuedBundle()["initial-1.bun"].Status);

					// Enqueueing with state New stores "Queued" and does not mark the bundle
					// downloaded.
					nbus.EnqueueBundleFile("level-2.bun", NewBundleUpdateService.BundleQueueState.New);
					Assert.Equal("Queued", Status("level-2.bun"));
					Assert.DoesNotContain("level-2.bun", History.GetDownloadedFileNameByFileNames());
				}
				finally
				{
					// In finally so that the pools and the connection are released even when an
					// assert fails.
					nbus.ShutDownThreadPools();
					db.CloseConnection();
				}
			}
		}

		[Fact]
		public void NewBundleUpdateServiceDownloadsABundleAndExtractsIt()
		{
			using (var server = ServerContent.Start(RunFolder))
			{
				var storage = ServerContent.Storage(server);
				var nbus = new NewBundleUpdateService(storage.SecureDocumentPath, storage.StreamingAssetsPath);
				// The download goes to the temporary folder, and the extraction target is the
				// streaming assets folder.
				string archive = storage.GetTemporaryPath("initial-1.bun");
				bool? done = null;
				// The packing list's base URL plus the bundle name gives the address to fetch.
				nbus.DownloadAndExtractFiles(nbus.BaseUrl + "initial-1.bun", archive, storage.StreamingAssetsPath, ok => done = ok);
				Until(() => done != null);
				Assert.True(done);
				Assert.Equal("walk", File.ReadAllText(storage.GetStreamingAssetsPath("Animations/walk.txt")));
				// A successful extraction deletes the downloaded archive.
				Assert.False(File.Exists(archive));

				// An entry that would land outside the target is refused; the others come out.
				string evil = storage.GetTemporaryPath("evil.bun");
				// Built by hand, with one entry whose "../" points a folder above the extraction
				// target.
				using (var zip = ZipFile.Open(evil, ZipArchiveMode.Create))
				{
					using (var writer = new StreamWriter(zip.CreateEntry("../outside.txt").Open()))
						writer.Write("out");
					using (var writer = new StreamWriter(zip.CreateEntry("inside.txt").Open()))
						writer.Write("in");
				}
				done = null;
				nbus.ExtractFile(evil, storage.StreamingAssetsPath, ok => done = ok);
				Until(() => done != null);
				// The callback reports false because one entry was refused, yet the safe entry is
				// still written.
				Assert.False(done);
				Assert.False(File.Exists(Path.Combine(storage.SecureDocumentPath, "outside.txt")));
				Assert.Equal("in", File.ReadAllText(storage.GetStreamingAssetsPath("inside.txt")));
				nbus.ShutDownThreadPools();
			}
		}

		[Fact]
		public void NewBundleUpdateServiceCancelsAndShutsDown()
		{
			// A 1 MiB (1,048,576-byte) file of random bytes seeded with 5, so each run writes the
			// same content. It is written before the server starts, and the test fetches it as
			// big.bun.
			string big = Path.Combine(RunFolder, "server/bundles/big/noise.bin");
			Directory.CreateDirectory(Path.GetDirectoryName(big));
			var noise = new byte[1 << 20];
			new System.Random(5).NextBytes(noise);
			File.WriteAllBytes(big, noise);
			// The worker-thread limit is static. It is saved here and set to 1, so the second
			// download must queue, then restored at the end.
			int threads = NewBundleUpdateService.MaxWorkerThread;
			NewBundleUpdateService.MaxWorkerThread = 1;
			using (var server = ServerContent.Start(RunFolder))
			{
				var storage = ServerContent.Storage(server);
				var nbus = new NewBundleUpdateService(storage.SecureDocumentPath, storage.StreamingAssetsPath);
				var started = new ManualResetEventSlim();
				var go = new ManualResetEventSlim();
				bool? first = null, second = null;
				// The first download holds the one download thread at its first piece; the second waits.
				var http = nbus.DownloadFile(nbus.BaseUrl + "big.bun", storage.GetTemporaryPath("big.bun"), ok => first = ok);
				// The progress handler blocks the single download thread: it signals started, then
				// waits on go.
				http.OnProgressChanged += x => { started.Set(); go.Wait(); };
				nbus.DownloadFile(nbus.BaseUrl + "level-2.bun", storage.GetTemporaryPath("level-2.bun"), ok => second = ok);
				// Waits up to 10 seconds for the first download to report progress.
				Assert.True(started.Wait(10000));
				// Cancelling while the thread is blocked and then releasing it makes the first
				// download report false with only part of the file written.
				nbus.CancelAllDownload();
				go.Set();
				Until(() => first != null);
				Assert.False(first);
				Assert.True(new FileInfo(storage.GetTemporaryPath("big.bun")).Length < noise.Length);

				// An extraction still queued behind a busy one never runs.
				var inCallback = new ManualResetEventSlim();
				File.Copy(Path.Combine(server.SiteFolder, "level-2.bun"), storage.GetTemporaryPath("a.bun"));
				File.Copy(Path.Combine(server.SiteFolder, "initial-1.bun"), storage.GetTemporaryPath("b.bun"));
				bool? extracted = null;
				// This callback blocks its extraction thread the same way. It resets go first,
				// because go was left set above.
				nbus.ExtractFile(storage.GetTemporaryPath("a.bun"), storage.StreamingAssetsPath, ok => { inCallback.Set(); go.Reset(); go.Wait(); });
				nbus.ExtractFile(storage.GetTemporaryPath("b.bun"), storage.StreamingAssetsPath, ok => extracted = ok);
				Assert.True(inCallback.Wait(10000));
				// b.bun is still queued behind a.bun when extraction is cancelled. After shutdown
				// and 20 frames, neither the queued download nor the queued extraction has called
				// back.
				nbus.CancelAllExtract();
				go.Set();
				nbus.ShutDownThreadPools();
				Frames(20);
				Assert.Null(second);
				Assert.Null(extracted);
				// idle.txt would have come from b.bun, a copy of initial-1.bun, so its absence
				// shows that b.bun was never extracted.
				Assert.False(File.Exists(storage.GetStreamingAssetsPath("Animations/idle.txt")));
				// After ShutDownThreadPools, DownloadFile returns null instead of a request.
				Assert.Null(nbus.DownloadFile(nbus.BaseUrl + "level-2.bun", storage.GetTemporaryPath("level-2.bun"), null));
				NewBundleUpdateService.MaxWorkerThread = threads;
			}
		}

		/// <summary>NBUSTester's service works in the editor's relative folders under the working folder.</summary>
		[Fact]
		public void NBUSTesterRunsItsMenuItemsOnTheEditorFolders()
		{
			// The working folder is process-wide, so it is saved here and restored in finally for
			// the tests that run after this one.
			string folder = Directory.GetCurrentDirectory();
			using (var server = ServerContent.Start(RunFolder))
			{
				var storage = ServerContent.Storage(server);
				Directory.SetCurrentDirectory(RunFolder);
				try
				{
					// "Test nbus" extracts each archive in the editor's Assets/StreamingAssets.
					Directory.CreateDirectory("Assets/StreamingAssets");
					File.Copy(Path.Combine(server.SiteFolder, "level-2.bun"), "Assets/StreamingAssets/level-2.bun");
					var tester = Root.AddComponent<NBUSTester>();
					tester.JsonTest();
					// The test goes on once level-2.bun's item-1.txt appears under the secure
					// documents' Temp/test folder.
					Until(() => File.Exists("LocalData/SecureDocuments/Temp/test/Items/item-1.txt"));

					var history = UserBundleDownloadInfoController.Instance;
					tester.TestJSON();
					// TestJSON is expected to leave a File_1 record in the Queued state.
					Assert.Equal("Queued", history.GetUserBundleDownloadInfoByBundleInfoName("File_1").Status);
					tester.Concurrency_1();
					// Concurrency_1 is expected to leave 100 downloaded records whose names start
					// with "File_".
					Assert.Equal(100, history.GetDownloadedFileNameByFileNames().Count(x => x.StartsWith("File_")));

					// "Test Packing List" reads the older packing list format and the history.
					File.WriteAllText(storage.GetSecureDocumentPath("packing_list.json"), "{\"tags\": [], \"platforms\": {}, \"image_qualities\": [], " +
						"\"texture_qualities\": [], \"dependency_list\": {}, \"info\": {}, \"bundles\": {\"level-2.bun\": {\"length\": 1, \"files\": [{\"file\": \"Items/item-1.txt\"}]}}}");
					// A one-entry history naming the only file in the packing list's single
					// bundle.
					File.WriteAllText(storage.GetSecureDocumentPath(ServerContent.HistoryFile), "{\"Items/item-1.txt\": \"md5\"}");
					bool timed = false;
					// Sets timed when any log message starts with the prefix TestPackingList is
					// expected to log. The handler is removed right after the call.
					Application.LogCallback logged = (text, stack, type) => timed |= text.StartsWith("(Mem)File exist test:");
					Application.logMessageReceived += logged;
					tester.TestPackingList();
					Application.logMessageReceived -= logged;
					Assert.True(timed);
				}
				finally
				{
					Directory.SetCurrentDirectory(folder);
				}
			}
		}
	}
}
