/*
 * Works out the Android folders where the app keeps documents, caches and temporary files. A data
 * root is chosen once, either the internal persistent data path or a data folder on the SD card. A
 * dot-prefixed folder named after the application sits under that root, and the streaming assets,
 * temp and cache folders hang off it. Each path property computes its value on first read and
 * keeps it, and SetupFolders creates the folders on disk.
 */
using UnityEngine;
using System;
using System.IO;

namespace EvdaFen.IO
{
	internal class AndroidStoragePath : StoragePath	
	{
		#region Constants

		private const string StreamingAssets = "StreamingAssets";
		private const string Cache = "Caches";

		private const string Temp = "Temp";
		
		#endregion
		
		#region Fields

		private string _StreamingAssetsPath;
		private string _TemporaryPath;
		private string _CachePath;
		private string _UserDocumentPath;
		private string _SecureDocumentPath;

		private string _AndroidDataPath = string.Empty;
		
		private string _ApplicationPath;
		private string _ApplicationStreamingAssetsPath;
		
		#endregion
		
		#region Construction
		
		public AndroidStoragePath(ApplicationDetails applicationDetails) : base(applicationDetails) { }
		
		#endregion

		#region Document Paths

		public override string StreamingAssetsPath
		{
			// An empty cached value counts as not yet computed, so the combine runs on first read
			// and the result is reused afterwards.
			get { return string.IsNullOrEmpty(_StreamingAssetsPath) ? _StreamingAssetsPath = Path.Combine(SecureDocumentPath, StreamingAssets) : _StreamingAssetsPath; }
		}
		
		public override string TemporaryPath
		{
			get { return string.IsNullOrEmpty(_TemporaryPath) ? _TemporaryPath = Path.Combine(SecureDocumentPath, Temp) : _TemporaryPath; }
		}
		
		public override string CachePath
		{
			get { return string.IsNullOrEmpty(_CachePath) ? _CachePath = Path.Combine(SecureDocumentPath, Cache) : _CachePath; }
		}
		
		public override string UserDocumentPath
		{
			get { return string.IsNullOrEmpty(_UserDocumentPath) ? _UserDocumentPath = Path.Combine(AndroidDataPath, ApplicationDetails.FolderName) : _UserDocumentPath; }
		}
		
		public override string SecureDocumentPath
		{
			get { return string.IsNullOrEmpty(_SecureDocumentPath) ? _SecureDocumentPath = AndroidApplicationDataPath : _SecureDocumentPath; }
		}
		
		protected override string ApplicationPath
		{
			get { return string.IsNullOrEmpty(_ApplicationPath) ? _ApplicationPath = AndroidApplicationPath : _ApplicationPath; }
		}
		
		public override string ApplicationStreamingAssetsPath
		{
			get { return string.IsNullOrEmpty(_ApplicationStreamingAssetsPath) ? _ApplicationStreamingAssetsPath = AndroidApplicationStreamingAssetsPath : _ApplicationStreamingAssetsPath; }
		}

		#endregion

		#region NO MEDIA

		/// <summary>
		/// A .nomedia file marks a folder for the Android media scanner to skip.
		/// </summary>
		protected const string _NOMEDIA_FILENAME = ".nomedia";
		public bool IsPathNoMedia(string path)
		{
			return Directory.Exists (path) && File.Exists(Path.Combine(path, _NOMEDIA_FILENAME));
		}

		public void SetPathAsNoMedia(string path, bool noMedia = true)
		{
			if (Directory.Exists(path))
			{
				if (noMedia)
				{
					if (!IsPathNoMedia(path))
					{
						// CreateNew with an empty using block just creates a zero-length marker
						// file.
						using (new FileStream(Path.Combine(path, _NOMEDIA_FILENAME), FileMode.CreateNew, FileAccess.Write, FileShare.None))
						{

						}
					}
				}
				else
				{
					// File.Delete does nothing when the marker is already absent. A missing
					// directory is ignored in both branches.
					File.Delete(Path.Combine(path, _NOMEDIA_FILENAME));
				}
			}
		}

		#endregion
		
		#region Methods
		
		/// <summary>
		/// Sets up the folders for directory paths
		/// </summary>
		public override void SetupFolders()
		{
			// The data root is created in its own call first, since every other folder is a path
			// beneath it.
			CreateFolders(new [] { AndroidDataPath });
			CreateFolders(new [] 
			    {
				UserDocumentPath, 
				SecureDocumentPath, 
				StreamingAssetsPath, 
				TemporaryPath, 
				CachePath
			}
			);
		}
		
		#endregion

		#region Properties
		
		protected string AndroidApkPath 
		{
			get { return Application.dataPath; }
		}
		
		protected string AndroidApplicationPath 
		{
			// Turns the APK path into a sibling folder, so /data/app/game.apk becomes
			// /data/app/game/files.
			get { return AndroidApkPath.Replace(".apk", "/files"); }
		}

		protected string AndroidInternalDataPath
		{
			get { return Application.persistentDataPath; }
		}

		protected string AndroidExternalDataPath
		{
			get { return PathCombine(AndroidSdCardPath, "data"); }
		}

		public string AndroidSdCardPath
		{
			get { return "/mnt/sdcard"; }
		}

		public string AndroidDataPath {
			get {
				if (string.IsNullOrEmpty(_AndroidDataPath)) {
					string dataPath = null;
					
					// An existing secure folder in internal storage keeps the app there. Otherwise
					// the SD card folder is created, and a probe file is written and deleted to
					// prove it is writable. Any exception falls back to internal storage.
					if (Directory.Exists(Path.Combine(AndroidInternalDataPath, AndroidSecureFolderName))) {
						dataPath = AndroidInternalDataPath;
					}
					else {
						try {
							if (!Directory.Exists(AndroidExternalDataPath)) {
								Directory.CreateDirectory(AndroidExternalDataPath);
							}
							
							dataPath = AndroidExternalDataPath;
							
							
							System.IO.TextWriter tw = new System.IO.StreamWriter(dataPath +"/fake.txt");
							tw.WriteLine("Blahs!!!");
							tw.Close();
							System.IO.File.Delete(dataPath +"/fake.txt");
						}
						catch (Exception ex) {
							dataPath = AndroidInternalDataPath;
							UnityEngine.Debug.LogException(ex);
						}
					}
					_AndroidDataPath = dataPath;
				}
				return _AndroidDataPath;
			}
		}
		
		protected string AndroidSecureFolderName
		{
			get { return "." + ApplicationDetails.FolderName; }
		}
		
		protected string AndroidApplicationDataPath
		{
			get { return Path.Combine(AndroidDataPath, AndroidSecureFolderName); }
		}
		
		protected string AndroidApplicationStreamingAssetsPath
		{
			// A URL form that addresses the assets folder inside the APK archive.
			get { return "jar:file://" + Application.dataPath + "!/assets/"; }
		}


		public string StreamingAssetsCachePath
		{
			// Recomputed on each read rather than cached.
			get { return Path.Combine(CachePath, StreamingAssets); }
		}
		#endregion

	}
}
