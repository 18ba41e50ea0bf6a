/*
 * Drives one download slot for bundle files. DownloadNextFile schedules StartDownloadEachFile on
 * the download thread channel, and that method picks the next file, marks it as this stream's
 * current file and runs DownloadEachFile synchronously. DownloadEachFile checks connectivity,
 * activation and disk space, downloads through the parallel service and validates the size of the
 * temp file. It then copies the file directly, queues it with the extraction manager, or extracts
 * it inline. The success and failure handlers update the per-file progress, the bundle history and
 * this stream's State, CurrentBundleFile and IsDownloading. Clearing CurrentBundleFile is what
 * lets the next DownloadNextFile call go ahead.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using EvdaFen.IO;
using EvdaFen.IO.Compression;
using EvdaFen.Net;
using EvdaFen.Threading;
using Amib.Threading;

using Debug = BundleUpdateServiceDebugLogger;

namespace EvdaFen.WebService
{
	/// <summary>
	/// A stream handles one bundle file at a time. A non-null CurrentBundleFile together with
	/// IsDownloading marks the slot as busy.
	/// </summary>
	[Serializable]
	public class BundleDownloadStream : IBundleDownloadStream
	{
		/// <summary>
		/// Optional sink for CustomLog messages. While it is null, messages are dropped.
		/// </summary>
		public Action<string> LogCallbackHandler;
		/// <summary>
		/// While this flag is true, CurrentBundleFile reads as null even though _currentBundleFile
		/// still refers to the last file.
		/// </summary>
		private bool resetCurrentBundleFile;
		private BundleFileInfo _currentBundleFile;
		
		private BundleDownloadStream(ParallelBundleUpdateService ParallelBundleUpdateService) : 
			base(ParallelBundleUpdateService)
		{
		}
		public void CustomLog(string msg){
			if (this.LogCallbackHandler != null) {
				this.LogCallbackHandler.Invoke (msg);
			}
		}
		public BundleDownloadStream(ParallelBundleUpdateService ParallelBundleUpdateService, List<ParallelBundleUpdateService.BundleTypes> AcceptedBundleTypes)
			: base(ParallelBundleUpdateService)
		{
			this.AcceptedBundleTypes = AcceptedBundleTypes;
		}
		/// <summary>
		/// Assigning null only raises the flag and keeps the backing field. For example, after
		/// OnFileDownloadComplete the getter returns null while _currentBundleFile still holds the
		/// finished file. A non-null assignment clears the flag and stores the value.
		/// </summary>
		public BundleFileInfo CurrentBundleFile { get {
				if(resetCurrentBundleFile){
					return null;
				}
				return _currentBundleFile;
			} private set {
				if (value == null) {
					resetCurrentBundleFile = true;
				} else {
					resetCurrentBundleFile = false;
					_currentBundleFile = value;
				}
			}}
		
		/// <summary>
		/// Null while the slot is idle. Otherwise it returns the service's progress record for the
		/// current file, so the failure handler can reach it only while CurrentBundleFile is still
		/// set.
		/// </summary>
		public BundleFileDownloadProgress CurrentBundleFileDownloadProgress { get {
				if(CurrentBundleFile == null){return null;}
				return this.ParallelBundleUpdateService.BundleFileDownloadProgressManager.
					GetOrCreate(CurrentBundleFile);
			}}
		
		/// <summary>
		/// Returns early while a file is in flight. The scheduled method runs later on another
		/// thread, so StartDownloadEachFile checks again.
		/// </summary>
		protected override void DownloadNextFile ()
		{
			UnityEngine.Debug.Log("DownloadNextFile");
			if (CurrentBundleFile != null) { return; }
			
			ParallelBundleUpdateServiceThreadManager.StartThread(ParallelBundleUpdateServiceThreadManager.ThreadPoolChannel.Download, this.StartDownloadEachFile);
		}
		
		protected void StartDownloadEachFile ()
		{
			BundleFileInfo nextBundleFile = null;
			// These two early returns sit outside the try, so ProceedNextDownload is not called
			// for them and State is left unchanged.
			if(CurrentBundleFile != null){return;}
			if(!HttpRequest.UnityIsInternetReachable){return;}
			
			try {
				// Returns inside the try still run the finally block, so ProceedNextDownload runs
				// after them.
				if(IsDownloading){ return; }
				nextBundleFile = GetNextBundleFile();
				// When no file is pending, the stream goes Idle and waits up to 5 seconds, polling
				// every millisecond and leaving early if it is deactivated. It then asks the
				// service, on the main thread, to activate the download streams again.
				if (nextBundleFile == null) {
					this.State = ProgressState.Idle;
					DateTime start = DateTime.Now;
					while((DateTime.Now - start).TotalSeconds < 5 && IsActivated){
						System.Threading.Thread.Sleep(1);
					}
					UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>{
						this.ParallelBundleUpdateService.ActivateDownloadStreams();
					});
					return;
				}
				CustomLog("StartDownloadEachFile:"+nextBundleFile.Name);
				// The current file must be set before DownloadEachFile runs. The failure handler
				// finds the file's progress record through CurrentBundleFile, so it has to be set
				// first.
				CurrentBundleFile = nextBundleFile;
				IsDownloading = true;
				this.State = ProgressState.Downloading;
				this.DownloadEachFile(nextBundleFile);
				
			} catch (Exception ex) {
				UnityEngine.Debug.LogError(
					"Download each file exception:" + ex.Message + ":" + ex.InnerException
				);
				// Marks the stream as Error and frees the slot by clearing CurrentBundleFile and
				// IsDownloading.
				OnFileDownloadFailure(ex);
			
			} finally {
				// Both branches call ProceedNextDownload, so every path that enters the try
				// reaches it whatever State is.
				if (State == ProgressState.Error) {
					this.ProceedNextDownload();
				} else {
					this.ProceedNextDownload();
				}
			}
		}
		/// <summary>
		/// Runs on the download thread. The no-internet exception below is thrown before the inner
		/// try, so StartDownloadEachFile's catch handles it. Later errors are caught here and
		/// passed to OnFileDownloadFailure.
		/// </summary>
		protected void DownloadEachFile(BundleFileInfo bfi)
		{
			if(!HttpRequest.IsInternetConnectionAvailable){
				UnityEngine.Debug.Log("No internet!!!! Download Each File");
				throw new ParallelBundleUpdateServiceException("No internet connection!");
			}
			// When deactivated, the stream and the file's progress go Idle and the slot is freed.
			// The file is not dequeued.
			if(!IsActivated){ 
				UnityEngine.Debug.Log("Download Eachfile called but not activated returning");
				this.State = ProgressState.Idle;
				this.ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(bfi).State = ProgressState.Idle;
				CurrentBundleFile = null;
				IsDownloading = false;
				return ; 
			}
			if(bfi == null){
				UnityEngine.Debug.Log("Current bundle file is null returning");
				return; }
			
			
			
			
			try {
				bool downloaded = false;
				bool requeued = false;
				BundleFileInfo bundleFile = bfi;
				BundleFileDownloadProgress bundleFileDownloadProgress = 
					this.ParallelBundleUpdateService.BundleFileDownloadProgressManager.
					GetOrCreate(bundleFile);
				this.State = ProgressState.Downloading;
				// Setup download...
				BundleDownloadRequest[] manifestBundleDownloadRequests;
				// The array of matching download requests is both the lock object and the list
				// iterated. Each request starts tracking state changes before the download begins.
				lock ((manifestBundleDownloadRequests = this.ParallelBundleUpdateService.BundleDownloadRequestManager.FindByBundleTags(bundleFile.Tags).ToArray()))
				{
					foreach (BundleDownloadRequest manifestBundleDownloadRequest in manifestBundleDownloadRequests)
					{
						manifestBundleDownloadRequest.GetProgress().StartTrackStateChange();
					}
				}
				
				// Check to see if there is enough space
				if(!bundleFileDownloadProgress.IsSpaceAvailableEnough){
					UnityEngine.Debug.Log("No space available!!!!!!!!");
					throw new ParallelBundleUpdateServiceException("Not enough disk space for download. Disk full probably.");
				}
				bundleFileDownloadProgress.State = ProgressState.Downloading;
				this.State = ProgressState.Downloading;
				EvdaFen.Net.FileDownloader.FileDownloader fileDownloader = null;
				
				
				
					// Download and extract...
					CustomLog("Told To Download bundle file:"+bundleFile.Name);
					// Once a file has failed more than three times (ErrorCount of 4 or more), the
					// service is called with the extra false argument.
					if(bundleFileDownloadProgress.ErrorCount > 3)
					{
						fileDownloader = this.ParallelBundleUpdateService.DownloadEachBundle(
							bundleFile, BundleUpdateInfo.GetOrCreate(this.ParallelBundleUpdateService, "general"),
							false
							);
						
					} else {
						fileDownloader = this.ParallelBundleUpdateService.DownloadEachBundle(
							bundleFile, BundleUpdateInfo.GetOrCreate(this.ParallelBundleUpdateService, "general")
							);
					}
					if (fileDownloader != null) { // Direct mode will not return fileDownloader
						bundleFileDownloadProgress.TimeElasped = fileDownloader.TimeElapsed;
						bundleFileDownloadProgress.BytesPerSecond = fileDownloader.BytesPerSecond;
						// The attempt number logged is ErrorCount + 1. For example, the first try
						// logs 1.
						this.ParallelBundleUpdateService.StatisticsCollector.LogBundleFileDownloadStats(fileDownloader, (bundleFileDownloadProgress.ErrorCount + 1));
					}
					
					// Direct and archive modes both need the temp file to exist and to match the
					// expected size.
					string downloadPath = this.ParallelBundleUpdateService.GetTempPath(bundleFile.Name);
					if (!System.IO.File.Exists(downloadPath))
					{
						// Downloaded file doesn't exists!?!?!?
						throw new ParallelBundleUpdateServiceException(string.Format("Bundle file is missing: {0} @ {1}", bundleFile.Name, downloadPath));
					}
					
					long fileLength = new FileInfo(downloadPath).Length;
					
					// A size mismatch clears the read-only attribute before throwing, so a later
					// File.Delete or overwrite of the temp file is not refused because of that
					// attribute.
					if (bundleFile.Size != fileLength)
					{
						// Incorrect size file...
						if ((System.IO.File.GetAttributes(downloadPath) & FileAttributes.ReadOnly) > 0)
						{
							System.IO.File.SetAttributes(downloadPath, FileAttributes.Normal);
						}
						UnityEngine.Debug.Log("Problem:"+string.Format("Bundle file size not as expected: {0} [{1} != {2}]", bundleFile.Name, bundleFile.Size, fileLength));
						throw new ParallelBundleUpdateServiceException(string.Format("Bundle file size not as expected: {0} [{1} != {2}]", 
							                                             bundleFile.Name, bundleFile.Size, fileLength));
					}
					
					bundleFileDownloadProgress.State = ProgressState.Extracting;
					this.State = ProgressState.Extracting;
					
					// Direct mode copies the file, records success and frees the slot. The return
					// skips the extraction branches below.
					if (bundleFile.DirectMode)
					{
					
						this.ParallelBundleUpdateService.CopyFileDirectly(bundleFile);
						downloaded = true;
						
						this.OnFileDownloadSuccess(bundleFile);
					
						// End and proceed next...
						this.OnFileDownloadComplete();
						return;
					}
					
					
					
					// With the extraction manager, the slot is freed right away. The file's
					// success or failure is reported later, from the extraction thread, through
					// OnExtractionProgress.
					if (this.ParallelBundleUpdateService.UseExtractionManager)
					{
						this.ParallelBundleUpdateService.BundleFileExtractionManager.EnqueueBundleFile(bundleFile, extractionTask =>
						{
							this.OnExtractionProgress(extractionTask);
						});
						requeued = true;
					
					} else {
						
						// Inline mode polls until the service's extract-process count drops below
						// its maximum, sleeping ExtractTimeout milliseconds between checks.
						while(this.ParallelBundleUpdateService.NumberOfExtractProcesses >= this.ParallelBundleUpdateService.MaxExtractProcesses)
						{
							Thread.Sleep(BundleUpdateService.ExtractTimeout);
						}
						
						this.ParallelBundleUpdateService.ExtractBundle(bundleFile);
						downloaded = true;
						
					}
					
					// Inline extraction reports success here and then frees this stream through
					// OnFileDownloadComplete.
					if (downloaded)
					{
						this.OnFileDownloadSuccess(bundleFile);
						this.OnFileDownloadComplete();
					}
					
					// A requeued file only frees the slot here. Its dequeue and history update
					// happen when the manager reports Complete.
					if (requeued)
					{
						this.OnFileDownloadComplete();
					}

			} catch (System.Exception exception) {
				
				this.OnFileDownloadFailure(exception);
				
			}
		}
		
		/// <summary>
		/// Called from the extraction thread through the task's OnProgress callback. It updates
		/// only the file's own progress record, not this stream's State, because the stream may
		/// already be busy with another file. Complete and Error are routed to the per-file success
		/// and failure handlers.
		/// </summary>
		protected void OnExtractionProgress(BundleFileExtractionTask extractionTask)
		{
			switch(extractionTask.State){
			case BundleFileExtractionState.Extracting:
				extractionTask.BundleFileDownloadProgress.State = ProgressState.Extracting;
				extractionTask.BundleFileDownloadProgress.BytesToExtract = extractionTask.TotalEntries;
				extractionTask.BundleFileDownloadProgress.ExtractedBytes = extractionTask.TotalExtracted;
				break;
			case BundleFileExtractionState.Moving:
				extractionTask.BundleFileDownloadProgress.State = ProgressState.Moving;
				extractionTask.BundleFileDownloadProgress.TotalFilesToMove = extractionTask.TotalEntries;
				extractionTask.BundleFileDownloadProgress.TotalFilesMoved = extractionTask.TotalMoved;
				break;
			case BundleFileExtractionState.Complete:
				OnFileDownloadSuccess(extractionTask.BundleFileInfo);
				break;
			case BundleFileExtractionState.Error:
				OnFileDownloadFailure(extractionTask.BundleFileInfo, extractionTask.Exception);
				break;
			}
		}
		
		/// <summary>
		/// Uses the current file. When no file is current, the null check in the overload below
		/// makes this do nothing.
		/// </summary>
		protected void OnFileDownloadSuccess()
		{
			OnFileDownloadSuccess(CurrentBundleFile);
		}
		
		/// <summary>
		/// Marks the stream Complete and frees the slot. It does not touch the per-file progress.
		/// </summary>
		protected void OnFileDownloadComplete()
		{
			State = ProgressState.Complete;
			CurrentBundleFile = null;
			this.IsDownloading = false;
		}
		
		
		/// <summary>
		/// Records the file's Md5 in the bundle history, dequeues the file as Complete and marks
		/// its progress Complete. A null file is ignored.
		/// </summary>
		protected void OnFileDownloadSuccess(BundleFileInfo bundleFile)
		{
			if(bundleFile != null)
			{
				this.ParallelBundleUpdateService.BundleHistoryInfo.SetOrRemoveMd5(bundleFile.Name, bundleFile.Md5);
				this.ParallelBundleUpdateService.DequeueBundleFile(bundleFile, true, ProgressState.Complete);
				this.ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(bundleFile).State = ProgressState.Complete;
				
			}
		}
		
		/// <summary>
		/// Reads CurrentBundleFileDownloadProgress before CurrentBundleFile is cleared. Swapping
		/// those steps would leave the file's progress without the Error state.
		/// </summary>
		protected void OnFileDownloadFailure(Exception exception)
		{
			Debug.LogWarning("OnFileDownloadFailure: {0}", exception.ToString());
			if (this.CurrentBundleFileDownloadProgress != null) {
				this.CurrentBundleFileDownloadProgress.State = ProgressState.Error;
				this.CurrentBundleFileDownloadProgress.Exception = exception;
			}
			this.State = ProgressState.Error;
			this.CurrentBundleFile = null;
			IsDownloading = false;
			
		}
		
		/// <summary>
		/// Used for extraction errors. It deletes the temp archive and marks the file's progress as
		/// Error, but does not dequeue the file or change this stream's State.
		/// </summary>
		protected void OnFileDownloadFailure(BundleFileInfo bundleFile, Exception exception)
		{
			System.IO.File.Delete(this.ParallelBundleUpdateService.GetTempPath(bundleFile.Name));
			
			BundleFileDownloadProgress progress = this.ParallelBundleUpdateService.BundleFileDownloadProgressManager.GetOrCreate(bundleFile);
			progress.State = ProgressState.Error;
			progress.Exception = exception;
			Debug.LogWarning(exception.ToString());
			
		}
	}
}
