/*
 * Editor context-menu tests for NewBundleUpdateService, bundle extraction and packing-list
 * lookups. The concurrency test queues 100 work items on a 20-thread pool, and the calling thread
 * blocks on a semaphore until the last item releases it. TestPackingList must run its steps in
 * order: it parses packing_list.json, builds the file-to-bundle map, loads bundle history, then
 * times disk checks against in-memory lookups. TestFileIO reads both the map and BundleHistory, so
 * it fails if called before those steps.
 */
using UnityEngine;
using System.Collections;
using EvdaFen.IO;
using System.IO;
using System;
using EvdaFen.Diagnostics;
using EvdaFen;
using Amib.Threading;
using System.Threading;
using System.Collections.Generic;
using fastJSON;
using Stopwatch = System.Diagnostics.Stopwatch;

public class NBUSTester : MonoBehaviour {

	System.Random rnd = new System.Random();
	/// <summary>
	/// Maps each file name to the bundle keys whose file lists contain it, with no key listed
	/// twice.
	/// </summary>
	Dictionary<string, List<string>> FileToBundleMap = new Dictionary<string, List<string>>();

	private SmartThreadPool _Stp;
	private NewBundleUpdateService _BUS;

	public int Counter;
	Semaphore s;
	Hashtable BundleHistory;
	SmartThreadPool Stp
	{
		get
		{
			if (_Stp == null)
			{
				// Minimum and maximum threads are both 20, so the pool stays at 20 threads.
				// Exceptions thrown in work items are logged to the Unity console.
				STPStartInfo STPInfo = new STPStartInfo()
				{
					IdleTimeout = 10000,
					MaxWorkerThreads = 20,
					MinWorkerThreads = 20,
					ThreadPriority = System.Threading.ThreadPriority.Normal
				};
				_Stp = new SmartThreadPool(STPInfo);
                _Stp.ExceptionDelegate += UnityEngine.Debug.LogException;
			}
			return _Stp;
		}
	}

	NewBundleUpdateService BUS
	{
		get
		{
			if (_BUS == null)
			{
				// One service with empty constructor arguments is created on first access and
				// shared by the tests that use BUS.
				_BUS = new NewBundleUpdateService(string.Empty, string.Empty);
			}
			return _BUS;
		}
	}

	// Use this for initialization
	void Start () {
	}

	public void Concurrency_Task_1(int TaskID)
	{
		BUS.EnqueueBundleFile("File_" + TaskID, NewBundleUpdateService.BundleQueueState.Downloading);
		int wt = rnd.Next(50, 100);
		wt = 0;
		// With wt set to 0, the sleep only gives up the rest of the thread's time slice.
		Thread.Sleep(wt);
		BUS.SaveToHistory("File_" + TaskID);
		// Interlocked.Decrement ensures that only the item taking Counter from 1 to 0 releases the
		// semaphore. With 100 tasks, that is the hundredth to finish.
		if(Interlocked.Decrement(ref Counter) == 0)
		{
			s.Release();
		}
	}

	float GetMem()
	{
		// Adds managed heap size to Unity's allocated memory and divides by 1,000,000, so
		// 250,000,000 bytes gives 250.
		return (GC.GetTotalMemory(false) + UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong())/1000000.0f;
	}

	[ContextMenu("Test nbus")]
	public void JsonTest()
	{
		NewBundleUpdateService NUS = new NewBundleUpdateService(string.Empty, string.Empty);
		List<string> BundleNameList = new List<string>();

        DirectoryInfo DI = new DirectoryInfo("Assets/StreamingAssets");
        string TempStoragePath = "LocalData/SecureDocuments/Temp/test";
		foreach (FileInfo FI in DI.GetFiles("*.bun"))
		{
            // The extraction callback is empty, so results are not checked.
            NUS.ExtractFile(FI.FullName, TempStoragePath, (result) =>
            {
                
            });
        }
        BundleInfoDB.Instance.CloseConnection();
	}

    [ContextMenu("Test Concurrency")]
    public void Concurrency_1()
    {
        UnityEngine.Debug.Log("Coincurrency test 1");
        int TaskCount = 100;
        Counter = TaskCount;
        // Initial count 0 and maximum 1, so WaitOne blocks until the single release from the last
        // task.
        s = new Semaphore(0, 1);

        for (int i = 0; i < TaskCount; i++)
        {
            // Copies i so each lambda captures its own index rather than the shared loop variable.
            int k = i;
            Stp.QueueWorkItem(() => 
            {
                Concurrency_Task_1(k);
            });
        }

        UnityEngine.Debug.Log("Start to wait");
        // Blocks the calling thread until all 100 work items have finished.
        s.WaitOne();
        UnityEngine.Debug.Log("Test done");
    }

