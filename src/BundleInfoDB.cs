/*
 * Looks up bundle_info rows through a single sqlite-net connection held by a lazily created shared
 * instance. SetupBundleInfoDb must run first to open the connection. Every query method returns an
 * empty result while the connection is null or isDbClosing is set, and CloseConnection sets that
 * flag before disposing. Lookups by file name, by bundle name and by tag are cached in
 * dictionaries guarded by separate lock objects, and SetupBundleInfoDb clears those caches when it
 * reopens. Misses come back as a default BundleInfo whose id is 0 or as empty lists, not as null.
 */
using UnityEngine;
using System.Collections;
using SQLite;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;

public class BundleInfoDB
{
	#region Public

	public SQLite.ITableQuery<BundleInfo> BundleInfoConnection;
	public List<string> tags = new List<string>();

	#endregion
	
	#region Private

	private static BundleInfoDB _instance;
	private string _Path = string.Empty;
	private SQLiteConnection _Connection = null;
	private bool isDbClosing = false;
	/// <summary>
	/// Caches rows by file name. Only rows with a positive id are stored, so a file name with no
	/// row is queried again on every call.
	/// </summary>
	private Dictionary<string, BundleInfo> BundleInfoFileDict = new Dictionary<string, BundleInfo>();
	public Dictionary<string, List<BundleInfo>> BundleInfoWithTags = new Dictionary<string, List<BundleInfo>>();
	public Dictionary<string, List<BundleInfo>> BundleInfoDict = new Dictionary<string, List<BundleInfo>>();

	private object _BundleInfoListLock = new object();
	private object BundleInfoFileDictLock = new object();
	private object _BundleInfoWithTagsLock = new object();

	#endregion

	#region Constructors

	public BundleInfoDB ()
	{
	}

