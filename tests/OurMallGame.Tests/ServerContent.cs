using System;
using System.IO;

namespace OurMallGame.Tests
{
	/// <summary>
	/// Starts the server stand-in on a content folder the test makes: two bundles, "initial-1"
	/// (tag initial-bundle: Animations/idle.txt, Animations/walk.txt) and "level-2" (tag level-2:
	/// Items/item-1.txt), and points the server-address setting at it.
	/// </summary>
	public static class ServerContent
	{
		public static GameServer Start(string runFolder)
		{
			string content = Path.Combine(runFolder, "server");
			Write(content, "bundles/initial-1/Animations/idle.txt", "idle");
			Write(content, "bundles/initial-1/Animations/walk.txt", "walk");
			Write(content, "bundles/level-2/Items/item-1.txt", "item 1");
			Write(content, "bundles.json", "{\"initial-1\": {\"tags\": \"initial-bundle\", \"types\": \"initial\"}, \"level-2\": {\"tags\": \"level-2\", \"types\": \"level\"}}");
			var server = GameServer.Start(content);
			Environment.SetEnvironmentVariable(ServerAddress.Variable, server.BaseAddress);
			return server;
		}

		public static void Write(string folder, string name, string text)
		{
			string path = Path.Combine(folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}
	}
}
