/*
 * Context-menu tools that zip a folder's files under a fixed device path and extract the archive
 * again, logging each step. TestZip builds Test.zip with entries that open their source files only
 * when needed, through ZipStreamOpen and ZipStreamClose, and uses EntryNames to map each entry
 * name back to its full path. TestZipArchive extracts the whole archive in one call. UnzipBroken
 * reads a differently named archive and extracts it one entry at a time, so a single bad entry
 * does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ionic.Zip;

using UnityEngine;

public class ZipDebugger : MonoBehaviour
{
	public string SearchPath;
	
	/// <summary>
	/// Maps each entry name to its full path. TestZip fills it before Save, and Save is when the
	/// open delegate runs for each entry.
	/// </summary>
	private Dictionary<string, string> EntryNames = new Dictionary<string, string>();
	
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	public Stream ZipStreamOpen(string filename)
	{
		var stream = File.Open(EntryNames[filename], FileMode.Open, FileAccess.Read);
		return stream;
	}
	
	public void ZipStreamClose(string filename, Stream filestream)
	{
		if (filestream != null) {
			filestream.Close();
			filestream.Dispose();
		}
	}
	
	[ContextMenu("TestZip")]
	public void TestZip()
	{
		// The SearchPath set in the Inspector is replaced here with a fixed folder name.
		SearchPath = "special";
		
		if (!string.IsNullOrEmpty(SearchPath)) {
			Debug.Log("Testing the zipper");
			string filepath  = "LocalData/SecureDocuments/Temp/";
			filepath = "/mnt/sdcard/data/";
			string filepathToZip = filepath + SearchPath;
			string zipFileName = filepath + "Test.zip";
			// Any earlier Test.zip is removed first, so the new archive starts empty.
			File.Delete(zipFileName);
			string[] filestozip = null;
			filestozip = Directory.GetFiles(filepathToZip);
			Debug.Log("Found files:" + filestozip.Length);
			try
			{
				EntryNames.Clear();
				
				using (ZipFile zip1 = new ZipFile(zipFileName))
				{
					// A value of -1 turns off parallel deflate for every entry size.
					zip1.ParallelDeflateThreshold = -1;
					
					foreach (string s1 in filestozip)
					{
						Debug.Log("Doing:" + s1);
						// Entries use the bare file name, so the archive is flat.
						EntryNames.Add(Path.GetFileName(s1), s1);
						var zipe=zip1.AddEntry(Path.GetFileName(s1), ZipStreamOpen, ZipStreamClose);
					}
					zip1.Save();
				}
			}
			catch (System.Exception ex1)
			{
				Debug.LogException(ex1);
			}
		}
	}
	
	[ContextMenu("Unzip")]
	public void TestZipArchive()
	{
		Debug.Log("Testing the archive");
		string filepath  = "LocalData/SecureDocuments/Temp/";
		filepath = "/mnt/sdcard/data/";
		
		string filepathToZip = filepath + SearchPath;
		string zipFileName = filepath + "Test.zip";
		
		if (!File.Exists(zipFileName)) {
			Debug.Log("Unable to find the archive!!!");
		}
		
		Directory.CreateDirectory(filepath + "Funky");
		
		DirectoryInfo dir = new DirectoryInfo(filepath + "Funky");
		
		// Only files directly inside Funky are deleted before extraction; subfolders stay.
		foreach (FileInfo file in dir.GetFiles())
			file.Delete();
		
		try
		{
			Debug.Log("Zipfile to test:" + zipFileName);
			using (ZipFile zip1 = new ZipFile(zipFileName))
			{
				zip1.ParallelDeflateThreshold = -1;
				
				Debug.Log("Extracting to :" + filepath + "Funky");
				zip1.ExtractAll(filepath + "Funky");
			}
		}
		catch (System.Exception ex1)
		{
			Debug.LogException(ex1);
		}
	}
	
	[ContextMenu("TestUnzipBroken")]
	public void UnzipBroken()
	{
		Debug.Log("Testing the archive");
		string filepath  = "LocalData/SecureDocuments/Temp/";
		filepath = "/mnt/sdcard/data/";
		
		string filepathToZip = filepath + SearchPath;
		
		string zipFileName = filepath + "Test.zip-";
		
		if(!File.Exists(zipFileName))
		{
			Debug.Log("Unable to find the archive!!!");
		}
		
		
		Directory.CreateDirectory(filepath + "Funky");
		
		
		DirectoryInfo dir = new DirectoryInfo(filepath + "Funky");
		
		foreach (FileInfo file in dir.GetFiles()) file.Delete();
		
		try
		{
			Debug.Log("Zipfile to test:" + zipFileName);
			using (var zip1 = new ZipFile(zipFileName))
			{
				zip1.ParallelDeflateThreshold = -1;
				
				Debug.Log("Extracting to :" + filepath + "Funky");
				foreach (ZipEntry zipEntry in zip1.Entries)
				{
					// Each entry has its own try block, so a failure is logged and the loop moves
					// on to the next entry.
					try
					{
						Debug.Log("Extracting:" + zipEntry.FileName);
						zipEntry.Extract(filepath + "Funky");
					}
					catch (System.Exception ex)
					{
						Debug.Log("Failed to extract:" + zipEntry.FileName);
						Debug.LogException(ex);
					}
					
				}
				
			}
		}
		catch (System.Exception ex1)
		{
			Debug.LogException(ex1);
		}
	}
}
