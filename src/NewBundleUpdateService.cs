/*
 * Downloads zip archives over HTTP and unpacks them on background thread pools, and records
 * per-file download state through UserBundleDownloadInfoController. Construction has to run in a
 * set order. It fixes the storage paths, opens the user download database, loads the packing list
 * that supplies VersionHash and BaseUrl, and then imports the legacy JSON history and queue files
 * once. That import only happens when the database did not exist before. DownloadFile and
 * ExtractFile each queue work items on their own lazily created SmartThreadPool and keep the
 * handles in DownloadTasks and ExtractTasks, which the cancel and clean-up methods consume. The
 * status checks compare database records against the BundleInfoDB catalog to decide which bundles
 * or single files are outdated.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Amib.Threading;
using UnityEngine;
using Action = System.Action;
using Debug = UnityEngine.Debug;
using Ionic.Zip;
using System.Diagnostics;
using System.Linq;
using EvdaFen.IO;
using EvdaFen.WebService;
using EvdaFen.Net.FileDownloader;


/// <summary>
/// DownloadFile, ExtractFile, the cancel methods and CleanupTaskWork share the task lists of one
/// instance. Additions to ExtractTasks are serialized by ExtractTasksLock.
/// </summary>
public class NewBundleUpdateService
{
    #region local variables
    /// <summary>
    /// Static, so it applies to every instance. Each pool reads it only when it is first created,
    /// so a later change does not resize pools that already exist.
    /// </summary>
    public static int MaxWorkerThread = 4;
    
    // Private

    private SmartThreadPool _DownloadStp;
    private SmartThreadPool _ExtractStp;
    private SmartThreadPool _ExtractCallbackStp;
    /// <summary>
    /// Handles of queued download work items. CancelAllDownload uses them to cancel downloads and
    /// CleanupTaskWork uses them to prune finished items.
    /// </summary>
    private List<IWorkItemResult> DownloadTasks = new List<IWorkItemResult>();
    /// <summary>
    /// Handles of queued extraction work items, used in the same way as DownloadTasks.
    /// </summary>
    private List<IWorkItemResult> ExtractTasks = new List<IWorkItemResult>();
    private List<IWorkItemResult> ExtractCallbackTasks = new List<IWorkItemResult>();
    
    /// <summary>
    /// Relative default root, used only when the constructor receives an empty secureDocumentPath.
    /// </summary>
    private string _SecureDocumentPath = "LocalData/SecureDocuments";
    private string _StreamingAssetsPath = string.Empty;
    /// <summary>
    /// Buffer size in bytes given to each ZipFile during extraction (131072 bytes = 128 KiB).
    /// </summary>
    public int ZipBufferSize = 131072;

    private Dictionary<string, bool> DownloadFolderCreated = new Dictionary<string, bool>();

    private System.Object DownloadFolderDictLock = new object();
    private System.Object ExtractTasksLock = new object();

    /// <summary>
    /// Filled by CleanUpHistory from NeedToSaveHistory while holding SaveHistoryLock.
    /// </summary>
    private Dictionary<string, string> BundleHistoryDict = new Dictionary<string, string>();
    /// <summary>
    /// Guards DownloadedTagList in IsBundleDownloadedByTag, HistorySave, and the dictionary and
    /// record updates in CleanUpHistory.
    /// </summary>
    private object SaveHistoryLock = new object();
    /// <summary>
    /// Tags already found fully downloaded, so repeated checks skip the database. This class only
    /// ever adds entries, so a tag stays here after it is cached.
    /// </summary>
    private List<string> DownloadedTagList = new List<string>();
    
    #endregion
    
    /// <summary>
    /// Set from the packing list's "version_hash". SetBundleInfoDb uses it as a folder name under
    /// the temporary path.
    /// </summary>
    public string VersionHash = string.Empty;
    /// <summary>
    /// Set from the packing list's "base_url". SetBundleInfoDb joins it directly to a relative
    /// path, with no separator added.
    /// </summary>
    public string BaseUrl = string.Empty;
    public Dictionary<string, BundleFileInfo> BundleInfoList = new Dictionary<string, BundleFileInfo> ();
    public Dictionary<string, List<string>> BundleTagList = new Dictionary<string, List<string>> ();
    public List<BundleInfo> InitialBundleList = new List<BundleInfo>();
    
    private Dictionary<string, BundleQueueState> QueuedBundleFileInfo = new Dictionary<string, BundleQueueState>();
    private System.Object QueuedBundleFileInfoLock = new object();
    public BundleUpdateProgressState CheckForUpdateState;
    /// <summary>
    /// Starts true. CheckOutdatedBundles sets it to false when any initial-bundle file is already
    /// queued or is found outdated.
    /// </summary>
    public bool IsInitialBundleDownloaded = true;
    public bool IsOutdatedBundleDownloaded = true;
    /// <summary>
    /// Combined with _StreamingAssetsPath by BundleInfoDbFilePath.
    /// </summary>
    private const string BundleInfoDbName = "bundle_info.db";
    /// <summary>
    /// Read from "initial_file_size" by SetPackingList_1. It is 0 when that value is missing.
    /// </summary>
    public long InitialBundleSize=0;
    /// <summary>
    /// Read from "size" by SetPackingList(Hashtable, bool) and written back out by GetPackingList.
    /// </summary>
    private long Size = 0;
    /// <summary>
    /// Set to true once a packing list containing both "size" and "files" is applied. Nothing in
    /// this class sets it back to false.
    /// </summary>
    public bool IsPackingListValid;
    
    private int attemps=0;
    
    public long OutdatedBundleSize = 0;
    
    #region global variables for outdated bundles.
    /// <summary>
    /// Pending name-to-value history entries that CleanUpHistory merges into BundleHistoryDict.
    /// </summary>
    private Dictionary<string,string> NeedToSaveHistory = new Dictionary<string, string>();
    /// <summary>
    /// Pending history record names that CleanUpHistory deletes from the user download database.
    /// </summary>
    private List<string> NeedToRemoveHistory = new List<string>();
    #endregion

    /// <summary>
    /// With a non-empty secureDocumentPath, the root gets a trailing "/" and streamingAssetsPath is
    /// used as given. Otherwise the default root is used, with "StreamingAssets" under it, and the
    /// streamingAssetsPath argument is ignored. All setup steps share one try block, so the first
    /// exception is logged and the steps after it are skipped.
    /// </summary>
    public NewBundleUpdateService(string secureDocumentPath = "", string streamingAssetsPath="")
    {
        #region setup paths
        try
        {
            if(!string.IsNullOrEmpty(secureDocumentPath))
            {
                _SecureDocumentPath = secureDocumentPath + "/";
                _StreamingAssetsPath = streamingAssetsPath;
            }
            else
            {
                _StreamingAssetsPath = System.IO.Path.Combine(_SecureDocumentPath, "StreamingAssets");
            }
            // Must run first, because SetBundleHistory and SetQueuedBundleFileInfo both branch on
            // IsDBCreatedBefore.
            UserBundleDownloadInfoController.Instance.Init(System.IO.Path.Combine(_SecureDocumentPath, _UserBundleDownloadInfoDbName));
            // If the packing list file is missing, ReadAllText throws here and neither history nor
            // queue import runs.
            SetPackingList();
            SetBundleHistory();
            SetQueuedBundleFileInfo();

        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        #endregion
    }

    /// <summary>
    /// Created on first access with up to MaxWorkerThread workers and at least one kept alive. Idle
    /// workers exit after 10000 ms. Exceptions thrown by work items are routed to
    /// Debug.LogException.
    /// </summary>
    private SmartThreadPool DownloadStp
    {
        get
        {
            if (_DownloadStp == null)
            {
                var THREAD_POOL_SETTINGS = new STPStartInfo
                {
                    /* DownloadService */
                    IdleTimeout = 10000,
                    MaxWorkerThreads = MaxWorkerThread,
                    MinWorkerThreads = 1,
					WorkItemPriority = WorkItemPriority.AboveNormal ,
                    ThreadPriority = System.Threading.ThreadPriority.AboveNormal,
                };

                _DownloadStp = new SmartThreadPool(THREAD_POOL_SETTINGS);
                _DownloadStp.ExceptionDelegate += Debug.LogException;


            }
            return _DownloadStp;
        }
    }

    /// <summary>
    /// Same lazy setup as DownloadStp, but work items and threads run at Highest priority.
    /// </summary>
    private SmartThreadPool ExtractStp
    {
        get
        {
            if (_ExtractStp == null)
            {
                var THREAD_POOL_SETTINGS = new STPStartInfo
                {

                    /* ExtractService */
                    IdleTimeout = 10000,
                    MaxWorkerThreads = MaxWorkerThread,
                    MinWorkerThreads = 1,
					WorkItemPriority = WorkItemPriority.Highest,
                    ThreadPriority = System.Threading.ThreadPriority.Highest,
                };
                _ExtractStp = new SmartThreadPool(THREAD_POOL_SETTINGS);
                _ExtractStp.ExceptionDelegate += Debug.LogException;
            }
            return _ExtractStp;
        }
    }

    /// <summary>
    /// Same lazy setup as ExtractStp. Nothing in this class queues work on it.
    /// </summary>
    private SmartThreadPool ExtractCallbackStp
    {
        get
        {
            if (_ExtractCallbackStp == null)
            {
                var THREAD_POOL_SETTINGS = new STPStartInfo
                {

					/* ExtractCallbackService */
                    IdleTimeout = 10000,
                    MaxWorkerThreads = MaxWorkerThread,
                    MinWorkerThreads = 1,
                    WorkItemPriority = WorkItemPriority.Highest,
                    ThreadPriority = System.Threading.ThreadPriority.Highest,
                };
                _ExtractCallbackStp = new SmartThreadPool(THREAD_POOL_SETTINGS);
                _ExtractCallbackStp.ExceptionDelegate += Debug.LogException;
            }
            return _ExtractCallbackStp;
        }
    }

	#region /* private */
	/// <summary>
	/// Drops both pools to Lowest priority and limits extraction to a single thread, so archives
	/// are then unpacked one after another. Reading these properties creates the pools if they do
	/// not exist yet.
	/// </summary>
	public void UpdateThreadPoolsSetting()
	{
		// lower priority of downloading
		DownloadStp.ThreadPoolPriority = System.Threading.ThreadPriority.Lowest;

		// lower priority of extracting and set to run thread one by one to avoid device freeze.
		ExtractStp.ThreadPoolPriority = System.Threading.ThreadPriority.Lowest;
		ExtractStp.MaxThreads = 1;
	}

	/// <summary>
	/// Logs the priorities each pool was started with and the current extraction thread limit.
	/// </summary>
	public void GetThreadPoolsConfig()
	{
		Debug.Log("Extract : " + ExtractStp.STPStartInfo.ThreadPriority);
		Debug.Log("Download : " + DownloadStp.STPStartInfo.ThreadPriority);
		Debug.Log(ExtractStp.MaxThreads);
	}

    /// <summary>
    /// First cancels the tracked work items and clears both lists, then cancels anything else still
    /// queued in the pools. It then shuts both pools down without aborting threads, waiting up to
    /// 1000 ms for each. Afterwards, IsShuttingdown makes DownloadFile return null and ExtractFile
    /// return without queuing anything.
    /// </summary>
    public void ShutDownThreadPools()
    {
        try
        {
            CancelAllExtract();
            CancelAllDownload();
            Debug.Log("Extract shutting down");
            ExtractStp.Cancel();
            Debug.Log("Download shutting down");
            DownloadStp.Cancel();
            Debug.Log("Extract Shutdown");
            ExtractStp.Shutdown(false, 1000);
            Debug.Log("Download Shutdown");
            DownloadStp.Shutdown(false, 1000);
        }
        catch(Exception ex)
        {
            Debug.Log("shutdown thread pools has exception!");
            Debug.LogException(ex);
        }
    }

        /// <summary>
        /// Location of the bundle info database under this instance's streaming-assets folder.
        /// </summary>
        private string BundleInfoDbFilePath
    {
        get
        {
            return System.IO.Path.Combine(_StreamingAssetsPath, BundleInfoDbName);
        }
    }

	#endregion

    #region File name,path
    private string _Platform
    {
        get
        {
            // Fixed platform segment used in every file name below.
            return "ggl";
        }
    }

    private string _TextureQualities
    {
        get
        {
            return "hd_pvretc1";
        }
    }

    private string _BundleQueueFileName
    {
        get
        {
            // With the fixed segments this expands to
            // bundle-queue.default.default.ggl-hd_pvretc1-2x.json under the secure document root.
            return string.Format("bundle-queue.default.default.{0}-{1}-2x.json", _Platform, _TextureQualities);
        }
    }

    private string _BundleHistoryFileName
    {
        get
        {
            return string.Format("bundle-history.default.general.{0}-{1}-2x.json", _Platform, _TextureQualities);
        }
    }

    private string _UserBundleDownloadInfoDbName
    {
        get
        {
            // Same pattern as the history JSON file but with a .db extension. The constructor
            // passes this name to UserBundleDownloadInfoController.Init.
            return string.Format("bundle-history.default.general.{0}-{1}-2x.db", _Platform, _TextureQualities);
        }
    }

    /// <summary>
    /// Full path of the packing list JSON file. SetPackingList reads it, and both SetPackingList
    /// overloads with autoSave write it.
    /// </summary>
    private string FilePath
    {
        get
        {
            string BundleFileName = string.Format("bundle-package.default.general.{0}-{1}-2x.json", _Platform, _TextureQualities);
            return System.IO.Path.Combine(_SecureDocumentPath, BundleFileName);
        }
        
    }

    #endregion
    #region Download and Extract functions
    /// <summary>
    /// Chains the two stages. Extraction is queued only after a successful download, and the
    /// callback then gets ExtractFile's result. A failed download gives false without extracting.
    /// By default ExtractFile deletes the downloaded archive afterwards. If the download pool is
    /// shutting down, null is returned and the callback is never called.
    /// </summary>
    public HTTPRequestFileDownloader DownloadAndExtractFiles(string url, string downloadPath, string targetPath, Action<bool> callback)
    {

        return DownloadFile(url, downloadPath,
            (
                downloadStatus =>
                {
                    if (downloadStatus)
                    {
                        ExtractFile(downloadPath, targetPath, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(false);
                        }
                    }
                }
            )
        );
    }

    /// <summary>
    /// Returns the downloader right away, before any data moves. The transfer runs synchronously
    /// inside a DownloadStp work item. Returns null, without calling the callback, when the pool is
    /// shutting down.
    /// </summary>
    public HTTPRequestFileDownloader DownloadFile(string url, string downloadPath, Action<bool> callback)
    {
        if(DownloadStp.IsShuttingdown)
            return null;
        // Captured by the handlers below. OnError sets it, so if OnComplete also fires afterwards,
        // it reports false.
        bool Error = false;
        var http = new HTTPRequestFileDownloader(url, string.Empty);
        http.BufferSize = 8192;

        // The file is opened only when the transfer starts, with FileShare.None, so no other
        // handle can use it during the download.
        http.OnBeforeStart += (theObj) =>
        {
            var outStream = new FileStream(downloadPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            http.OutputStream = outStream;
            if (http.OutputStream == null)
            {
                UnityEngine.Debug.Log("Stream is null");
            }

        };
        // Closes the file before reporting, so the callback (for example, the extraction step) can
        // open it.
        http.OnComplete += (theobj) =>
        {
            theobj.OutputStream.Close();
            if (!Error)
            {
                if(callback!=null)
                    callback(true);
            }
            else
            {
                if(callback!=null)
                    callback(false);
            }
            http.Close();

        };
        http.OnError += (theobj, exc) =>
        {
            Debug.LogError(exc.Message);
            if(exc.InnerException!=null)
            {
                Debug.LogError(exc.InnerException.Message);
            }
            theobj.OutputStream.Close();
            Error = true;
            if (callback != null)
            {
                callback(false);
            }
            http.Close();
        };

        // Runs on the pool thread, where IsWorkItemCanceled reflects the current work item.
        // CancelAllDownload therefore stops a running transfer at its next progress report.
        http.OnProgressChanged += (theobj) =>
        {
            if (SmartThreadPool.IsWorkItemCanceled)
            {
                Debug.Log("Work item has been cancelled");
                theobj.Cancel();
                theobj.OutputStream.Close();
            }
        };
        // The handle is kept so the item can be cancelled or pruned later.
        DownloadTasks.Add(DownloadStp.QueueWorkItem((() =>
        {
            http.SyncDownload();
        })));
        return http;
    }

    public void ShowExtractStpStatus()
    {
        UnityEngine.Debug.Log("ActiveThreads:" + ExtractStp.ActiveThreads);
        UnityEngine.Debug.Log("Concurrency:" + ExtractStp.Concurrency);
        UnityEngine.Debug.Log("InUseThreads:" + ExtractStp.InUseThreads);
        UnityEngine.Debug.Log("IsIdle:" + ExtractStp.IsIdle);
        UnityEngine.Debug.Log("ThreadPoolPriority:" + ExtractStp.ThreadPoolPriority);
        UnityEngine.Debug.Log("WorkItemsCount:" + ExtractStp.WorkItemsCount);
    }

    /// <summary>
    /// Holding the lock makes the shutdown check and the queueing one step with respect to other
    /// ExtractFile calls. The work item writes every entry under targetPath, replacing existing
    /// files. A failed entry marks the whole result false, but the remaining entries are still
    /// extracted. A cancelled work item never calls the callback.
    /// </summary>
    public void ExtractFile(string sourcePath, string targetPath, Action<bool> callback, bool deleteFile=true)
    {

        lock (ExtractTasksLock)
        {
        if (ExtractStp.IsShuttingdown)
        {
            return;
        }
        ExtractTasks.Add(ExtractStp.QueueWorkItem((() =>
        {
            bool Error = false;
            try
            {
                using (ZipFile zip = new ZipFile(sourcePath))
                {
                    // here, we extract every entry, but we could extract conditionally,
                    // based on entry name, size, date, checkbox status, etc.

                    zip.BufferSize = ZipBufferSize;
                    // -1 turns off DotNetZip's parallel deflate, so the library starts no extra
                    // threads of its own.
                    zip.ParallelDeflateThreshold = -1;

                    foreach (ZipEntry e in zip.Entries)
                    {
                        // Checked before each entry. Cancelling stops at an entry boundary and
                        // leaves the rest unextracted.
                        if (SmartThreadPool.IsWorkItemCanceled)
                        {
                            Error = true;
                            break;
                        }

                        try
                        {
                            // Throws for entries that resolve outside targetPath. That exception
                            // is caught below and counts as an entry error.
                            var extractFilePath = GetExtractFilePath(targetPath, e.FileName);
                            var DirName = System.IO.Path.GetDirectoryName(extractFilePath);
                            // Runs before the directory test, so a directory entry such as "a/b/"
                            // still creates the folder ".../a/b" even if it holds no files.
                            System.IO.Directory.CreateDirectory(DirName);
                            if (e.IsDirectory)
                                continue;
                            if (System.IO.File.Exists(extractFilePath))
                            {
                                System.IO.File.Delete(extractFilePath);
                            }

                            var outStream = System.IO.File.Create(extractFilePath);
                            e.Extract(outStream);
                            outStream.Close();
                        }
                        catch (Exception ex)
                        {
                            Error = true;
                            Debug.LogException(ex);
                        }
                        
                    }
                }

                if (deleteFile)
                {
                    // File.Delete throws UnauthorizedAccessException on a read-only file, so the
                    // flag is cleared first.
                    if (((File.GetAttributes(sourcePath)) & FileAttributes.ReadOnly) > 0)
                    {
                        File.SetAttributes(sourcePath, FileAttributes.Normal);
                    }

                    File.Delete(sourcePath);
                }

                // When cancelled, nothing is reported, so a caller waiting on the callback gets no
                // answer.
                if (!SmartThreadPool.IsWorkItemCanceled)
                {
                    if (!Error && callback != null)
                    {
                        callback(true);

                    }
                    else if (Error && callback != null)
                    {
                        callback(false);


                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                // Failures outside the per-entry loop, such as an unreadable archive, delete the
                // source file even when deleteFile is false.
                if (System.IO.File.Exists(sourcePath))
                {
                    System.IO.File.Delete(sourcePath);
                }
                if (callback != null && !SmartThreadPool.IsWorkItemCanceled)
                {
                    callback(false);
                }
            }

        })));
        }

    }

    /// <summary>
    /// Resolves targetPath to an absolute base that ends in a separator (an empty targetPath means
    /// the current directory) and accepts only entries that resolve under it. Example: base
    /// "/data/out/" with entry "../x" resolves to "/data/x", which fails the prefix test and
    /// throws. The trailing separator keeps "/data/outside/x" from passing as a match for
    /// "/data/out". A rooted entry name replaces the base in Combine and is also rejected. The
    /// comparison is ordinal and therefore case-sensitive.
    /// </summary>
    private static string GetExtractFilePath(string targetPath, string entryName)
    {
        string basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(targetPath) ? "." : targetPath);
        if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
        {
            basePath += System.IO.Path.DirectorySeparatorChar;
        }
        string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, entryName));
        if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
        {
            throw new System.IO.IOException("Zip entry is outside the target folder: " + entryName);
        }
        return fullPath;
    }
    #endregion
    
    #region History function
    /// <summary>
    /// Ensures the history JSON file exists, then imports its name-to-md5 pairs into the user
    /// download database, marking each one Downloaded. The import runs only when the database was
    /// not created before, so it happens at most once per database.
    /// </summary>
    public void SetBundleHistory()
    {
        string targetPath = _SecureDocumentPath;
        string BundleHistoryFilePath = System.IO.Path.Combine(targetPath, _BundleHistoryFileName);
        bool isCreateFile = false;
        if(!System.IO.File.Exists(BundleHistoryFilePath))
        {
            using (var outputFile = System.IO.File.CreateText(BundleHistoryFilePath))
            {
                outputFile.Write(fastJSON.JSON.ToJSON(string.Empty));
                outputFile.Dispose();
            }
            isCreateFile = true;
            
        }

        // The whole history file is read into memory.
        string jsonContent = System.IO.File.ReadAllText(BundleHistoryFilePath);

        #region This is for fixing memory bug. For under 5.8.
        // Repair applies only to a pre-existing file that does not end with "}". Lines are taken
        // off the end of the text, by their character count, until a line holding exactly four
        // double quotes (one complete "key":"value" pair) is reached. Then one more trailing
        // character is dropped and "}" is appended. If the last line already has four quotes, only
        // that one character is replaced. Files of a single line are left unchanged.
        if(!isCreateFile && !UserBundleDownloadInfoController.Instance.IsDBCreatedBefore)
        {
            if(!jsonContent.EndsWith("}"))
            {
                string[] BundleHistoryAllLines = System.IO.File.ReadAllLines(BundleHistoryFilePath);
                if (BundleHistoryAllLines.LongLength>1)
                {
                    string LastLine = BundleHistoryAllLines[BundleHistoryAllLines.LongLength-1];
                    if (LastLine.Count(x => x.Equals('\"')) != 4)
                    {
                        for (long i = BundleHistoryAllLines.LongLength-1; i >= 0; i--)
                        {
                            var removeText = BundleHistoryAllLines[i];
                            if (removeText.Count(x => x.Equals('\"')) == 4)
                            {
                                break;
                            }
                            jsonContent = jsonContent.Remove(jsonContent.Length - removeText.Length);
                        }
                    }
                    jsonContent = jsonContent.Remove(jsonContent.Length - 1);
                    jsonContent = jsonContent + "}";
                }
            }
        }
        #endregion

        #region create json to web db table.
        // If Parse throws, the variable keeps its empty Hashtable, so only the DELETE statement
        // below is run.
        if(!UserBundleDownloadInfoController.Instance.IsDBCreatedBefore)
        {
            var BundleHistoryHashtable = new Hashtable();
            try
            {
                BundleHistoryHashtable = fastJSON.JSON.Parse(jsonContent) as Hashtable;
            }
            catch(Exception ex)
            {
                Debug.LogException(ex);
            }
            if(BundleHistoryHashtable!=null)
            {
                
                try
                {
                    // Each INSERT statement carries up to 500 rows, and the first statement clears
                    // the table. Example: 1201 distinct keys give DELETE, then INSERT statements
                    // of 500, 500 and 201 rows, for four statements in all.
                    const int BatchTotal = 500;
                    const string BaseQuery = "INSERT INTO UserBundleDownloadInfo (bundle_info_name, md5, status) VALUES ";
                    
                    // here is for creating batch per 500 records
                    var BatchQueryStringBuild = new StringBuilder();
                    // for creating batch list for multiple transaction.
                    var BatchQueryStringBuildList = new List<string>();
                    int QueryTotal = 0;
                    BatchQueryStringBuildList.Add("DELETE FROM UserBundleDownloadInfo;");
                    string BatchQuery = string.Empty;

                    var KeyList = new List<string>();
                    // Keys whose string form was already seen are logged and skipped, and they do
                    // not count toward the batch.
                    foreach(var key in BundleHistoryHashtable.Keys)
                    {
                        if(!KeyList.Contains(key.ToString()))
                        {
                            KeyList.Add(key.ToString());
                            // Single quotes are doubled so names and md5 values stay valid SQL
                            // string literals.
                            BatchQueryStringBuild.AppendFormat("('{0}','{1}','{2}'),", 
                                key.ToString().Replace("'", "''"), 
                                BundleHistoryHashtable[key].ToString().Replace("'", "''"),
                                UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString() 
                                );
                        }
                        else
                        {
                            Debug.LogError("why have same key in bundle history!?");
                            continue;
                        }
                        
                        QueryTotal++;
                        if(QueryTotal>=BatchTotal)
                        {
                            // Drops the trailing comma left after the last row tuple.
                            BatchQuery = string.Format("{0}{1}", BaseQuery, BatchQueryStringBuild.Remove(BatchQueryStringBuild.Length - 1, 1));
                            BatchQueryStringBuildList.Add(BatchQuery);
                            QueryTotal = 0;
                            BatchQueryStringBuild = new StringBuilder();
                        }
                        
                    }

                    if (BatchQueryStringBuild.Length > 0)
                    {
                        BatchQuery = BaseQuery + BatchQueryStringBuild;
                        BatchQuery = BatchQuery.Remove(BatchQuery.Length - 1);
                        BatchQueryStringBuildList.Add(BatchQuery);
                    }
					// The DELETE and every INSERT are handed over together as one ordered list.
					UserBundleDownloadInfoController.Instance.RunQueries(BatchQueryStringBuildList);
                    KeyList.Clear();
                }
                catch(Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
			#endregion
        }
    }

    /// <summary>
    /// True only if every catalog file of the bundle has Downloaded status. A bundle with no
    /// catalog files gives true.
    /// </summary>
    public bool IsBundleDownloadedByBundleName(string bundleName)
    {
        const bool DefaultReturnValue = true;
        bool IsDownload = DefaultReturnValue;
        var BundleInfoRecords = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleName);
        for (int i = 0; i < BundleInfoRecords.Count; i++)
        {
            // return function if any bundle in the bundle name is not downloaded
            if (IsBundleDownloadedByFileName(BundleInfoRecords[i].FileName) == false)
            {
                return false;
            }
        }
        return IsDownload;
    }

    /// <summary>
    /// Compares the stored status string against the name of the Downloaded enum value. Any other
    /// status gives false.
    /// </summary>
    public bool IsBundleDownloadedByFileName(string fileName)
    {
        const bool DefaultReturnValue = true;
        bool IsDownload = DefaultReturnValue;
        if(UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(fileName).Status==UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
        {
            IsDownload = true;
        }
        else
        {
            IsDownload = false;
        }
        return IsDownload;
    }

    /// <summary>
    /// Stops at the first tag that is not fully downloaded. An empty tag list gives true.
    /// </summary>
    public bool IsBundleDownloadedByTags(List<string> tags)
    {
        const bool DefaultReturnValue = true;
        bool IsDownload = DefaultReturnValue;
        for (int i = 0; i < tags.Count; i++)
        {
            string tag = tags[i];
            if (IsBundleDownloadedByTag(tag) == false)
            {
                return false;
            }
        }
        return IsDownload;
    }

    /// <summary>
    /// The whole check runs under SaveHistoryLock. A cached tag gives true at once. A tag with no
    /// catalog records gives true without being cached. Records with an empty FileName are ignored.
    /// Any other record not marked Downloaded gives false. When all records pass, the tag is
    /// cached, so later status changes for its files are not seen by this method.
    /// </summary>
    public bool IsBundleDownloadedByTag(string tag)
    {
        const bool DefaultReturnValue = true;
        lock (SaveHistoryLock)
        {
            do
            {
                if (DownloadedTagList.Contains(tag))
                {
                    return DefaultReturnValue;
                }
                var BundleInfoRecords = BundleInfoDB.Instance.GetBundleInfosByTag(tag);
                if (BundleInfoRecords.Count>0)
                {
                    for (int i = 0; i < BundleInfoRecords.Count; i++)
                    {
                        BundleInfo BundleInfoRecord = BundleInfoRecords[i];
                        if (string.IsNullOrEmpty(BundleInfoRecord.FileName))
                        {
                            continue;
                        }
                        var RecordInHistory = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(BundleInfoRecord.FileName);
                        if (RecordInHistory.Status != UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                        {
                            return false;
                        }

                        if(RecordInHistory.Status != UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                        {
                            return false;
                        }
                    }
                    DownloadedTagList.Add(tag);
                }
                else
                {
                    return DefaultReturnValue;

                }
            }
            while (false);
        }
        return DefaultReturnValue;
    }

    /* Save To History */
    public void SaveToHistory(string bundleName, string md5 = "", bool autoSave = true)
    {
        
        // update history to db
        UserBundleDownloadInfoController.Instance.UpdateRecord(bundleName, md5, UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded);
    }

    /// <summary>
    /// Runs HistorySave while holding SaveHistoryLock, which it shares with the tag cache and
    /// CleanUpHistory.
    /// </summary>
    public void SaveHistory()
    {
        lock (SaveHistoryLock)
        {
            HistorySave();
        }

    }

    private void HistorySave()
    {
        
    }

    #endregion
    #region Packing List

    /// <summary>
    /// Applies only version_hash, base_url and initial_file_size through SetPackingList_1. It then
    /// opens the bundle info database if that file is present. A missing packing list file makes
    /// ReadAllText throw to the caller.
    /// </summary>
    public void SetPackingList()
    {
        string content = System.IO.File.ReadAllText(FilePath);

        object OJSON = fastJSON.JSON.Parse(content);
        SetPackingList_1(OJSON as Hashtable);

        if (System.IO.File.Exists(BundleInfoDbFilePath))
        {
            BundleInfoDB.Instance.SetupBundleInfoDb(BundleInfoDbFilePath);
        }
    }

    /// <summary>
    /// Downloads BaseUrl + bundleInfoDbPath into &lt;temporary
    /// path&gt;/&lt;VersionHash&gt;/&lt;bundleInfoDbPath&gt; and unpacks it into StoragePath's
    /// streaming-assets folder. It then reopens BundleInfoDB from BundleInfoDbFilePath. The
    /// callback gets the combined download-and-extract result.
    /// </summary>
    public void SetBundleInfoDb(string bundleInfoDbPath, Action<bool> callback)
    {
        var downloadPath = StoragePath.Instance.TemporaryPath + "/" + VersionHash + "/" + bundleInfoDbPath;
        string url = BaseUrl + bundleInfoDbPath;
        string downloadFolder = System.IO.Path.GetDirectoryName(downloadPath);
        if (!System.IO.Directory.Exists(downloadFolder))
        {
            System.IO.Directory.CreateDirectory(downloadFolder);
        }

        DownloadAndExtractFiles(url, downloadPath, StoragePath.Instance.StreamingAssetsPath, (success =>
        {
            if (success)
            {
                BundleInfoDB.Instance.SetupBundleInfoDb(BundleInfoDbFilePath);
            }
            callback(success);
        }));
    }

    /// <summary>
    /// Acts only when both "version_hash" and "base_url" are present, and a null value for either
    /// becomes an empty string. A missing "initial_file_size" yields 0, but a non-numeric value
    /// makes Convert throw to the caller. autoSave writes GetPackingList's three keys, which do not
    /// include the initial size.
    /// </summary>
    public void SetPackingList_1(Hashtable packingList = null, bool autoSave = false)
    {
        if (packingList != null && packingList.ContainsKey("version_hash") && packingList.ContainsKey("base_url" ))
        {
            /* Set Packing list */
            VersionHash = packingList["version_hash"] != null ? packingList["version_hash"].ToString() : string.Empty;
            BaseUrl = packingList["base_url"] != null ? packingList["base_url"].ToString() : string.Empty;

            InitialBundleSize = packingList["initial_file_size"] != null ? Convert.ToInt64(packingList["initial_file_size"].ToString()) : 0;


            if (autoSave)
            {
                using (var outputFile = System.IO.File.CreateText(FilePath))
                {
                    outputFile.Write(fastJSON.JSON.ToJSON(GetPackingList()));
                }
            }
        }
    }
    
    /// <summary>
    /// The identifying fields are applied whenever both keys exist. Size and IsPackingListValid are
    /// set only when "size" and "files" are also present, though the "files" value itself is not
    /// read. Conversion errors are logged rather than thrown. The file is written only when the
    /// list is valid and autoSave is true.
    /// </summary>
    public void SetPackingList(Hashtable packingList, bool autoSave = false)
    {
        if (packingList != null && packingList.ContainsKey("version_hash") && packingList.ContainsKey("base_url" ))
        {
            try
            {
                /* Set Packing list */
                VersionHash = packingList["version_hash"] != null ? packingList["version_hash"].ToString() : string.Empty;
                BaseUrl = packingList["base_url"] != null ? packingList["base_url"].ToString() : string.Empty;
                if (packingList.ContainsKey("size") && packingList.ContainsKey("files"))
                {
                    Size = Convert.ToInt64(packingList["size"]);
                    IsPackingListValid = true;

                        }
                }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        if (IsPackingListValid)
        {
            if (autoSave)
            {
                using (var outputFile = System.IO.File.CreateText(FilePath))
                {
                    outputFile.Write(fastJSON.JSON.ToJSON(GetPackingList()));
                }

            }
        }
    }

    /// <summary>
    /// Contains exactly version_hash, base_url and size, built from the current field values.
    /// </summary>
    private Hashtable GetPackingList()
    {
        var PackingList = new Hashtable();

        PackingList.Add("version_hash", VersionHash);
        PackingList.Add("base_url", BaseUrl);
        PackingList.Add("size", Size);

        return PackingList;
    }

    /// <summary>
    /// Returns each tag once, in the order first seen across BundleInfoList, and skips null
    /// entries. The values are copied into an array before iterating.
    /// </summary>
    public List<string> GetAllTags()
    {
        List<string> TagList = new List<string>();
        if (BundleInfoList.Values.Count > 0)
        {
            BundleFileInfo[] BundleInfoToArray = null;
            BundleInfoToArray = new BundleFileInfo[BundleInfoList.Values.Count];
            BundleInfoList.Values.CopyTo(BundleInfoToArray, 0);
            foreach (var bundle in BundleInfoToArray)
            {
                if (bundle != null)
                {
                    foreach (var tag in bundle.Tags)
                    {
                        if (!TagList.Contains(tag))
                        {
                            TagList.Add(tag);
                        }
                    }
                }
            }
        }
        return TagList;
    }
    #endregion

    #region Queued Bundle file
    /// <summary>
    /// SetQueuedBundleFileInfo matches these values by their names against the strings in the
    /// legacy queue JSON.
    /// </summary>
    public enum BundleQueueState
    {
        Outdated,
        None,
		New,
		Downloading,
    }

    /// <summary>
    /// Creates an empty queue file if it does not exist. Otherwise, only for a newly created
    /// database, it copies each entry into the user download database with an empty md5. The
    /// mapping is Downloading to Downloading and Outdated to Outdated; New, None and any unknown
    /// value become Queued.
    /// </summary>
    public void SetQueuedBundleFileInfo()
    {
        string targetPath = _SecureDocumentPath;
        string bundleQueuedFilePath = System.IO.Path.Combine(targetPath, _BundleQueueFileName);
        if (!System.IO.File.Exists(bundleQueuedFilePath))
        {
            System.IO.File.Create(bundleQueuedFilePath);
        }
        else
        {
            if(!UserBundleDownloadInfoController.Instance.IsDBCreatedBefore)
            {
                string jsonContent = System.IO.File.ReadAllText(bundleQueuedFilePath);

                Hashtable queuedBundleHashtable = fastJSON.JSON.Parse(jsonContent) as Hashtable;
                if(queuedBundleHashtable != null)
                {
                    foreach(var key in queuedBundleHashtable.Keys)
                    {
                        UserBundleDownloadInfoController.UserBundleHistoryStatus Status = UserBundleDownloadInfoController.UserBundleHistoryStatus.Queued;
                        if (queuedBundleHashtable[key].ToString() == BundleQueueState.New.ToString())

                        {
                        }
						else if(queuedBundleHashtable[key].ToString() == BundleQueueState.Downloading.ToString())
						{
							Status = UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloading;
						}
                        else if (queuedBundleHashtable[key].ToString() == BundleQueueState.Outdated.ToString())
                        {
                            Status = UserBundleDownloadInfoController.UserBundleHistoryStatus.Outdated;
                        }
                        UserBundleDownloadInfoController.Instance.UpdateRecord(key.ToString(), string.Empty, Status);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every call records the file as Queued with an empty md5. bundleState and autoSave are not
    /// read.
    /// </summary>
    public void EnqueueBundleFile(string bundleFileName, BundleQueueState bundleState, bool autoSave = false)
    {
        UserBundleDownloadInfoController.Instance.UpdateRecord(bundleFileName, string.Empty, UserBundleDownloadInfoController.UserBundleHistoryStatus.Queued);
    }
    public void RemoveFromQueue(string bundleName, bool autoSave = false)
    {
    }
    private void SaveDownloadQueueFile()
    {
    }
    #endregion
    #region Check Oudated Bundles
    /// <summary>
    /// For each file tagged "initial-bundle": if its file name or bundle name is already queued, it
    /// is only flagged as not downloaded. Otherwise, a file without Downloaded status, or with an
    /// md5 different from the catalog, has its outdated names computed. Each of those names is then
    /// marked Outdated in the database. The distinct-name list is kept only locally. Exceptions are
    /// logged together with the last stage reached.
    /// </summary>
    public void CheckOutdatedBundles()
    {
        Stopwatch Stopwatch = new Stopwatch();
        Stopwatch.Start();
        string TempPlace = "start check and download outdated bundle";
        try
        {
            
            #region Enqueue initial bundle files for download
            var InitialBundleInfoList = BundleInfoDB.Instance.GetBundleInfosByTag("initial-bundle");
            // A dictionary keyed by queued record name, checked against both file and bundle
            // names.
            var QueuedBundleInfoList = UserBundleDownloadInfoController.Instance.GetQueuedBundle();




            var OutdatedBundleNameList = new List<string>();
            for (int i = 0; i < InitialBundleInfoList.Count; i++)
            {
                BundleInfo BundleFile = InitialBundleInfoList[i];

                // bundle already atemp file in queue. 
                if(QueuedBundleInfoList.ContainsKey(BundleFile.FileName) || QueuedBundleInfoList.ContainsKey(BundleFile.BundleName))
                {
                    IsInitialBundleDownloaded = false;

                    continue;
                }

                
                                var RecordInHistory = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoByBundleInfoName(BundleFile.FileName);
                                if (RecordInHistory.Status != UserBundleDownloadInfoController.UserBundleHistoryStatus.Downloaded.ToString())
                                {
                                    // A file name is always passed here, so
                                    // GetOutdatedBundleZipName uses its per-file branch. It
                                    // returns the bundle name, this file name, or nothing.
                                    var CurrentOutdatedBundleNames = GetOutdatedBundleZipName(BundleFile.BundleName, BundleFile.FileName);
                                    for (int i_Outdated = 0; i_Outdated < CurrentOutdatedBundleNames.Count;i_Outdated++)
                                    {
                                        var OutdatedBundleName = CurrentOutdatedBundleNames[i_Outdated];
                                        if (!string.IsNullOrEmpty(OutdatedBundleName))
                                        {
                                            UserBundleDownloadInfoController.Instance.UpdateRecord(OutdatedBundleName, string.Empty, UserBundleDownloadInfoController.UserBundleHistoryStatus.Outdated);
                                            if(!OutdatedBundleNameList.Contains(OutdatedBundleName))
                                            {
                                                OutdatedBundleNameList.Add(OutdatedBundleName);
                                            }
                                            
                                            IsInitialBundleDownloaded = false;
                                        }
                                    }
                                }
                                else if(RecordInHistory.Md5 != BundleFile.FileMd5)
                                {
                                    var CurrentOutdatedBundleNames = GetOutdatedBundleZipName(BundleFile.BundleName, BundleFile.FileName);
                                    for (int i_Outdated = 0; i_Outdated < CurrentOutdatedBundleNames.Count;i_Outdated++)
                                    {
                                        var OutdatedBundleName = CurrentOutdatedBundleNames[i_Outdated];

                                        if (!string.IsNullOrEmpty(OutdatedBundleName))
                                        {
                                            UserBundleDownloadInfoController.Instance.UpdateRecord(OutdatedBundleName, string.Empty, UserBundleDownloadInfoController.UserBundleHistoryStatus.Outdated);
                                            if(!OutdatedBundleNameList.Contains(OutdatedBundleName))
                                            {
                                                OutdatedBundleNameList.Add(OutdatedBundleName);
                                            }
                                            IsInitialBundleDownloaded = false;
                                        }
                                    }
                                    
                                }
            }

            #endregion
            TempPlace = "complete check and download outdated bundle";
            Stopwatch.Stop();
            
        }
        catch (Exception ex)
        {
            Debug.Log(TempPlace);
            Debug.LogException(ex);
        }

    }

    public void EnqueueInitialBundleFile(string bundleFileName, BundleQueueState bundleState, bool autoSave = false)
    {
    }

    #endregion
    #region Outdated bundle
    /// <summary>
    /// Counts the files of a bundle whose recorded md5 differs from the catalog, or that have no
    /// record at all. When the history is completely empty, every file counts. Reaching half the
    /// bundle's files means the whole bundle name is returned. Bundle mode applies when bundleName
    /// is set and fileName is empty; otherwise the file-name lookup branch is used.
    /// </summary>
    public List<string> GetOutdatedBundleZipName(string bundleName, string fileName)
    {
        int total = 0;
        int records = 0;
        var InitialBundleHistory = UserBundleDownloadInfoController.Instance.GetUserBundleDownloadInfoDict();
        var OutdatedZipNames = new List<string>();
        if (!string.IsNullOrEmpty(bundleName) && string.IsNullOrEmpty(fileName))
        {
            total = 0;
            var BundleInfoRecords = BundleInfoDB.Instance.GetBundleInfoListByBundleName(bundleName);
            for (int iBundle = 0; iBundle < BundleInfoRecords.Count; iBundle++)
            {
                var BundleInfoRecord = BundleInfoRecords[iBundle];
                if (InitialBundleHistory.Count > 0)
                {
                    if (InitialBundleHistory.ContainsKey(BundleInfoRecord.FileName))
                    {
                        var RecordInHistory = InitialBundleHistory[BundleInfoRecord.FileName];
                        if (RecordInHistory.Md5 != BundleInfoRecord.FileMd5)
                        {
                            total++;
                            OutdatedZipNames.Add(BundleInfoRecord.FileName);
                        }
                    }
                    else if(!InitialBundleHistory.ContainsKey(BundleInfoRecord.FileName))
                    {
                        total++;
                        OutdatedZipNames.Add(BundleInfoRecord.FileName);
                    }
                }
                else
                {
                    total++;
                }
                records++;
            }

            // Example: 10 files with 5 outdated gives 5 >= 5, so the bundle name is returned. With
            // 4 outdated, the four file names are returned instead. A bundle with no catalog files
            // gives 0 >= 0 and also returns its name.
            if (total >= (records * 0.5f))
            {
                var UpdateBundleNames = new List<string>();
                UpdateBundleNames.Add(bundleName);
                return UpdateBundleNames;
            }

            if (total > 0 && string.IsNullOrEmpty(fileName) && OutdatedZipNames.Count>0)
            {
                return OutdatedZipNames;
            }


            if (total > 0 && string.IsNullOrEmpty(fileName))
            {
                var UpdateBundleNames = new List<string>();
                UpdateBundleNames.Add(bundleName);
                return UpdateBundleNames;
            }
            else if (total > 0)
            {
                var UpdateBundleNames = new List<string>();
                UpdateBundleNames.Add(bundleName);
                return UpdateBundleNames;
            }

        }
        else
        {
            // Reached whenever a file name is given, or when both arguments are empty. The count
            // covers every file of the bundle that this file belongs to.
            var BundleFile = BundleInfoDB.Instance.GetBundleInfoByFileName(fileName);
            // An id of 0 or less means no catalog row matched, and the result is empty.
            if (BundleFile.BundleInfoId>0)
            {
                int TempTotal = 0;
                var BundleInfoRecords = BundleInfoDB.Instance.GetBundleInfoListByBundleName(BundleFile.BundleName);
                for (int iFile = 0; iFile < BundleInfoRecords.Count; iFile++)
                {
                    var BundleInfoRecord = BundleInfoRecords[iFile];
                    if (InitialBundleHistory.Count > 0)
                    {
                        if (InitialBundleHistory.ContainsKey(BundleInfoRecord.FileName))
                        {
                            if (InitialBundleHistory[BundleInfoRecord.FileName].Md5 != BundleInfoRecord.FileMd5)
                            {
                                total++;
                            }
                        }
                        else if (!InitialBundleHistory.ContainsKey(BundleInfoRecord.FileName))
                        {
                            total++;
                        }
                    }
                    else
                    {
                        total++;
                    }
                    TempTotal++;
                }


                // Same half rule as bundle mode. Below half, the file name passed in is returned,
                // whether or not that particular file is one of the differing ones.
                if (total >= (TempTotal * 0.5f))
                {
                    var UpdateBundleNames = new List<string>();
                    UpdateBundleNames.Add(BundleFile.BundleName);
                    return UpdateBundleNames;
                }
                else if (total == 0)
                {
                    return new List<string>();
                }
                else
                {
                    var UpdateBundleNames = new List<string>();
                    UpdateBundleNames.Add(fileName);
                    return UpdateBundleNames;
                }
            }
            else
            {
                return new List<string>();
            }
        }
        // Bundle mode ends here with an empty list when none of its files differ.
        return new List<string>();
    }

    #endregion

    #region Clean-up outdated slow bundle Update

    /// <summary>
    /// Merges pending saves into BundleHistoryDict, overwriting existing names, and deletes pending
    /// removals from the user download database. The lock is taken for each item. Neither pending
    /// collection is cleared here.
    /// </summary>
    private void CleanUpHistory()
    {
        
        if (NeedToSaveHistory.Count > 0)
        {
            foreach(var key_value in NeedToSaveHistory)
            {
                lock (SaveHistoryLock)
                {
                    if (BundleHistoryDict.ContainsKey(key_value.Key))
                    {
                        BundleHistoryDict[key_value.Key] = key_value.Value;
                    }
                    else
                    {
                        BundleHistoryDict.Add(key_value.Key, key_value.Value);
                    }
                }
                
            }
        }

        if (NeedToRemoveHistory.Count > 0)
        {

            for (int i = 0; i < NeedToRemoveHistory.Count; i++)
            {
                lock (SaveHistoryLock)
                {
                    UserBundleDownloadInfoController.Instance.RemoveRecord(NeedToRemoveHistory[i]);
                }
            }
        }
    }
    #endregion
    #region task clean-up
    /// <summary>
    /// Finished or cancelled handles are gathered first and removed in a second pass, so the lists
    /// are never changed while being indexed. The scratch list is reused for the extract list.
    /// </summary>
    public void CleanupTaskWork()
    {
        var CompleteItemIWorkItemResults = new List<IWorkItemResult>();

        for (int i = 0; i < DownloadTasks.Count; i++)
        {
            if (DownloadTasks[i].IsCompleted || DownloadTasks[i].IsCanceled)
            {
                CompleteItemIWorkItemResults.Add(DownloadTasks[i]);

            }

        }

        for (int i = 0; i < CompleteItemIWorkItemResults.Count; i++)
        {
            DownloadTasks.Remove(CompleteItemIWorkItemResults[i]);
        }

        CompleteItemIWorkItemResults.Clear();


        for (int i = 0; i < ExtractTasks.Count; i++)
        {
            if (ExtractTasks[i].IsCompleted || ExtractTasks[i].IsCanceled)
            {
                CompleteItemIWorkItemResults.Add(ExtractTasks[i]);

            }

        }

        for (int i = 0; i < CompleteItemIWorkItemResults.Count; i++)
        {
            ExtractTasks.Remove(CompleteItemIWorkItemResults[i]);
        }

        CompleteItemIWorkItemResults.Clear();
    }

    /// <summary>
    /// Queued downloads will not start, and a running one stops at its next progress report through
    /// the cancellation check in DownloadFile. Clearing the list drops the handles, so
    /// CleanupTaskWork has nothing left to prune.
    /// </summary>
    public void CancelAllDownload()
    {
        for (int i = 0; i < DownloadTasks.Count; i++)
        {
            DownloadTasks[i].Cancel();
        }
        DownloadTasks.Clear();
    }

    /// <summary>
    /// A running extraction stops before its next entry and then skips its callback. Queued
    /// extractions do not start.
    /// </summary>
    public void CancelAllExtract()
    {
        for (int i = 0; i < ExtractTasks.Count; i++)
        {
            ExtractTasks[i].Cancel();
        }
        ExtractTasks.Clear();
    }

    #endregion
}