	/// <summary>
	/// Created on first access. The constructor opens nothing, so SetupBundleInfoDb is still needed
	/// before any query returns data.
	/// </summary>
	public static BundleInfoDB Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new BundleInfoDB();
			}
			return _instance;
		}
	}

	#endregion
	
	#region Methods

	/// <summary>
	/// An empty path keeps the path from a previous call. FullMutex opens the connection in
	/// SQLite's serialized mode so the one connection can be shared across threads. The caches are
	/// cleared so rows from an earlier database are not served.
	/// </summary>
	public void SetupBundleInfoDb( string path = "") {
		if(!string.IsNullOrEmpty(path)){
			_Path = path;
		}
		
		SQLiteOpenFlags openFlags = new SQLiteOpenFlags{};

		openFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
		_Connection = new SQLiteConnection(_Path,  openFlags);
		isDbClosing = false;
		BundleInfoFileDict.Clear ();
		BundleInfoWithTags.Clear ();
		BundleInfoDict.Clear ();
	}

	public BundleInfo GetBundleInfoByFileName (string fileName = "") {
		if (string.IsNullOrEmpty (fileName)) {
			return new BundleInfo();
		}

		if (!string.IsNullOrEmpty(fileName)) {
			lock(BundleInfoFileDictLock)
			{
				if (BundleInfoFileDict.ContainsKey(fileName))
				{
					return BundleInfoFileDict[fileName];
				}
				else
				{
					if (isDbClosing || _Connection == null) {
						return new BundleInfo();
					}
					List<BundleInfo> bundleInfoListByFileName = _Connection.Query<BundleInfo> ("select * from bundle_info where file_name = ? LIMIT 1", fileName);
					if(bundleInfoListByFileName.Count() > 0)
					{
						BundleInfo bundle = bundleInfoListByFileName.FirstOrDefault();
						// Only a row with a real id is cached and returned; otherwise the default
						// struct at the end is returned.
						if(bundle.BundleInfoId > 0)
						{
							BundleInfoFileDict.Add(fileName, bundle);
							return bundle;
						}
					}
				}
			}
		}
		return new BundleInfo();
	}

	/// <summary>
	/// Runs each query in turn and appends the first column of every row as text, so queries
	/// returning [a] and [b, c] give [a, b, c]. A query with no rows is logged and skipped.
	/// </summary>
	public List<string> GetStringListByQuery (List<string> queries) {
		List<string> strList = new List<string> ();
		if (isDbClosing || _Connection == null) {
			return strList;
		}
		for (int i = 0; i < queries.Count; i ++)
		{
			string query = queries[i];
			List<object[]> strListQuery = _Connection.Query (query);
			if (strListQuery != null && strListQuery.Count > 0)
			{
				foreach (object[] obj in strListQuery)
				{
					strList.Add(obj[0].ToString());
				}
			}
			else
			{
				Debug.Log("result is null & query is " + query);
				
			}
		}
		
		return strList;
	}


	public List<BundleInfo> RunQuery(string query)
	{
		List<BundleInfo> bundleInfoList = new List<BundleInfo>();
		if (!isDbClosing && _Connection != null) {
			bundleInfoList = _Connection.Query<BundleInfo> (query).ToList();
		}
		return bundleInfoList;
	}



	public List<BundleInfo> GetBundleInfoListByBundleNames (List<string> bundleNames) {
		List<BundleInfo> bundleInfoList = new List<BundleInfo> ();
		if (isDbClosing || _Connection == null || bundleNames.Count == 0) {
			return bundleInfoList;
		}
		// Adds one placeholder per name, then removes the trailing comma: three names give ?,?,?
		// so every name is bound as a parameter.
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < bundleNames.Count; i ++) {
			stringBuilder.Append ("?,");
		}
		stringBuilder.Remove (stringBuilder.Length-1, 1);
		
		bundleInfoList = _Connection.Query<BundleInfo> (string.Format ("select * from bundle_info where bundle_name IN ({0}) order by bundle_name", stringBuilder.ToString ()), bundleNames.Cast<object>().ToArray());
		return bundleInfoList;
	}




	/// <summary>
	/// Gets the bundle infos by a bundlename
	/// </summary>
	/// <returns>The bundle info list by name.</returns>
	/// <param name="bundleName">Bundle name.</param>
	public List<BundleInfo> GetBundleInfoListByBundleName (string bundleName)
	{
				// Returns the cached list object itself, so all callers share it. Empty results
				// are not cached and are queried again on the next call.
				lock(_BundleInfoListLock)
				{
					if (BundleInfoDict.ContainsKey(bundleName)) {
						return BundleInfoDict[bundleName];
					} else {
						if (isDbClosing || _Connection == null) {
							return new List<BundleInfo> ();
						}
						List<BundleInfo> bundleInfoListByBundleName = _Connection.Query<BundleInfo> ("select * from bundle_info where bundle_name = ?", bundleName);
						if (bundleInfoListByBundleName.Count () > 0) {
							BundleInfoDict.Add (bundleName, new List<BundleInfo> ());
							BundleInfoDict [bundleName].AddRange (bundleInfoListByBundleName);
							return BundleInfoDict [bundleName];
						}
					}
				}
				return new List<BundleInfo> ();
	}
	
	
	public List<BundleInfo> GetBundleInfoByFileNames(string query)
	{
		List<BundleInfo> bundleInfoList = new List<BundleInfo> ();
		
		if (isDbClosing || _Connection == null) {
			return bundleInfoList;
		}
		
		bundleInfoList = _Connection.Query<BundleInfo> (query);
		return bundleInfoList;
	}
	
	/// <summary>
	/// Names ending in .bun are looked up as bundle names and all others as file names, each group
	/// in one IN query. The group by leaves one row per name, so ToDictionary sees no duplicate
	/// keys. Names with no row are absent from the outputs.
	/// </summary>
	public void GetBundleInfosByNameList(string[] names, out Dictionary<string, BundleInfo> bundleInfoDict, out Dictionary<string, BundleInfo> fileInfoDict)
	{
		bundleInfoDict = new Dictionary<string, BundleInfo> ();
		fileInfoDict = new Dictionary<string, BundleInfo>();
		
		if (isDbClosing || _Connection == null || names.Length == 0) {
			return;
		}
		
		StringBuilder bundleSb = new StringBuilder();
		StringBuilder fileSb = new StringBuilder();
		List<object> bundleArgs = new List<object>();
		List<object> fileArgs = new List<object>();

		for (int i = 0; i < names.Length; i ++) {
			if(names[i].EndsWith(".bun"))
			{
				bundleSb.Append ("?,");
				bundleArgs.Add (names[i]);
			}
			else
			{
				fileSb.Append ("?,");
				fileArgs.Add (names[i]);
			}
		}

		if(bundleSb.Length > 0)
		{
			bundleSb.Remove (bundleSb.Length-1, 1);
			string query = string.Format("select * from bundle_info where bundle_name in ({0}) group by bundle_name", bundleSb);
			List<BundleInfo> dbBundleInfos = _Connection.Query<BundleInfo> (query, bundleArgs.ToArray());
			Dictionary<string, BundleInfo> dbDictBundleInfoDict = dbBundleInfos.ToDictionary(x => x.BundleName, x => x);
			
			bundleInfoDict = dbDictBundleInfoDict;
		}
		
		if(fileSb.Length > 0)
		{
			fileSb.Remove (fileSb.Length-1, 1);
			string query = string.Format("select * from bundle_info where file_name in ({0}) group by file_name", fileSb);
			List<BundleInfo> dbBundleInfos = _Connection.Query<BundleInfo> (query, fileArgs.ToArray());
			Dictionary<string, BundleInfo> dbDictBundleInfoDict = dbBundleInfos.ToDictionary(x => x.FileName, x => x);
			
			fileInfoDict = dbDictBundleInfoDict;
		}
	}
	
	public BundleInfo GetBundleInfoByBundleName (string bundleName) {
		lock(BundleInfoFileDictLock)
		{
			// Searches the file-name cache first. FirstOrDefault gives a default struct with id 0
			// when nothing matches, which the id test treats as a miss. Rows read from the
			// database here are not added to the cache.
			BundleInfo bundle = BundleInfoFileDict.Values.Where(x => x.BundleName == bundleName).FirstOrDefault();
			if (bundle.BundleInfoId > 0) {
				return bundle;
			}
			if (isDbClosing || _Connection == null) {
				return new BundleInfo();
			}
			List<BundleInfo> bundleInfoListByBundleName = _Connection.Query<BundleInfo> ("select * from bundle_info where bundle_name = ? LIMIT 1", bundleName);
			if (bundleInfoListByBundleName.Count () > 0) {
				bundle = bundleInfoListByBundleName.FirstOrDefault();
				if (bundle.BundleInfoId > 0) {
					return bundle;
				}
			}
			return new BundleInfo();
		}
	}
	
	public List<string> GetFileNamesByTags (List<string> tags) {
		if(tags.Count == 0 || _Connection == null || isDbClosing)
		{
			return new List<string>();
		}
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < tags.Count; i ++) {
			stringBuilder.Append ("?,");
		}
		stringBuilder.Remove (stringBuilder.Length - 1, 1);
		// Matches tags exactly and returns each file name once.
		string query = string.Format ("select distinct(file_name) from bundle_info where tags IN ({0}) ", stringBuilder);
		List<object[]> strList = _Connection.Query (query, tags.Cast<object>().ToArray());
		List<string> strStrList = new List<string> ();
		foreach (object[] obj in strList) {
			strStrList.Add (obj[0].ToString());
		}
		return strStrList;
	}
	
	/// <summary>
	/// Gets the bundle infos by tag
	/// </summary>
	/// <returns>The bundle infos by tag.</returns>
	/// <param name="tag">Tag.</param>
	public List<BundleInfo> GetBundleInfosByTag (string tag) {

		// The closed-connection check comes before the cache lookup, so even cached tags return an
		// empty list while the connection is closed.
		if (string.IsNullOrEmpty(tag) || _Connection == null || isDbClosing) {
			return new List<BundleInfo>();
		}

		IEnumerable<BundleInfo> bundleInfos;
		
		lock(_BundleInfoWithTagsLock)
		{
		if (BundleInfoWithTags.ContainsKey (tag)) {
			return BundleInfoWithTags [tag];
		} else {
			string qu = string.Empty;
			// Tags containing level- must equal the column exactly. Any other tag matches as a
			// substring: ui is bound as %ui% and finds rows whose tags text contains ui. Results
			// are cached even when empty.
			if(tag.Contains("level-"))
			{
				qu = "select * from bundle_info where tags = ?";
				bundleInfos = _Connection.Query<BundleInfo> (qu, tag);
			}
			else
			{
				qu = "select * from bundle_info where tags LIKE ?";
				bundleInfos = _Connection.Query<BundleInfo> (qu, "%" + tag + "%");
			}
			if(!BundleInfoWithTags.ContainsKey(tag))
			{
                BundleInfoWithTags.Add(tag, new List<BundleInfo>());
			}
			BundleInfoWithTags[tag].AddRange(bundleInfos);
			return BundleInfoWithTags [tag];
		}
		}
	}
	
	public void CloseConnection() {
		if (_Connection != null) {
			Debug.Log ("<color=red>close bundle info db connection</color>");
			try {

				// The flag is set before Dispose so the guards in the query methods stop using the
				// connection. _Connection keeps its reference, and SetupBundleInfoDb resets the
				// flag when it opens a new one.
				isDbClosing = true;
				_Connection.Trace = true;
				_Connection.Dispose ();
			} catch (System.Exception err) {
				Debug.Log (err);
			}
		}
	}
	
	#endregion
}
