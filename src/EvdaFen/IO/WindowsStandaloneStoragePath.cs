/*
 * Desktop storage layout, built from Unity's dataPath. LocalData sits next to the data folder and
 * holds UserDocuments and SecureDocuments. StreamingAssets, Temp and Caches live inside
 * SecureDocuments, while the application's own streaming assets stay at dataPath/StreamingAssets.
 * Each getter computes its path on first read and caches it.
 */
using System.IO;

namespace EvdaFen.IO
{
    internal class WindowsStandaloneStoragePath : StoragePath 
    {
		//Strings
		const string StreamingAssets = "StreamingAssets";
		const string Cache = "Caches";
		const string Temp = "Temp";

		string _StreamingAssetsPath;

		string _TemporaryPath;

		string _CachePath;

		string _UserDocumentPath;

		string _SecureDocumentPath;

		string _ApplicationPath;

		string _ApplicationStreamingAssetsPath;

		public WindowsStandaloneStoragePath (ApplicationDetails applicationDetails) : base(applicationDetails) 
		{
		}

		public override string StreamingAssetsPath 
		{ 
			get 
			{
				// Fields are still null when the base constructor first reads them, so the
				// null-or-empty test computes and stores the path on that first read.
				return string.IsNullOrEmpty(_StreamingAssetsPath) ? _StreamingAssetsPath = Path.Combine(SecureDocumentPath, StreamingAssets) : _StreamingAssetsPath;
			}
		}

		public override string TemporaryPath 
		{ 
			get 
			{
				return string.IsNullOrEmpty(_TemporaryPath) ? _TemporaryPath = Path.Combine(SecureDocumentPath, Temp) : _TemporaryPath;
			}
		}

		public override string CachePath 
		{ 
			get 
			{
				return string.IsNullOrEmpty(_CachePath) ? _CachePath = Path.Combine(SecureDocumentPath, Cache) : _CachePath;
			}
		}

		public override string UserDocumentPath 
		{ 
			get 
			{
				return string.IsNullOrEmpty(_UserDocumentPath) ? _UserDocumentPath = Path.Combine(EditorLocalDataPath, "UserDocuments") : _UserDocumentPath;
			}
		}

		public override string SecureDocumentPath 
		{ 
			get 
			{
				return string.IsNullOrEmpty(_SecureDocumentPath) ? _SecureDocumentPath = Path.Combine(EditorLocalDataPath, "SecureDocuments") : _SecureDocumentPath;
			}
		}

		protected override string ApplicationPath 
		{ 
			get 
			{
				return string.IsNullOrEmpty(_ApplicationPath) ? _ApplicationPath = EditorApplicationPath : _ApplicationPath;
			}
		}

		public override string ApplicationStreamingAssetsPath 
		{ 
			get 
			{
				return string.IsNullOrEmpty(_ApplicationStreamingAssetsPath) ? _ApplicationStreamingAssetsPath = Path.Combine(EditorPath, StreamingAssets) : _ApplicationStreamingAssetsPath;
			}
		}

		public override void SetupFolders ()
		{
			// LocalData is created first, then the five folders beneath it; CreateDirectory also
			// creates any missing parents.
			this.CreateFolders(this.EditorLocalDataPath);
			this.CreateFolders(this.UserDocumentPath, this.SecureDocumentPath, this.StreamingAssetsPath, this.TemporaryPath, this.CachePath);
		}

		protected string EditorPath 
		{
			get
			{
				return UnityEngine.Application.dataPath; 
			}
		}

		protected string EditorApplicationPath
		{ 
			get
			{
				// The parent of dataPath; for example, dataPath C:\Game\App_Data gives C:\Game, so
				// LocalData becomes C:\Game\LocalData.
				return Path.GetDirectoryName (EditorPath); 
			}
		}

		protected string EditorLocalDataPath 
		{ 
			get
			{
				return Path.Combine (EditorApplicationPath, "LocalData");
			}
		}
	}
}
