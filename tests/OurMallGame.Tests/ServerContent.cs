using System;
using System.IO;

namespace OurMallGame.Tests
{
	/// <summary>
	/// Starts the server stand-in on a content folder the test makes: two bundles, "initial-1"
	/// (tag initial-bundle: Animations/idle.txt, run.txt, walk.txt, and unless left out the
	/// avatar packages) and "level-2" (tag level-2:
	/// Items/item-1.txt), and points the server-address setting at it.
	/// </summary>
	public static class ServerContent
	{
		public static GameServer Start(string runFolder, bool avatars = true)
		{
			string content = Path.Combine(runFolder, "server");
			Write(content, "bundles/initial-1/Animations/idle.txt", "idle");
			Write(content, "bundles/initial-1/Animations/run.txt", "run");
			Write(content, "bundles/initial-1/Animations/walk.txt", "walk");
			Write(content, "bundles/level-2/Items/item-1.txt", "item 1");
			if (avatars)
				Avatars(content);
			Write(content, "bundles.json", "{\"initial-1\": {\"tags\": \"initial-bundle\", \"types\": \"initial\"}, \"level-2\": {\"tags\": \"level-2\", \"types\": \"level\"}}");
			var server = GameServer.Start(content);
			Environment.SetEnvironmentVariable(ServerAddress.Variable, server.BaseAddress);
			return server;
		}

		/// <summary>
		/// The avatar packages of the repo's content (body, head, the first characters' items,
		/// animations) in the initial bundle: what the game's characters spawn from.
		/// </summary>
		public static void Avatars(string content)
		{
			string avatars = Path.Combine(AppContext.BaseDirectory, "GameServerContent", "bundles", "initial-1");
			foreach (string efa in Directory.GetFiles(avatars, "*.efa", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(content, "bundles", "initial-1", Path.GetRelativePath(avatars, efa));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(efa, copy, true);
			}
		}

		/// <summary>
		/// The secure documents and streaming assets of a desktop run, with the server's packing list
		/// where NewBundleUpdateService reads it.
		/// </summary>
		public static EvdaFen.IO.StoragePath Storage(GameServer server)
		{
			var storage = EvdaFen.IO.StoragePath.Instantiate(new EvdaFen.ApplicationDetails("omg", "2.87.0"));
			Directory.CreateDirectory(storage.StreamingAssetsPath);
			Directory.CreateDirectory(storage.TemporaryPath);
			File.Copy(Path.Combine(server.SiteFolder, GameServer.PackingListName), storage.GetSecureDocumentPath(PackingListFile), true);
			return storage;
		}

		public const string PackingListFile = "bundle-package.default.general.ggl-hd_pvretc1-2x.json";
		public const string HistoryFile = "bundle-history.default.general.ggl-hd_pvretc1-2x.json";
		public const string QueueFile = "bundle-queue.default.default.ggl-hd_pvretc1-2x.json";

		public static void Write(string folder, string name, string text)
		{
			string path = Path.Combine(folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}
	}
}
