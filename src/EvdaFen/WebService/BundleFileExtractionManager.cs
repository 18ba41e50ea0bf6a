/*
 * Queues downloaded bundle archives and extracts them on the Extract thread channel, running at
 * most MaxExtractionWorker extractions at once. EnqueueBundleFile adds one Queued task per bundle
 * name, sorts the list and schedules ExtractNextBundleFile. That method claims a queued task
 * matching an accepted bundle type and runs ExtractBundleFile2, which writes entries straight into
 * the streaming assets folder, reports through the task's OnProgress and ends in OnComplete or
 * OnError. FinalizeTask removes the task, frees the worker slot and schedules the next run, so the
 * queue drains one trigger after another. The task list is the lock for the queue and worker
 * count, and each task is the lock for its own state and counters.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using EvdaFen.IO.Compression;

using EvdaFen.IO;
using EvdaFen.Net;
using Amib.Threading;
using EvdaFen.Threading;

using Debug = BundleUpdateServiceDebugLogger;

namespace EvdaFen.WebService
{
public class BundleFileExtractionManager
{
	public Action<string> LogCallbackHandler;

	/// <summary>
	/// Static counter shared by every instance. FinalizeTask increments it for both successful and
	/// failed tasks.
	/// </summary>
	public static Int32 TotalExtracted = 0;
	/// <summary>
	/// The worker limit is clamped to at least 1, so for example a value of 0 becomes 1.
	/// </summary>
	public BundleFileExtractionManager(ParallelBundleUpdateService ParallelBundleUpdateService, 
		List<ParallelBundleUpdateService.BundleTypes> AcceptedBundleTypes, Int32 MaxExtractionWorker = 1)
	{
		this.ParallelBundleUpdateService = ParallelBundleUpdateService;
		this.Debug = new BundleUpdateServiceDebugLogger(this);
		this.MaxExtractionWorker = Math.Max(1, MaxExtractionWorker);
		this.ExtractionWorkerCount = 0;
		this.BundleFileExtractionTasks = new List<BundleFileExtractionTask>();
		this.AcceptedBundleTypes = AcceptedBundleTypes;
		TasksComparer = new BundleFileExtractionTaskComparer (this.ParallelBundleUpdateService);
	}
	public void CustomLog(string msg){
		if (LogCallbackHandler != null) {
			LogCallbackHandler (msg);
		}
	}
	
	private ParallelBundleUpdateService ParallelBundleUpdateService;
	
	protected BundleUpdateServiceDebugLogger Debug;
	
	/// <summary>
	/// Public field that can be changed after construction. If it is set to 0, the check in
	/// ExtractNextBundleFile never passes and no task is claimed.
	/// </summary>
	public Int32 MaxExtractionWorker = 1;
	
	
	
	
	
	
	private List<ParallelBundleUpdateService.BundleTypes> AcceptedBundleTypes;
	private BundleFileExtractionTaskComparer TasksComparer;

	/// <summary>
	/// Static setting shared by all instances. It chooses the reader passed to ZipFileFactory.Read.
	/// </summary>
	public static InflateMethod
		InflateMethod = InflateMethod.TinyInflater;
	
	private int ExtractTimeout
	{
		get
		{
			return BundleUpdateService.ExtractTimeout;
		}
	}
	
	private int CopyAndMoveTimeout
	{
		get
		{
			return BundleUpdateService.CopyAndMoveTimeout;
		}
	}
	
	public Int32 ExtractionWorkerCount { get; private set; }
    public List<BundleFileExtractionTask> BundleFileExtractionTasks { get; private set; }
	

    /// <summary>
    /// Tasks are de-duplicated by bundle Name. An enqueue for a name that is already queued or
    /// running is ignored, including its OnProgress callback, but the trigger still runs. A missing
    /// temp file is only logged here; the error surfaces when extraction opens the archive.
    /// </summary>
    public void EnqueueBundleFile(BundleFileInfo BundleFileInfo, Action<BundleFileExtractionTask> OnProgress = null)
    {
        lock (this.BundleFileExtractionTasks)
        {
			CustomLog("BFEM:Enqueued For extraction:"+BundleFileInfo.Name);
			// Add if not queued
            if (!this.BundleFileExtractionTasks.Any(task => task.BundleFileInfo.Name == BundleFileInfo.Name)) 
            {
				CustomLog("BFEM:Task added for extraction:"+BundleFileInfo.Name);
				string bundleFilePath = this.ParallelBundleUpdateService.GetTempPath(BundleFileInfo.Name);
				if(!System.IO.File.Exists (bundleFilePath)){
					CustomLog("BFEM:Error Task(Does not exists!!!):"+BundleFileInfo.Name);
				}
				
                var task = new BundleFileExtractionTask(BundleFileInfo, 
                                                        this.ParallelBundleUpdateService.BundleFileDownloadProgressManager.
					GetOrCreate(BundleFileInfo), OnProgress)
                {
                    State = BundleFileExtractionState.Queued
                };
                this.BundleFileExtractionTasks.Add(task);
                // The list is re-sorted after each add, so FirstOrDefault in ExtractNextBundleFile
                // takes tasks in comparer order.
                this.BundleFileExtractionTasks.Sort(TasksComparer);
            }
        }
        
        this.TriggerExtractNextBundleFile();
    }
	

	/// <summary>
	/// Returns an array of progress records for tasks currently Extracting or Moving, built under
	/// the list lock.
	/// </summary>
	public BundleFileDownloadProgress[] ProcessingBundleProgress
	{
		get
		{
			lock (BundleFileExtractionTasks)
			{
				return BundleFileExtractionTasks
					.Where(task => task.State == BundleFileExtractionState.Extracting ||
					       task.State == BundleFileExtractionState.Moving)
						.Select(task => task.BundleFileDownloadProgress)
							.ToArray();
			}
		}
	}
	
	public void TriggerExtractNextBundleFile()
	{
		ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Extract, this.ExtractNextBundleFile);
	}
	
	/// <summary>
	/// ExtractionWorkerCount is compared and incremented under the list lock, and FinalizeTask
	/// decrements it under the same lock; the extraction itself runs outside it.
	/// </summary>
	private void ExtractNextBundleFile()
	{
		BundleFileExtractionTask task = null;
		lock (this.BundleFileExtractionTasks)
		{
			if (this.ExtractionWorkerCount < this.MaxExtractionWorker)
			{
				// Bundle types are tried in AcceptedBundleTypes order, so a queued task of the
				// first accepted type is claimed before a task of the second type, even if it
				// sorts later in the list.
				foreach (ParallelBundleUpdateService.BundleTypes eachBundleType in AcceptedBundleTypes)
				{
					string typeStr = eachBundleType.ToString().ToLower();
					
					// Each task's State is read under the task's own lock, because extraction
					// threads write it under that lock.
					task = BundleFileExtractionTasks.FirstOrDefault(
						(task2) => { lock(task2){return (task2.State == BundleFileExtractionState.Queued && task2.BundleFileInfo.ContainsType(typeStr));}}
						);
					if(task != null){
						// The slot is counted and the task marked Extracting before the list lock
						// is released. Concurrent runs therefore cannot claim the same task or
						// exceed MaxExtractionWorker.
						this.ExtractionWorkerCount++;
						
						lock (task)
						{
							task.State = BundleFileExtractionState.Extracting;
						}
						break;
					}
				}
			}
		}
		// Other threads can enqueue and read progress while this extraction runs.
		if (task != null)
		{
			this.ExtractBundleFile2 (task);
		}
	}
	/// <summary>
	/// Extracts entries in place into the streaming assets folder, with no staging folder. Each
	/// entry is path-checked, any existing target file is deleted, and then the entry is extracted.
	/// Any exception ends in OnError, and entries extracted before the failure stay on disk.
	/// </summary>
	private void ExtractBundleFile2(BundleFileExtractionTask task){
		string tempDownloadPath = this.ParallelBundleUpdateService.GetTempPath(task.BundleFileInfo.Name);
		CustomLog("Trying to extract:"+tempDownloadPath);
		try{
			
			// The first report marks the task Extracting and notifies the callback before the
			// archive is opened.
			this.ExtractProgress(null, null, task);
			
			System.Diagnostics.Stopwatch extractStopWatch = System.Diagnostics.Stopwatch.StartNew ();
			using (IZipFile zipFile = ZipFileFactory.Read (InflateMethod, tempDownloadPath)) {
				zipFile.BufferSize = BundleUpdateService.ZipBufferSize;
				
				task.TotalEntries = zipFile.Entries.Count;
				task.TotalExtracted = 0;
				
				String sa = StoragePath.Instance.StreamingAssetsPath;
				int totalFiles = task.TotalEntries;
				foreach (IZipEntry entry in zipFile.Entries) {
					
					// Entries are checked one at a time, so entries earlier in the archive are
					// already written when a later entry is rejected.
					if (!IsInsideFolder (sa, entry.FileName)) {
						throw new ParallelBundleUpdateServiceException (string.Format ("Bundle entry outside of target folder: {0}", entry.FileName));
					}
					String newLocationFileName = StoragePath.Instance.GetStreamingAssetsPath (entry.FileName);
					System.Diagnostics.Stopwatch timeoutCounter = System.Diagnostics.Stopwatch.StartNew ();
					// Retries the delete while the target file exists, sleeping ExtractTimeout
					// milliseconds after each failure. For example, with 200 ms the first failure
					// is rethrown after about five or six attempts, once elapsed time passes 1000
					// ms. With 0 ms the retries spin without pausing until that limit.
					while (System.IO.File.Exists (newLocationFileName)) {
						try {
							
							System.IO.File.Delete (newLocationFileName);
							
						} catch (Exception ex) {
							
							Debug.
								LogWarning (
							"Cannot delete file '{0}', file possibly locked, will retry in {2} milliseconds:\n{1}",
							newLocationFileName, ex, this.ExtractTimeout);
							System.Threading.Thread.Sleep (this.ExtractTimeout);
							// A file that stays locked for over a second fails the bundle with the
							// original exception.
							if((timeoutCounter.ElapsedMilliseconds)>1000){
								timeoutCounter.Stop();
								Debug.
									LogError (
								"Cannot delete file '{0}', file possibly locked and retried failed for over {2} milliseconds:\n{1}",
								newLocationFileName, ex, timeoutCounter.ElapsedMilliseconds);
								Console.WriteLine("Throw error because cannot delete:"+ex.Message);
								throw;
							}
						}
					}
					timeoutCounter.Stop();
					try{
						entry.Extract (sa);
					}catch(Exception ex){
						Console.WriteLine("Extraction error:"+ex.Message);
						throw;
					}
					// The report comes before the increment, so the callback sees TotalExtracted
					// without the entry just written. Each report also sleeps ExtractTimeout
					// milliseconds.
					this.ExtractProgress (null, null, task);
					task.TotalExtracted++;
					totalFiles--;
				}
				// No separate move step happens here. The Moving phase is reported once with every
				// entry counted as moved.
				this.MoveProgress (zipFile.Entries.Count, zipFile.Entries.Count, task);
			}
			extractStopWatch.Stop ();
			// A failure to delete the temp archive is ignored, and the task still completes.
			try {
				
				if ((System.IO.File.GetAttributes(tempDownloadPath) & FileAttributes.ReadOnly) > 0) {
					System.IO.File.SetAttributes(
						tempDownloadPath, FileAttributes.Normal);
				}
				
				System.IO.File.Delete(
					tempDownloadPath);
				
			} catch (Exception) {
			}
			
			this.OnComplete(task);
			CustomLog("Extraction Done:"+tempDownloadPath);
		}catch(Exception ex){
			UnityEngine.Debug.Log("Exception unzip:"+tempDownloadPath);
			UnityEngine.Debug.Log("Unzip exception happened!!!:"+ex.Message);
			this.OnError(task, ex);
		}
	}
	
	/// <summary>
	/// Works without a task: it stages the archive into a "&lt;name&gt;.tmp" temp folder, counts
	/// the files and deletes the archive. It does not copy into streaming assets or report
	/// progress, and every error is only logged.
	/// </summary>
	public void ExtractBundleFile(BundleFileInfo bfi)
	{

		string tempDownloadPath = this.ParallelBundleUpdateService.GetTempPath(bfi.Name);
		if (System.IO.File.Exists(tempDownloadPath))
		{
			try
			{

				// The staging folder is the temp path of the bundle name plus ".tmp". For example,
				// bundle "ui" stages into the temp path of "ui.tmp".
				string tempExtractPath = this.ParallelBundleUpdateService.GetTempPath(String.Format("{0}.tmp", bfi.Name));
				
				// Do some cleanup first...
				if (System.IO.Directory.Exists(tempExtractPath))
				{
					
					// Empties an existing staging folder. Read-only flags are cleared on top-level
					// files before they are deleted, and subfolders are deleted recursively.
					DirectoryInfo dirInfo = new DirectoryInfo(tempExtractPath);
					foreach (FileInfo file in dirInfo.GetFiles())
					{
						if ((file.Attributes & FileAttributes.ReadOnly) > 0)
						{
							System.IO.File.SetAttributes(file.FullName, FileAttributes.Normal);
						}
						file.Delete();
					}
					foreach (DirectoryInfo eachDir in dirInfo.GetDirectories())
					{
						eachDir.Delete(true);
					}
				}
				
				// (Re)create empty temp extract directory
				System.IO.Directory.CreateDirectory(tempExtractPath);
				
				// Extract...
				int totalWithDir = this.ExtractAll(tempDownloadPath, tempExtractPath);
				
				// Counts files in all nested folders. A count of zero is only logged.
				int extractedFiles = System.IO.Directory.GetFiles(tempExtractPath, "*", SearchOption.AllDirectories).Length;
				if (extractedFiles == 0)
				{
					UnityEngine.Debug.LogError("Unable to extract?!?!?!?:" + tempExtractPath);
				}
				
				try
				{
					if ((System.IO.File.GetAttributes(tempDownloadPath) & FileAttributes.ReadOnly) > 0)
					{
						System.IO.File.SetAttributes(tempDownloadPath, FileAttributes.Normal);
					}
					System.IO.File.Delete(tempDownloadPath);

				}
				catch (Exception)
				{
				}
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.Log ("ExtractBundleFile:Extract problem:"+ex.Message);
			}
			
		} else {
			UnityEngine.Debug.Log ("Unable to find the file for extraction");
			
			
		}
	}
	
	/// <summary>
	/// Task-based staging variant. It extracts into the staging folder, copies the result into
	/// streaming assets with Moving reports, deletes the archive and the staging folder, then calls
	/// OnComplete. Any error goes to OnError.
	/// </summary>
	private void ExtractBundleFile(BundleFileExtractionTask task)
	{
		string tempDownloadPath = this.ParallelBundleUpdateService.GetTempPath(task.BundleFileInfo.Name);
		try
		{
			
			this.ExtractProgress(null, null, task);
			
			string tempExtractPath = this.ParallelBundleUpdateService.GetTempPath(String.Format("{0}.tmp", task.BundleFileInfo.Name));
			
			// Do some cleanup first...
			if (System.IO.Directory.Exists(tempExtractPath))
			{
				
				DirectoryInfo dirInfo = new DirectoryInfo(tempExtractPath);
				foreach (FileInfo file in dirInfo.GetFiles())
				{
					if ((file.Attributes & FileAttributes.ReadOnly) > 0)
					{
						System.IO.File.SetAttributes(file.FullName, FileAttributes.Normal);
					}
					file.Delete();
				}
				foreach (DirectoryInfo eachDir in dirInfo.GetDirectories())
				{
					eachDir.Delete(true);
				}
			}
			
			// (Re)create empty temp extract directory
			
			System.IO.Directory.CreateDirectory(tempExtractPath);
			
			// Extract...
			int totalWithDir = this.ExtractAll(tempDownloadPath, tempExtractPath, task);
			
			// Move to actual path...
			int count = 0;
			// count is passed by ref and advanced by the service's copy. The final MoveProgress
			// reports it against the archive's entry count.
			this.ParallelBundleUpdateService.CopyDirectoriesAndFiles(
				tempExtractPath, 
				StoragePath.Instance.StreamingAssetsPath, 
				ref count, 
				totalWithDir, 
					(totalMoved, totalFiles) => this.MoveProgress(totalMoved, totalFiles, task)
			);
			MoveProgress(count, totalWithDir, task);
			
			try
			{
				if ((System.IO.File.GetAttributes(tempDownloadPath) & FileAttributes.ReadOnly) > 0)
				{
					System.IO.File.SetAttributes(tempDownloadPath, FileAttributes.Normal);
				}
				System.IO.File.Delete(tempDownloadPath);

			}
			catch (Exception)
			{
			}
			
			try
			{
				System.IO.Directory.Delete(tempExtractPath, true);
			}
			catch (Exception)
			{
			}
			UnityEngine.Debug.Log("Extract bundle task done!!!!!!!!!!!!!");
			this.OnComplete(task);
			
		}
		catch (Exception ex)
		{
			this.OnError(task, ex);
		}
	}
	
	/// <summary>
	/// Checks every entry's path before extracting any of them, so a rejected archive writes
	/// nothing. Returns zipFile.Entries.Count. When task is null, the progress handler returns at
	/// once.
	/// </summary>
	private int ExtractAll(string tempDownloadPath, string tempExtractPath, BundleFileExtractionTask task = null)
	{
		UnityEngine.Debug.Log("Extract all");
		int totalWithDir = 0;
		Stopwatch extractStopWatch = Stopwatch.StartNew();
		using (IZipFile zipFile = ZipFileFactory.Read(InflateMethod, tempDownloadPath))
		{
			zipFile.BufferSize = BundleUpdateService.ZipBufferSize;
			foreach (IZipEntry entry in zipFile.Entries)
			{
				if (!IsInsideFolder(tempExtractPath, entry.FileName))
				{
					throw new ParallelBundleUpdateServiceException(string.Format("Bundle entry outside of target folder: {0}", entry.FileName));
				}
			}
			zipFile.ExtractProgress += 
				(object obj, ExtractProgressEventArgs evt) => { 
					this.ExtractProgress(obj, evt, task);
				};
			zipFile.ExtractAll(tempExtractPath);
			
			totalWithDir = zipFile.Entries.Count;
		}
		
		extractStopWatch.Stop();
		
		UnityEngine.Debug.Log("Extract Time:"+(task != null ? task.BundleFileInfo.Name : tempDownloadPath)+":"+extractStopWatch.ElapsedMilliseconds+":"+extractStopWatch.ElapsedTicks);
		return totalWithDir;
	}
	
	/// <summary>
	/// Resolves both paths to absolute form and requires the entry to fall under the root plus a
	/// separator. For example, with root "/data/sa", the entry "../x" resolves to "/data/x" and
	/// fails, and a sibling "/data/sa2/x" also fails. An entry that resolves to the root itself
	/// passes through the second clause. A null entry is treated as empty, and an empty base folder
	/// means the current directory.
	/// </summary>
	private static bool IsInsideFolder(string baseFolder, string entryName)
	{
		string folder = string.IsNullOrEmpty(baseFolder) ? "." : baseFolder;
		string separator = Path.DirectorySeparatorChar.ToString();
		string root = Path.GetFullPath(folder);
		if (!root.EndsWith(separator))
		{
			root += separator;
		}
		string fullPath = Path.GetFullPath(Path.Combine(folder, entryName ?? string.Empty));
		return fullPath.StartsWith(root, StringComparison.Ordinal) || (fullPath + separator) == root;
	}
	
	/// <summary>
	/// Counters are updated only for before- and after-entry events, and every call sets the state
	/// to Extracting. The callback and the sleep run outside the task lock.
	/// </summary>
	private void ExtractProgress(Object sender, ExtractProgressEventArgs e, BundleFileExtractionTask task)
	{
		if (task == null)
		{
			return;
		}
		lock (task)
		{
			if (e != null)
			{
				if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry ||
					e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
				{
					task.TotalEntries = e.EntriesTotal;
					task.TotalExtracted = e.EntriesExtracted;
				}
			}
			task.State = BundleFileExtractionState.Extracting;
		}
		if (task.OnProgress != null)
		{
			task.OnProgress(task);
		}
		
		// Sleeps after every report, which slows extraction by ExtractTimeout milliseconds per
		// event. A value of 0 or less skips the pause.
		if (this.ExtractTimeout > 0)
		{
			Thread.Sleep(this.ExtractTimeout);
		}
	}

	/// <summary>
	/// Writes the counters and the Moving state under the task lock, then notifies the callback and
	/// sleeps CopyAndMoveTimeout milliseconds when that value is positive.
	/// </summary>
	private void MoveProgress(Int32 totalMoved, Int32 totalFiles, BundleFileExtractionTask task)
	{
		lock (task)
		{
			task.TotalEntries = totalFiles;
			task.TotalMoved = totalMoved;
			task.State = BundleFileExtractionState.Moving;
		}
		
		if (task.OnProgress != null)
		{
			task.OnProgress(task);
		}
		
		if (this.CopyAndMoveTimeout > 0)
		{
			Thread.Sleep(this.CopyAndMoveTimeout);
		}
	}
	
	private void OnComplete(BundleFileExtractionTask task)
	{
		lock (task)
		{
			task.State = BundleFileExtractionState.Complete;
		}

		this.FinalizeTask(task);
	}
	
	private void OnError(BundleFileExtractionTask task, Exception exception)
	{
		lock (task)
		{
			task.State = BundleFileExtractionState.Error;
			task.Exception = exception;
		}


		this.FinalizeTask(task);
	}
	
	/// <summary>
	/// Invokes the callback once more, now with Complete or Error. Exceptions from the callback are
	/// logged and swallowed, so the task is still removed and its worker slot freed under the list
	/// lock before the next extraction is scheduled.
	/// </summary>
	private void FinalizeTask(BundleFileExtractionTask task)
	{
		TotalExtracted++;
		// Invoke post-processing callback...
		if (task.OnProgress != null)
		{
			try
			{
				task.OnProgress(task);
			}
			catch (Exception ex)
			{
				Debug.LogWarning(ex.ToString(), ex);
			}
		}
		
		// Remove from Queue
		lock (this.BundleFileExtractionTasks)
		{
			this.BundleFileExtractionTasks.Remove(task);
			// Free waiting for thread
			this.ExtractionWorkerCount--;
		}
		
		// Do next extraction job...
		this.TriggerExtractNextBundleFile();
	}


}



/// <summary>
/// Holds one bundle's extraction state. The manager reads and writes State and the counters while
/// holding a lock on the task object itself.
/// </summary>
public class BundleFileExtractionTask
{
	
	public Exception Exception;
	public Int32 TotalEntries;
	public Int32 TotalExtracted;
	public Int32 TotalMoved;
	public BundleFileExtractionState State;
	
	public BundleFileExtractionTask(BundleFileInfo BundleFileInfo, 
	                                BundleFileDownloadProgress BundleFileDownloadProgress, 
	                                Action<BundleFileExtractionTask> OnProgress = null)
	{
		// A new task starts Idle; EnqueueBundleFile sets it to Queued before adding it to the
		// list.
		this.State = BundleFileExtractionState.Idle;
		this.BundleFileInfo = BundleFileInfo;
		this.BundleFileDownloadProgress = BundleFileDownloadProgress;
		this.OnProgress = OnProgress;
		
		this.Exception = null;
		this.TotalEntries = 0;
		this.TotalExtracted = 0;
		this.TotalMoved = 0;
	}
	public Action<BundleFileExtractionTask> OnProgress { get; private set; }
	public BundleFileInfo BundleFileInfo { get; private set; }
	public BundleFileDownloadProgress BundleFileDownloadProgress { get; private set; }
}
}
