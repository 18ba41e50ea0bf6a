/*
 * Checks three storage pieces, each built by a static Instantiate that also sets the matching
 * Instance: StoragePath lays out and creates the app's folders, PlatformFileUtilities and
 * FileRequestManager copy and find shipped and downloaded files, and Preferences keeps typed
 * values across instances. Every test inherits TestScene, so each one starts with a new RunFolder
 * and works only under it. The Preferences test swaps Application.persistentDataPath and must
 * restore it before it reads the saved file back.
 */
using System.Collections;
using System.IO;
using EvdaFen;
using EvdaFen.IO;
using UnityEngine;
using Xunit;

namespace OurMallGame.Tests
{
	public class StorageTests : TestScene
	{
		/// <summary>
		/// Shared by all tests. The Preferences test builds a second set with a higher version to
		/// show how a version change is detected.
		/// </summary>
		private static readonly ApplicationDetails Details = new ApplicationDetails("omg", "2.87.0");

		[Fact]
		public void CreatesTheStorageFoldersUnderTheRunFolderAndPurgesThem()
		{
			// On a new run folder the secure document folder does not exist yet, so the flag
			// checked next is true.
			var storage = StoragePath.Instantiate(Details);
			Assert.Same(storage, StoragePath.Instance);
			Assert.True(storage.IsSecureDocumentPathMissingAtStart);
			// Expected layout: StreamingAssets, Temp and Caches sit inside
			// LocalData/SecureDocuments, UserDocuments sits beside it, and application paths
			// resolve against RunFolder itself.
			string secure = Path.Combine(RunFolder, "LocalData", "SecureDocuments");
			Assert.Equal(secure, storage.SecureDocumentPath);
			Assert.Equal(Path.Combine(secure, "StreamingAssets", "Images", "2x", "a.png"), storage.GetStreamingAssetsImagePath("2x", "a.png"));
			Assert.Equal(Path.Combine(secure, "Temp", "t"), storage.GetTemporaryPath("t"));
			Assert.Equal(Path.Combine(secure, "Caches"), storage.CachePath);
			Assert.Equal(Path.Combine(RunFolder, "LocalData", "UserDocuments", "u"), storage.GetUserDocumentPath("u"));
			// The application's own streaming assets come from Application.streamingAssetsPath,
			// not from the run folder.
			Assert.Equal(Path.Combine(Application.streamingAssetsPath, "app.db"), storage.GetApplicationStreamingAssetsPath("app.db"));
			Assert.Equal(Path.Combine(RunFolder, "x"), storage.GetApplicationPath("x"));
			// Instantiate creates these four folders, not just their paths.
			foreach (var folder in new[] { storage.StreamingAssetsPath, storage.TemporaryPath, storage.CachePath, storage.UserDocumentPath })
				Assert.True(Directory.Exists(folder), folder);
			// The second instance finds the folder the first one made, so the flag is false.
			Assert.False(StoragePath.Instantiate(Details).IsSecureDocumentPathMissingAtStart);

			// A file is left in the cache so the purge has to remove folders that are not empty.
			File.WriteAllText(storage.GetCachePath("c.txt"), "c");
			Assert.True(storage.PurgeAllFiles());
			Assert.False(Directory.Exists(storage.CachePath));
			Assert.False(Directory.Exists(storage.SecureDocumentPath));
			Assert.False(Directory.Exists(storage.UserDocumentPath));
		}

		[Fact]
		public void CopiesShippedFilesToStorageAndFindsDownloadedOrShippedFiles()
		{
			var storage = StoragePath.Instantiate(Details);
			var files = PlatformFileUtilities.Instantiate();
			// FileExists looks up a plain relative name under Application.streamingAssetsPath.
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "app.db"), "shipped");
			Assert.True(files.FileExists("app.db"));
			Assert.False(files.FileExists("user.db"));

