/*
 * Reads assets packed inside the installed Android APK by opening the APK as a zip archive, whose
 * path comes from a Java plugin reached through JNI. Asset names are listed once and cached for
 * existence checks. Copies extract an entry to a disk path using one open archive per thread.
 * Free-space queries and package install or uninstall also go through the plugin, and every plugin
 * call from a worker thread is bracketed by JNI attach and detach.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Ionic.Zip;
using UnityEngine;
using EvdaFen.Threading;

namespace EvdaFen.IO
{
	internal class AndroidPlatformFileUtilities : PlatformFileUtilities
	{	
		private AndroidJavaObject _plugin;
		protected AndroidJavaObject Plugin {
			get { return _plugin; }
			set { _plugin = value; }
		}

		public AndroidPlatformFileUtilities ()
		{
			AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
			Plugin = new AndroidJavaObject ("org/example/ScriptBridge/JavaClass", currentActivity);
		}

		private Dictionary<string, DateTime> jarFileNames;
		private object JarFilesDictSync = new object ();
		/// <summary>
		/// Built once under the lock. Each file entry under assets, except those under assets/libs
		/// and assets/bin, is stored with its first folder stripped, so assets/Data/a.bun becomes
		/// Data/a.bun. A duplicate keeps the first entry and is logged. After an exception the
		/// dictionary keeps whatever was read and is not rebuilt.
		/// </summary>
		private Dictionary<string, DateTime> GetJarFileNames()
		{
			lock (JarFilesDictSync) {
				if (jarFileNames == null) {
					jarFileNames = new Dictionary<string, DateTime> ();
					string appSourceDir = GetApplicationSourcePath ();
					try {
						using(ZipFile zip = new ZipFile(appSourceDir)) {
							foreach(ZipEntry e in zip.Entries) {
								if(!e.IsDirectory) {
									if (e.FileName.StartsWith ("assets") && 
										!e.FileName.StartsWith ("assets/libs") && // ignore the lib folder, since theeres so much stuff
										!e.FileName.StartsWith ("assets/bin")) { //Ignore the bin folder
										string[] folders = e.FileName.Split ('/');
										string fileName = string.Empty;
										for (int i = 1; i < folders.Length; ++i) {
											fileName += folders [i] + "/";
										}
										fileName = fileName.Substring (0, fileName.Length - 1);
										
										if (!jarFileNames.ContainsKey (fileName)) {
											jarFileNames.Add (fileName, e.ModifiedTime);
										} else {
												EvdaFenDebugTrace.TaggedError(GetType().Name, "Already exists:" + fileName);
										}
									}
								}
							}
						}
					} catch (Exception exc) {
						EvdaFenDebugTrace.TaggedError (GetType ().Name, "Exception in getting jar names:" + exc.Message, exc);
					}
				}
			}
			return jarFileNames;
		}
		
		public override bool FileExists (string path)
		{
			// Only checks names listed in the APK, not files on disk.
			if (GetJarFileNames().ContainsKey(path)) {
				return true;
			}
			return false;
		}


		private string AppSourcePath = string.Empty;
		public override string GetApplicationSourcePath ()
		{
			// Cached after the first non-empty answer from the plugin.
			if (string.IsNullOrEmpty(AppSourcePath))
			{
				AttachCurrentThread();
				try
				{
					AppSourcePath = Plugin.Call<string>("getApplicationSourceDir");
				}
				finally
				{
					DetachCurrentThread();
				}
			}
			return AppSourcePath;
		}

		public override long GetAvailableSpaceInBytes (string path)		
		{
			AttachCurrentThread();
			try
			{
				return Plugin.CallStatic<long>("getAvailableSpaceInBytes", path);
			}
			finally
			{
				DetachCurrentThread();
			}
		}
		
		/// <summary>
		/// Each managed thread reuses its own open archive, kept for the lifetime of this object.
		/// </summary>
		private Dictionary<int, ZipFile> apkThreadDictionary = new Dictionary<int,ZipFile>();
		public override bool CopyFile (string src, string dest, int overwrite)
		{
			int thread = Thread.CurrentThread.ManagedThreadId;
			
			try
			{
				ZipFile zip = null;
				
				lock (apkThreadDictionary)
				{
					if (!apkThreadDictionary.ContainsKey(thread))
					{
						string apkpath = GetApplicationSourcePath();
						zip = new ZipFile (apkpath);
						apkThreadDictionary.Add(thread, zip);
					}
					else
					{
						zip = apkThreadDictionary[thread];
					}
				}
				
				// Only an overwrite value of 1 replaces an existing file. Any other value keeps
				// the file and reports success.
				if (File.Exists(dest)) {
					if (overwrite == 1) { //overwrite
						File.Delete (dest);
					} else {
						return true;
					}
				}
				
				string dir = Path.GetDirectoryName(dest);
				Directory.CreateDirectory(dir);

				using(FileStream stream = new FileStream(dest, FileMode.Create))
				{
					// src is relative to the assets folder, the same form as the keys used by
					// FileExists.
					zip["assets/" + src].Extract(stream);
					stream.Flush();
					stream.Close();
				}
				return File.Exists(dest);
			} catch (Exception exc) {
				EvdaFenDebugTrace.TaggedError (GetType ().Name,
				            "File copy exception:" + exc.Message, exc);
				// A partly written destination is deleted so a failed copy leaves no file behind,
				// and false is returned.
				try {
					if (File.Exists (dest)) {
						
						File.Delete (dest);
					}
				} catch (Exception exc2) {
					EvdaFenDebugTrace.TaggedError (GetType ().Name, 
						"2nd exception:" + exc2.Message, exc);
				}
			}
			return false;
		}
		
		public void InstallApk (string path)
		{
			AttachCurrentThread();
			try
			{
				Plugin.CallStatic("InstallApk", path);
			}
			finally
			{
				DetachCurrentThread();
			}
		}
		
		public void UninstallPackage(string packageName)
		{
			AttachCurrentThread();
			try
			{
				Plugin.CallStatic("UninstallPackage", packageName);
			}
			finally
			{
				DetachCurrentThread();
			}
		}
		
		protected void AttachCurrentThread()
		{
			// The main thread tracked by UIThreadDispatcher is skipped. Every caller pairs this
			// with DetachCurrentThread in a finally block.
			if (Thread.CurrentThread != UIThreadDispatcher.MainThread)
				AndroidJNI.AttachCurrentThread();
		}
		
		protected void DetachCurrentThread()
		{
			if (Thread.CurrentThread != UIThreadDispatcher.MainThread)
				AndroidJNI.DetachCurrentThread();
		}
		
		
	}
}