	[ContextMenu("TestJSON")]
	public void TestJSON()
	{
		BUS.EnqueueBundleFile("File_" + 1, NewBundleUpdateService.BundleQueueState.Downloading, true);
	}

    // Measurement of loading time
    [ContextMenu("Test Packing List")]
    public void TestPackingList()
    {
        string TestPackingListPath = StoragePath.Instance.SecureDocumentPath + "/packing_list.json";

        // Only the file read and JSON parse are timed.
        Stopwatch sw = new Stopwatch();
        sw.Start();
        string Text = File.ReadAllText(TestPackingListPath);
        Hashtable PackingListDict = fastJSON.JSON.Parse(Text) as Hashtable;
        sw.Stop();
		UnityEngine.Debug.Log("Time take to parse:" + sw.ElapsedMilliseconds);
        // A missing key gives null. A value of a different JSON type makes the cast throw.
        ArrayList Tags = (ArrayList)PackingListDict["tags"];
        Hashtable Platforms = (Hashtable)PackingListDict["platforms"];
        Hashtable Bundles = (Hashtable)PackingListDict["bundles"];
        ArrayList ImageQualities = (ArrayList)PackingListDict["image_qualities"];
        ArrayList TextureQualities = (ArrayList)PackingListDict["texture_qualities"];
        Hashtable DependencyList = (Hashtable)PackingListDict["dependency_list"];
        Hashtable Info = (Hashtable)PackingListDict["info"];

		ParseBundles(Bundles);

		ParseBundleHistory();

		TestFileIO();
    }

	// Parse bundles to build map
	public void ParseBundles(Hashtable bundles)
	{
		Stopwatch SW = new Stopwatch();
		SW.Start();
		FileToBundleMap.Clear();
		foreach (DictionaryEntry DE in bundles)
		{
			Hashtable val = (Hashtable)DE.Value;
			string key = DE.Key.ToString();

			int length = 0;
			// If the "length" text fails to parse, length stays 0 and the bundle adds no files. A
			// missing "length" key throws on ToString. The loop reads the first length entries of
			// "files", so length must not exceed that list's size.
			int.TryParse(val["length"].ToString(), out length);
			ArrayList PackingList = (ArrayList)val["files"];

			for(int i = 0; i < length; i++)
			{
				// For example, if bundles A and B both list "x.png", the map ends with "x.png" →
				// [A, B]. A repeat of A for the same file is skipped by Contains.
				if(FileToBundleMap.ContainsKey(((Hashtable)PackingList[i])["file"].ToString()))
				{
					List<string> File = new List<string>();
					File = FileToBundleMap[((Hashtable)PackingList[i])["file"].ToString()];
					if(!File.Contains(key))
					{
						File.Add(key);
					}
				}
				else
				{
					List<string> File = new List<string>();
					File.Add(key);
					FileToBundleMap.Add(((Hashtable)PackingList[i])["file"].ToString(), File);
				}
			}
		}
		SW.Stop();
		UnityEngine.Debug.Log("Map construction time:" + SW.ElapsedMilliseconds);
		SW.Reset();
		UnityEngine.Debug.Log("Done");
	}


	// Parse bundle-history
	// Bundle History in safe document to track existing bundle 
	public void ParseBundleHistory()
	{
		// Reads a fixed history file from the secure documents folder. BundleHistory becomes null
		// if the JSON root is not an object.
		string TestBundleHistoryPath = StoragePath.Instance.SecureDocumentPath + "/bundle-history.default.general.ggl-hd_pvretc1-2x.json";
		string Text = File.ReadAllText(TestBundleHistoryPath);
		BundleHistory = fastJSON.JSON.Parse(Text) as Hashtable;
	}

	public void TestFileIO()
	{
		Stopwatch SW = new Stopwatch();
		SW.Start();
		foreach (KeyValuePair<string, List<string>> KVP in FileToBundleMap)
		{
			string FolderPath = StoragePath.Instance.SecureDocumentPath + "/";
			// The result is discarded, because the loop only measures the time for one disk check
			// per mapped file.
			bool result = File.Exists(FolderPath + KVP.Key);
		}
		SW.Stop();
		UnityEngine.Debug.Log("(IO)File exist test:" + SW.ElapsedMilliseconds);
		SW.Reset();

		SW.Start();
		foreach(KeyValuePair<string, List<string>> KVP in FileToBundleMap)
		{
			// Looks up the same key once per bundle that contains the file. A file in two bundles
			// therefore costs two lookups, so the total equals all map entries.
			for(int i = 0; i < KVP.Value.Count; i++)
			{
				bool result = BundleHistory.ContainsKey(KVP.Key);
			}
		}
		SW.Stop();
		UnityEngine.Debug.Log("(Mem)File exist test:" + SW.ElapsedMilliseconds);
	}
}