			string dest = storage.GetStreamingAssetsPath("db", "app.db");
			// Instance is the same object as files.
			Assert.True(PlatformFileUtilities.Instance.CopyFile("app.db", dest));
			Assert.Equal("shipped", File.ReadAllText(dest));
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "app.db"), "newer");
			// An existing destination is not replaced, even though the source has changed.
			Assert.False(files.CopyFile("app.db", dest));
			Assert.Equal("shipped", File.ReadAllText(dest));
			// The same call with a third argument of 1 does replace the file, as the newer content
			// shows.
			Assert.True(files.CopyFile("app.db", dest, 1));
			Assert.Equal("newer", File.ReadAllText(dest));
			// A missing source gives false.
			Assert.False(files.CopyFile("missing.db", storage.GetStreamingAssetsPath("missing.db")));

			// "db/app.db" exists only as the copy made above under the storage streaming assets
			// folder, so these lookups cover both the shipped folder and the storage folder.
			FileRequestManager.Instantiate(storage, files);
			Assert.True(FileRequestManager.IsInstantiated);
			Assert.True(FileRequestManager.FileExists("app.db"));
			Assert.True(FileRequestManager.FileExists("db/app.db"));
			Assert.False(FileRequestManager.FileExists("db/user.db"));

			// The downloaded copy is read before the shipped one.
			File.WriteAllText(storage.GetStreamingAssetsPath("app.db"), "downloaded");
			using (var reader = new StreamReader(new FileRequest().LoadAsStream("app.db")))
				Assert.Equal("downloaded", reader.ReadToEnd());
		}

		[Fact]
		public void PreferencesKeepValuesAndReadBackWhatSaveWrote()
		{
			var storage = StoragePath.Instantiate(Details);
			var preferences = Preferences.Instantiate(storage, Details);
			Assert.Same(preferences, Preferences.Instance);
			// A new run folder counts as both a fresh install and a version change.
			Assert.True(preferences.ApplicationPreferences.IsNewlyInstalled);
			Assert.True(preferences.ApplicationPreferences.IsAppVersionChanged);

			// A missing key returns the given default, "" for strings and null for array lists.
			Assert.Equal(7, preferences.GetInt("count", 7));
			Assert.Equal("", preferences.GetString("name"));
			Assert.Null(preferences.GetArrayList("deals"));
			preferences.SetInt("count", 3);
			preferences.SetFloat("boost", 1.5f);
			preferences.SetString("name", "Mia");
			preferences.SetBool("RecoveryMode", true);
			preferences.SetArrayList("deals", new ArrayList { 4, 9 });
			preferences.SetInt("gone", 1);
			preferences.DeleteKey("gone");
			Assert.False(preferences.HasKey("gone"));
			preferences.Save();
			// This is set after Save, so the reload that follows must not see it.
			preferences.SetInt("unsaved", 1);

			// Another install's folder starts empty; back in this one, a new instance reads the file.
			string persistent = Application.persistentDataPath;
			Application.persistentDataPath = Path.Combine(RunFolder, "other");
			Assert.False(Preferences.Instantiate(storage, Details).HasKey("count"));
			// The path must be restored first, or the next instance would read the empty folder.
			Application.persistentDataPath = persistent;
			preferences = Preferences.Instantiate(storage, Details);
			Assert.False(preferences.ApplicationPreferences.IsNewlyInstalled);
			Assert.False(preferences.ApplicationPreferences.IsAppVersionChanged);
			Assert.Equal(3, preferences.GetInt("count"));
			Assert.Equal(1.5f, preferences.GetFloat("boost"));
			Assert.Equal("Mia", preferences.GetString("name", "none"));
			Assert.True(preferences.GetBool("RecoveryMode"));
			// Array list entries come back as strings, not as the ints that were stored.
			Assert.Equal(new object[] { "4", "9" }, preferences.GetArrayList("deals", null).ToArray());
			Assert.False(preferences.HasKey("unsaved"));

			// Same storage and a higher version: only the version-change flag is set.
			var upgraded = Preferences.Instantiate(storage, new ApplicationDetails("omg", "2.88.0")).ApplicationPreferences;
			Assert.True(upgraded.IsAppVersionChanged);
			Assert.False(upgraded.IsNewlyInstalled);
		}
	}
}
