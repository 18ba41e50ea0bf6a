// The example start of the game: does Unity's part and no more. It points the engine stand-in's
// app folders at a run folder, creates the scene the scripts expect and runs the player loop until
// the main menu is shown (or for at most the given number of frames), with the server stand-in
// answering for the game's servers.
//   dotnet run --project host [frames] [run folder]
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 3000;
		string runFolder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "ourmallgame-run"));
		SetFolders(runFolder);
		// The game's servers: the stand-in on 127.0.0.1, and the server-address setting pointed at it.
		var server = GameServer.Start();
		Environment.SetEnvironmentVariable(ServerAddress.Variable, server.BaseAddress);

		Scene.Create();

		bool shown = PlayerLoop.RunUntil(MainMenuShown, frames);
		Console.WriteLine(shown ? "Main menu shown after {0} frames" : "Ran {0} frames, no main menu", Time.frameCount);
		PlayerLoop.Quit();
		server.Dispose();
		return 0;
	}

	/// <summary>The main menu is up once its view model has finished its first frame.</summary>
	public static bool MainMenuShown()
	{
		return GameController.Instance != null && GameController.Instance.MainMenuViewModel != null && GameController.Instance.MainMenuViewModel.IsInitialized;
	}

	/// <summary>The folders a device gives the app: its data, streaming assets (with the catalogue), cache and saves.</summary>
	public static void SetFolders(string runFolder)
	{
		Application.dataPath = Path.Combine(runFolder, "data");
		Application.streamingAssetsPath = Path.Combine(runFolder, "data", "StreamingAssets");
		Application.persistentDataPath = Path.Combine(runFolder, "persistent");
		Application.temporaryCachePath = Path.Combine(runFolder, "cache");
		foreach (var folder in new[] { Application.streamingAssetsPath, Application.persistentDataPath, Application.temporaryCachePath })
			Directory.CreateDirectory(folder);
		Catalogue.Install();
	}
}
