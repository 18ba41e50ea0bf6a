/*
 * Runs the HttpTester and ZipDebugger components through their test methods and judges the outcome
 * by what they log. The constructor subscribes to Unity's Application.logMessageReceived and
 * Dispose unsubscribes; each message is added under a lock because messages may arrive from other
 * threads. The Logged(string) overload asks whether any message so far starts with a given prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class HarnessTests : TestScene
	{
		private readonly List<string> log = new List<string>();

		public HarnessTests()
		{
			Application.logMessageReceived += Logged;
		}

		public override void Dispose()
		{
			Application.logMessageReceived -= Logged;
			base.Dispose();
		}

		private void Logged(string condition, string stackTrace, LogType type)
		{
			lock (log)
				log.Add(condition);
		}

		private bool Logged(string start)
		{
			lock (log)
				return log.Any(x => x.StartsWith(start));
		}

		/// <summary>
		/// HttpTester's addresses reach the server stand-in through the setting; its GeoIP lookup
		/// reads LocalData/SecureDocuments/geocountry.db under the working folder, as in the editor.
		/// </summary>
		[Fact]
		public void HttpTesterRunsItsMenuItemsAgainstTheServer()
		{
			string folder = Directory.GetCurrentDirectory();
			string content = Path.Combine(RunFolder, "server");
			// Eight animation bundles and six boutique bundles are written, plus a 5000-character
			// file whose size the sw: message must end with.
			for (int i = 1; i <= 8; i++)
				ServerContent.Write(content, "bundles/animation-" + i + "/a.txt", "animation " + i);
			for (int i = 1; i <= 6; i++)
				ServerContent.Write(content, "bundles/boutique-assetbundles-" + i + "-ggl/b.txt", "boutique " + i);
			ServerContent.Write(content, "fractals/fractals/08/Fireworks.jpg", new string('x', 5000));
			using (ServerContent.Start(RunFolder))
			{
				// The finally block restores the previous working folder even when an assertion
				// throws, so later tests are unaffected.
				Directory.SetCurrentDirectory(RunFolder);
				try
				{
					Directory.CreateDirectory("LocalData/SecureDocuments");
					using (var db = new SQLite.SQLiteConnection("LocalData/SecureDocuments/geocountry.db"))
					{
						db.Execute("CREATE TABLE Country (StartIP TEXT, EndIP TEXT, StartIP_Int INTEGER, EndIP_Int INTEGER, ShortCode TEXT, LongCode TEXT)");
						db.Execute("INSERT INTO Country VALUES (?, ?, ?, ?, ?, ?)", "127.0.0.0", "127.255.255.255", 2130706432L, 2147483647L, "LO", "Loopback");
					}
					var tester = Root.AddComponent<HttpTester>();
					tester.TestOne();
					tester.GetGlobalIP();
					tester.TestHttpFileRequest();
					tester.DLWithContinuation();
					tester.TestHttpPipeline();
					tester.TestPipelineDownloader_Sync();
					tester.TestPipelineDownloader();
					tester.DLUsingCoroutine();
					tester.TestOldHttp();
					tester.TestTaskWaitSystem();
					// Waits until the three runs checked here have logged completion, then checks
					// the other messages.
					Until(() => Logged("Finally done!!!:30") && Logged("Old:") && Logged("HTTPFileDownloader OnComplete:"));
					Assert.True(Logged("Your global country:LO:Loopback"));
					// The sw: message must end with :5000, the size of the Fireworks.jpg written
					// above.
					Assert.True(Logged("sw:") && log.Any(x => x.StartsWith("sw:") && x.EndsWith(":5000")));
					Assert.True(Logged("<Color=Green>HTTPFileDownloader OnComplete:") && !Logged("OnError"));

					tester.STPQueue();
					tester.STPJobs();
					tester.STPAbort();
					tester.TestEnqueuePerformance();
					tester.STPAbort();
					Assert.True(Logged("Shutdown done"));
				}
				finally
				{
					Directory.SetCurrentDirectory(folder);
				}
			}
		}
		/// <summary>ZipDebugger works in an Android device's SD card folder; the test makes it here.</summary>
		[Fact]
		public void ZipDebuggerZipsAndUnzipsTheCardFolder()
		{
			const string card = "/mnt/sdcard";
			const string folder = card + "/data/";
			// The whole card folder is deleted only if the test created it; otherwise only its
			// data folder is removed.
			bool madeCard = !Directory.Exists(card);
			try
			{
				ServerContent.Write(folder, "special/a.txt", "alpha");
				ServerContent.Write(folder, "special/b.txt", "beta");
				var zipper = Root.AddComponent<ZipDebugger>();
				zipper.TestZip();
				zipper.TestZipArchive();
				Assert.Equal("alpha", File.ReadAllText(folder + "Funky/a.txt"));
				Assert.Equal("beta", File.ReadAllText(folder + "Funky/b.txt"));

				// A copy named Test.zip- is made of the Test.zip made above; after UnzipBroken,
				// Funky must still hold exactly the two files.
				File.Copy(folder + "Test.zip", folder + "Test.zip-");
				zipper.UnzipBroken();
				Assert.Equal(2, Directory.GetFiles(folder + "Funky").Length);
			}
			finally
			{
				Directory.Delete(madeCard ? card : folder, true);
			}
		}
	}
}
