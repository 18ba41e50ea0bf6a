// Stand-in for the game's servers (bundle, ACP and image hosts): a plain HTTP server on 127.0.0.1.
// It serves the files of a content folder at their paths, and makes from the folder, when it
// starts, what the game downloads: one zip archive "<name>.bun" for each folder under bundles/,
// bundle_info.db (table bundle_info as BundleInfo maps it, one row per file of each archive, tags and types from
// bundles.json), bundle_info.bun (that database zipped) and packing_list.json. Made files are
// served under any path that ends with their name; a bundle's file alone under
// "/omg/sources/<its path in the bundle>". "/" answers the caller's address;
// "/default/googleplayvalidator" (the receipt validator) refuses every receipt; a path ending in
// "/check_for_update" answers the bundle server's check for update: the packing list with
// "configuration", the remote configuration read from configuration.json.
//   using (var server = GameServer.Start()) { ... }   (content folder: GameServerContent beside the program)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public sealed partial class GameServer : IDisposable
{
	public const string PackingListName = "packing_list.json";
	public const string BundleInfoDbName = "bundle_info.db";
	public const string BundleInfoArchiveName = "bundle_info.bun";

	private readonly HttpListener listener;
	private readonly string contentFolder;
	private readonly Dictionary<string, string> madeFiles = new Dictionary<string, string>();

	/// <summary>Where one file of a bundle is fetched alone ("/omg/sources/Items/item-1.txt").</summary>
	public const string SourcesPath = "/omg/sources/";

	/// <summary>The files of the bundles, by their path in their bundle.</summary>
	private readonly Dictionary<string, string> sourceFiles = new Dictionary<string, string>();

	/// <summary>Text answers by path, for what the game asks that is not a file.</summary>
	private readonly Dictionary<string, Func<HttpListenerRequest, string>> answers = new Dictionary<string, Func<HttpListenerRequest, string>>();

	private GameServer(string contentFolder)
	{
		this.contentFolder = Path.GetFullPath(contentFolder);
		SiteFolder = Path.Combine(Path.GetTempPath(), "omg-gameserver", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(SiteFolder);
		listener = Listen();
		answers["/"] = request => request.RemoteEndPoint.Address.ToString();
		answers["/default/googleplayvalidator"] = RefuseReceipt;
		AddGameAnswers();
		MakeBundles();
		answers["check_for_update"] = request => CheckForUpdate();
		new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
	}

	/// <summary>"http://127.0.0.1:port", what the server-address setting is pointed at.</summary>
	public string BaseAddress { get; private set; }

	/// <summary>Where the made files are.</summary>
	public string SiteFolder { get; private set; }

	public string VersionHash { get; private set; }

	public static GameServer Start(string contentFolder = null)
	{
		return new GameServer(contentFolder ?? Path.Combine(AppContext.BaseDirectory, "GameServerContent"));
	}

	public void Dispose()
	{
		listener.Close();
		try
		{
			Directory.Delete(SiteFolder, true);
		}
		catch (IOException)
		{
		}
	}

	private HttpListener Listen()
	{
		for (int attempt = 0; ; attempt++)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var http = new HttpListener();
			http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			try
			{
				http.Start();
				BaseAddress = string.Format("http://127.0.0.1:{0}", port);
				return http;
			}
			catch (HttpListenerException)
			{
				if (attempt == 5)
					throw;
			}
		}
	}

	/// <summary>The receipt validator: no receipt is valid here; the answer names the receipt it refused.</summary>
	private static string RefuseReceipt(HttpListenerRequest request)
	{
		var receipt = new Hashtable { { "product_id", request.QueryString["product_id"] }, { "purchase_token", request.QueryString["purchase_token"] } };
		return fastJSON.JSON.ToJSON(new Hashtable { { "is_valid", false }, { "receipt", receipt } });
	}

	private void MakeBundles()
	{
		string bundlesFolder = Path.Combine(contentFolder, "bundles");
		string metaPath = Path.Combine(contentFolder, "bundles.json");
		var meta = File.Exists(metaPath) ? (Hashtable)fastJSON.JSON.Parse(File.ReadAllText(metaPath)) : new Hashtable();
		var files = new Hashtable();
		long size = 0, initialSize = 0;
		var hashes = new StringBuilder();
		string dbPath = Path.Combine(SiteFolder, BundleInfoDbName);
		using (var db = new SQLite.SQLiteConnection(dbPath))
		{
			db.Execute("CREATE TABLE bundle_info (bundle_info_id INTEGER PRIMARY KEY AUTOINCREMENT, bundle_name TEXT, bundle_size TEXT, " +
				"bundle_md5 TEXT, file_name TEXT, file_size TEXT, file_md5 TEXT, tags TEXT, types TEXT)");
			var folders = Directory.Exists(bundlesFolder) ? Directory.GetDirectories(bundlesFolder).OrderBy(x => x, StringComparer.Ordinal) : Enumerable.Empty<string>();
			foreach (string folder in folders)
			{
				string name = Path.GetFileName(folder) + ".bun";
				string archive = Path.Combine(SiteFolder, name);
				Zip(folder, archive);
				madeFiles[name] = archive;
				var info = (meta[Path.GetFileName(folder)] as Hashtable) ?? new Hashtable();
				string tags = (string)info["tags"] ?? string.Empty;
				string types = (string)info["types"] ?? string.Empty;
				long bundleSize = new FileInfo(archive).Length;
				string bundleMd5 = Md5(archive);
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
				{
					string fileName = Path.GetRelativePath(folder, file).Replace('\\', '/');
					sourceFiles[fileName] = file;
					db.Execute("INSERT INTO bundle_info (bundle_name, bundle_size, bundle_md5, file_name, file_size, file_md5, tags, types) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
						name, bundleSize.ToString(), bundleMd5, fileName, new FileInfo(file).Length.ToString(), Md5(file), tags, types);
				}
				files[name] = new Hashtable { { "size", bundleSize }, { "md5", bundleMd5 }, { "tags", tags }, { "types", types } };
				size += bundleSize;
				if (tags.Split(',').Contains("initial-bundle"))
					initialSize += bundleSize;
				hashes.Append(bundleMd5);
			}
		}
		madeFiles[BundleInfoDbName] = dbPath;
		string dbArchive = Path.Combine(SiteFolder, BundleInfoArchiveName);
		using (var zip = ZipFile.Open(dbArchive, ZipArchiveMode.Create))
			zip.CreateEntryFromFile(dbPath, BundleInfoDbName);
		madeFiles[BundleInfoArchiveName] = dbArchive;

		VersionHash = Md5(Encoding.ASCII.GetBytes(hashes.ToString())).Substring(0, 8);
		var packingList = new Hashtable
		{
			{ "version_hash", VersionHash },
			{ "base_url", string.Format("{0}/omg/bundles/{1}/", BaseAddress, VersionHash) },
			{ "initial_file_size", initialSize },
			{ "size", size },
			{ "files", files }
		};
		string packingListPath = Path.Combine(SiteFolder, PackingListName);
		File.WriteAllText(packingListPath, fastJSON.JSON.ToJSON(packingList));
		madeFiles[PackingListName] = packingListPath;
	}

	/// <summary>The packing list and the configuration as they are in the content folder now.</summary>
	private string CheckForUpdate()
	{
		var answer = (Hashtable)fastJSON.JSON.Parse(File.ReadAllText(madeFiles[PackingListName]));
		string configPath = Path.Combine(contentFolder, "configuration.json");
		answer["configuration"] = File.Exists(configPath) ? fastJSON.JSON.Parse(File.ReadAllText(configPath)) : new Hashtable();
		return fastJSON.JSON.ToJSON(answer);
	}

	/// <summary>An ordinary archive: an entry for each folder ("Animations/") and each file.</summary>
	private static void Zip(string folder, string archive)
	{
		using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
		{
			foreach (string sub in Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
				zip.CreateEntry(Path.GetRelativePath(folder, sub).Replace('\\', '/') + "/");
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
				zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
		}
	}

	private static string Md5(string path)
	{
		return Md5(File.ReadAllBytes(path));
	}

	private static string Md5(byte[] data)
	{
		return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
	}

	private void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => Answer(context));
		}
	}

	private void Answer(HttpListenerContext context)
	{
		var response = context.Response;
		try
		{
			string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
			string file = Path.GetFullPath(Path.Combine(contentFolder, path.TrimStart('/')));
			string made;
			Func<HttpListenerRequest, string> answer;
			if (answers.TryGetValue(path, out answer) || answers.TryGetValue(path.Substring(path.LastIndexOf('/') + 1), out answer))
			{
				byte[] body = Encoding.UTF8.GetBytes(answer(context.Request));
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
			}
			else if (file.StartsWith(contentFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file))
				SendFile(context, file);
			else if (madeFiles.TryGetValue(path.Substring(path.LastIndexOf('/') + 1), out made))
				SendFile(context, made);
			else if (path.StartsWith(SourcesPath, StringComparison.Ordinal) && sourceFiles.TryGetValue(path.Substring(SourcesPath.Length), out made))
				SendFile(context, made);
			else
				response.StatusCode = 404;
		}
		catch (Exception e)
		{
			Console.WriteLine("GameServer: " + e.Message);
			try
			{
				response.StatusCode = 500;
			}
			catch (Exception)
			{
				// The server was stopped meanwhile: the response is gone.
			}
		}
		try
		{
			response.Close();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>The whole file, or from a "Range: bytes=N-" start on with 206.</summary>
	private static void SendFile(HttpListenerContext context, string path)
	{
		var response = context.Response;
		using (var stream = File.OpenRead(path))
		{
			long start = 0;
			string range = context.Request.Headers["Range"];
			if (range != null && range.StartsWith("bytes=") && long.TryParse(range.Substring(6).Split('-')[0], out start) && start < stream.Length)
			{
				response.StatusCode = 206;
				response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, stream.Length - 1, stream.Length));
				stream.Position = start;
			}
			else
				start = 0;
			response.ContentLength64 = stream.Length - start;
			stream.CopyTo(response.OutputStream);
		}
	}
}
