using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OurMallGame.Tests
{
	/// <summary>
	/// A scene as the host makes it (app folders under a fresh run folder, the GameController object),
	/// torn down after each test. The engine stand-in is one process-wide player loop, so tests run
	/// one at a time.
	/// </summary>
	public class TestScene : IDisposable
	{
		public TestScene()
		{
			RunFolder = Path.Combine(Path.GetTempPath(), "omg-tests", Guid.NewGuid().ToString("N"));
			Program.SetFolders(RunFolder);
			PlayerLoop.FrameMilliseconds = 1;
			// Each test is a new run of the app: the cloud backup answer it asked for is asked again.
			foreach (string cached in new[] { "_latestData", "_latestDataAsked" })
			{
				var field = typeof(OurMallGame.Services.StandardCloudBackupManager).GetField(cached, BindingFlags.NonPublic | BindingFlags.Static);
				field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
			}
			Root = Scene.Create().gameObject;
			// The game starts from GameController when the scene starts; a test lets it with StartGame.
			Root.GetComponent<GameController>().enabled = false;
			PlayerLoop.RunFrame();
		}

		public string RunFolder { get; private set; }
		public GameObject Root { get; private set; }

		/// <summary>Runs the frame in which the scene starts the game (Setup, StartViewModel).</summary>
		public void StartGame()
		{
			Root.GetComponent<GameController>().enabled = true;
			PlayerLoop.RunFrame();
		}

		/// <summary>The app ends (its files close as the process would close them) and starts again.</summary>
		public void Relaunch()
		{
			PlayerLoop.Quit();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Scene.Create();
			PlayerLoop.RunFrame();
		}

		public void Frames(int count)
		{
			PlayerLoop.RunFrames(count);
		}

		/// <summary>Runs frames until the condition holds, failing after a bounded number.</summary>
		public void Until(Func<bool> condition, int maxFrames = 3000)
		{
			Assert.True(PlayerLoop.RunUntil(condition, maxFrames), "condition not reached in time");
		}

		public virtual void Dispose()
		{
			PlayerLoop.Quit();
			try
			{
				Directory.Delete(RunFolder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
