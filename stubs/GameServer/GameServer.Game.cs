// Stand-in for the game's own servers: server time, the contest server (uploads, entries, their
// ranking and top ten) and the cloud backup server. The answers come from what clients sent since
// the server started: entries are ranked by votes (none are cast here), then by when they came.
//   GET  /omg/server_time                                   the time now, UTC, round-trip format
//   POST /omg/contest/upload?user=&name=&kind=  (PNG)       {"image_path"}
//   POST /omg/contest/submit?contest_id=&user=&meta= (PNG)  {"record_id","image_path","ranking","total_user"}
//   GET  /omg/contest/status?user=&contest_ids=1,2          {"<id>":{"ranking","total_user"}} for the user's entries
//   GET  /omg/contest/topten?contest_id=&user=              {"top_ten":[{"record_id","rank","image_path","user"}],"total_user"[,"ranking"]}
//   POST /omg/backup/upload?user=&level=&fb= (zip)          {"user_level","upload_time","url"}
//   GET  /omg/backup/latest?user=                           the same for the user's latest backup, or {}
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

public sealed partial class GameServer
{
	private sealed class ContestEntry
	{
		public int RecordId;
		public string User;
		public string ImagePath;
		public string Meta;
		public int Votes;
	}

	private readonly object gameLock = new object();
	private readonly Dictionary<int, List<ContestEntry>> contestEntries = new Dictionary<int, List<ContestEntry>>();
	private readonly Dictionary<string, Hashtable> latestBackups = new Dictionary<string, Hashtable>();
	private int nextRecordId = 1;
	private int nextUploadId = 1;

	private void AddGameAnswers()
	{
		answers["/omg/server_time"] = request => DateTime.UtcNow.ToString("o");
		answers["/omg/contest/upload"] = UploadImage;
		answers["/omg/contest/submit"] = SubmitEntry;
		answers["/omg/contest/status"] = ContestStatus;
		answers["/omg/contest/topten"] = TopTen;
		answers["/omg/backup/upload"] = UploadBackup;
		answers["/omg/backup/latest"] = LatestBackup;
	}

	/// <summary>Keeps the request's body as a made file; gives the address it is served at.</summary>
	private string Keep(HttpListenerRequest request, string folder, string name)
	{
		string path = Path.Combine(SiteFolder, name);
		using (var file = File.Create(path))
			request.InputStream.CopyTo(file);
		lock (gameLock)
			madeFiles[name] = path;
		return string.Format("{0}/{1}/{2}", BaseAddress, folder, name);
	}

	private string UploadImage(HttpListenerRequest request)
	{
		int id;
		lock (gameLock)
			id = nextUploadId++;
		string url = Keep(request, "omg/contest_acp/upload", string.Format("upload_{0}.png", id));
		return fastJSON.JSON.ToJSON(new Hashtable { { "image_path", url } });
	}

	private string SubmitEntry(HttpListenerRequest request)
	{
		int contestId = int.Parse(request.QueryString["contest_id"]);
		string user = request.QueryString["user"] ?? string.Empty;
		ContestEntry entry;
		lock (gameLock)
		{
			List<ContestEntry> entries;
			if (!contestEntries.TryGetValue(contestId, out entries))
				contestEntries[contestId] = entries = new List<ContestEntry>();
			entry = entries.FirstOrDefault(x => x.User == user);
			if (entry == null)
			{
				entry = new ContestEntry { RecordId = nextRecordId++, User = user };
				entries.Add(entry);
			}
			entry.Meta = request.QueryString["meta"];
		}
		entry.ImagePath = Keep(request, "omg/contest_acp/" + contestId, string.Format("contest_{0}_record_{1}.png", contestId, entry.RecordId));
		Hashtable answer = Standing(contestId, user);
		answer["record_id"] = entry.RecordId;
		answer["image_path"] = entry.ImagePath;
		return fastJSON.JSON.ToJSON(answer);
	}

	/// <summary>The entries of a contest, best first.</summary>
	private List<ContestEntry> Ranked(int contestId)
	{
		lock (gameLock)
		{
			List<ContestEntry> entries;
			return contestEntries.TryGetValue(contestId, out entries)
				? entries.OrderByDescending(x => x.Votes).ThenBy(x => x.RecordId).ToList()
				: new List<ContestEntry>();
		}
	}

	/// <summary>The user's ranking and the number of entries; no ranking without an entry.</summary>
	private Hashtable Standing(int contestId, string user)
	{
		List<ContestEntry> ranked = Ranked(contestId);
		var answer = new Hashtable { { "total_user", ranked.Count } };
		int index = ranked.FindIndex(x => x.User == user);
		if (index >= 0)
			answer["ranking"] = index + 1;
		return answer;
	}

	private string ContestStatus(HttpListenerRequest request)
	{
		string user = request.QueryString["user"] ?? string.Empty;
		var answer = new Hashtable();
		foreach (string id in (request.QueryString["contest_ids"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			Hashtable standing = Standing(int.Parse(id), user);
			if (standing.ContainsKey("ranking"))
				answer[id] = standing;
		}
		return fastJSON.JSON.ToJSON(answer);
	}

	private string TopTen(HttpListenerRequest request)
	{
		int contestId = int.Parse(request.QueryString["contest_id"]);
		var topTen = new ArrayList();
		List<ContestEntry> ranked = Ranked(contestId);
		for (int i = 0; i < ranked.Count && i < 10; i++)
			topTen.Add(new Hashtable { { "record_id", ranked[i].RecordId }, { "rank", i + 1 }, { "image_path", ranked[i].ImagePath }, { "user", ranked[i].User } });
		Hashtable answer = Standing(contestId, request.QueryString["user"] ?? string.Empty);
		answer["top_ten"] = topTen;
		return fastJSON.JSON.ToJSON(answer);
	}

	private string UploadBackup(HttpListenerRequest request)
	{
		string user = request.QueryString["user"] ?? string.Empty;
		string name = "backup_" + string.Concat(user.Where(char.IsLetterOrDigit)) + ".zip";
		var backup = new Hashtable
		{
			{ "user_level", int.Parse(request.QueryString["level"] ?? "0") },
			{ "upload_time", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") },
			{ "url", Keep(request, "omg/backup", name) }
		};
		lock (gameLock)
			latestBackups[user] = backup;
		return fastJSON.JSON.ToJSON(backup);
	}

	private string LatestBackup(HttpListenerRequest request)
	{
		Hashtable backup;
		lock (gameLock)
			latestBackups.TryGetValue(request.QueryString["user"] ?? string.Empty, out backup);
		return fastJSON.JSON.ToJSON(backup ?? new Hashtable());
	}
}
