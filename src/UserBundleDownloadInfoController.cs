using System.Collections.Generic;
using System.IO;
using System.Linq;
using OurMallGame.Models.DB;
using SQLite;

/// <summary>
/// The bundle download history, in its own SQLite file: which archives and files are downloaded
/// (with their md5), queued, downloading or outdated. Safe to use from several threads.
/// </summary>
public class UserBundleDownloadInfoController
{
	public enum UserBundleHistoryStatus
	{
		Queued,
		Downloading,
		Downloaded,
		Outdated
	}

	private static UserBundleDownloadInfoController _instance;
	private readonly object _lock = new object();
	private SQLiteConnection _connection;

	public static UserBundleDownloadInfoController Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new UserBundleDownloadInfoController();
			}
			return _instance;
		}
	}

	/// <summary>True when the history file was already there when Init opened it.</summary>
	public bool IsDBCreatedBefore { get; private set; }

	public void Init(string path)
	{
		lock (_lock)
		{
			if (_connection != null)
			{
				_connection.Close();
			}
			IsDBCreatedBefore = File.Exists(path);
			_connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
			_connection.CreateTable<UserBundleDownloadInfo>();
		}
	}

	/// <summary>Runs the statements in one transaction.</summary>
	public void RunQueries(List<string> queries)
	{
		lock (_lock)
		{
			_connection.RunInTransaction(() =>
			{
				foreach (var query in queries)
				{
					_connection.Execute(query);
				}
			});
		}
	}

	/// <summary>A name with no entry gives an empty entry (no status), never null.</summary>
	public UserBundleDownloadInfo GetUserBundleDownloadInfoByBundleInfoName(string bundleInfoName)
	{
		lock (_lock)
		{
			return _connection.Table<UserBundleDownloadInfo>().Where(x => x.BundleInfoName == bundleInfoName).FirstOrDefault() ?? new UserBundleDownloadInfo();
		}
	}

	public void UpdateRecord(string bundleInfoName, string md5, UserBundleHistoryStatus status)
	{
		lock (_lock)
		{
			_connection.Insert(new UserBundleDownloadInfo { BundleInfoName = bundleInfoName, Md5 = md5, Status = status.ToString() }, "OR REPLACE");
		}
	}

	public void RemoveRecord(string bundleInfoName)
	{
		lock (_lock)
		{
			_connection.Delete<UserBundleDownloadInfo>(bundleInfoName);
		}
	}

	/// <summary>Every entry, by name.</summary>
	public Dictionary<string, UserBundleDownloadInfo> GetUserBundleDownloadInfoDict()
	{
		lock (_lock)
		{
			return _connection.Table<UserBundleDownloadInfo>().ToDictionary(x => x.BundleInfoName);
		}
	}

	/// <summary>The entries still to download (queued, downloading or outdated), by name.</summary>
	public Dictionary<string, UserBundleDownloadInfo> GetQueuedBundle()
	{
		string downloaded = UserBundleHistoryStatus.Downloaded.ToString();
		lock (_lock)
		{
			return _connection.Table<UserBundleDownloadInfo>().Where(x => x.Status != downloaded).ToDictionary(x => x.BundleInfoName);
		}
	}

	/// <summary>The names of every downloaded entry.</summary>
	public List<string> GetDownloadedFileNameByFileNames()
	{
		string downloaded = UserBundleHistoryStatus.Downloaded.ToString();
		lock (_lock)
		{
			return _connection.Table<UserBundleDownloadInfo>().Where(x => x.Status == downloaded).Select(x => x.BundleInfoName).ToList();
		}
	}

	/// <summary>Marks every entry outdated, so each is checked and downloaded again.</summary>
	public void UpdateAllOutdatedRecord()
	{
		lock (_lock)
		{
			_connection.Execute("UPDATE UserBundleDownloadInfo SET status = ?", UserBundleHistoryStatus.Outdated.ToString());
		}
	}
}
