/*
 * Abstract base for the per-platform folder roots, with one static instance chosen by platform in
 * Instantiate. Its constructor reads every root, records whether the secure document folder
 * already existed, and then lets the subclass create its folders. Callers reach the roots through
 * Instance and the Get helpers, which join extra segments onto a root. The Purge methods delete
 * whole folder trees. Instance throws until Instantiate has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EvdaFen.IO
{
    public abstract class StoragePath
    {
        public abstract string StreamingAssetsPath { get; }

        public abstract string TemporaryPath { get; }

        public abstract string UserDocumentPath { get; }

        public abstract string CachePath { get; }

        public abstract string SecureDocumentPath { get; }

        protected abstract string ApplicationPath { get; }

        public abstract string ApplicationStreamingAssetsPath { get; }

        public abstract void SetupFolders();

        /// <summary>
        /// Calls abstract members before the subclass constructor body runs, so subclass getters
        /// must work without constructor setup; the Windows subclass computes and caches each path
        /// on first read.
        /// </summary>
        protected StoragePath(ApplicationDetails applicationDetails)
        {
            this.ApplicationDetails = applicationDetails;
            // Reading each root here fills the caches of subclasses that compute paths lazily,
            // before folders are checked or created.
            this.PreloadPaths();
            // Read before SetupFolders, which may create the folder, so true means the folder did
            // not exist before this object was built.
            this.IsSecureDocumentPathMissingAtStart = !Directory.Exists(this.SecureDocumentPath);
            this.SetupFolders();
        }

        public ApplicationDetails ApplicationDetails { get; private set; }

        public bool IsSecureDocumentPathMissingAtStart { get; protected set; }

        public override string ToString()
        {
            string toString = string.Format("{0}\n" +
                "StreamingAssetsPath = {1}\n" +
                "TemporaryPath = {2}\n" +
                "DocumentPath = {3}\n" +
                "ApplicationPath = {4}\n" +
                "ApplicationStreamingAssetsPath = {5}\n" +
                "CachePath = {6}\n" +
                "SecureDocumentPath = {7}\n",
                this.GetType().Name,
                this.StreamingAssetsPath,
                this.TemporaryPath,
                this.UserDocumentPath,
                this.ApplicationPath,
                this.ApplicationStreamingAssetsPath,
                this.CachePath,
                this.SecureDocumentPath);

            return toString;
        }

        private void PreloadPaths()
        {
            List<string> Paths = new List<string>();
            Paths.Add(this.ApplicationPath);
            Paths.Add(this.ApplicationStreamingAssetsPath);
            Paths.Add(this.CachePath);
            Paths.Add(this.SecureDocumentPath);
            Paths.Add(this.StreamingAssetsPath);
            Paths.Add(this.TemporaryPath);
            Paths.Add(this.UserDocumentPath);
        }

        /// <summary>
        /// Each folder is tried on its own. A failure logs, sets CreateFolderError and moves on, so
        /// one bad path does not stop the rest.
        /// </summary>
        protected void CreateFolders(params string[] Folders)
        {
            foreach (string folder in Folders)
            {
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception creating folders:" + e.Message);
                    this.CreateFolderError = true;
                }
            }
        }

        /// <summary>
        /// Joins segments in order, so ("root", "a", "b") gives root/a/b with the platform
        /// separator. A null array returns basePath unchanged, and a rooted segment replaces
        /// everything before it, as Path.Combine does.
        /// </summary>
        protected static string PathCombine(string basePath, params string[] paths)
        {
            if (paths == null)
            {
                return basePath;
            }

            string combinedPath = basePath;
            foreach (string path in paths)
            {
                combinedPath = Path.Combine(combinedPath, path);
            }
            return combinedPath;
        }

        public string GetStreamingAssetsPath(params string[] paths)
        {
            return StoragePath.PathCombine(this.StreamingAssetsPath, paths);
        }

        public string GetTemporaryPath(params string[] paths)
        {
            return StoragePath.PathCombine(this.TemporaryPath, paths);
        }

        public string GetCachePath(params string[] paths)
        {
            return StoragePath.PathCombine(this.CachePath, paths);
        }

        public string GetUserDocumentPath(params string[] paths)
        {
            return StoragePath.PathCombine(this.UserDocumentPath, paths);
        }

        public string GetSecureDocumentPath(params string[] paths)
        {
            return StoragePath.PathCombine(this.SecureDocumentPath, paths);
        }

        public string GetApplicationPath(params string[] paths)
        {
            return StoragePath.PathCombine(this.ApplicationPath, paths);
        }

        public string GetApplicationStreamingAssetsPath(params string[] paths)
        {
            return StoragePath.PathCombine(this.ApplicationStreamingAssetsPath, paths);
        }

        /// <summary>
        /// For example, quality "hd" and "x.png" give StreamingAssetsPath/Images/hd/x.png.
        /// </summary>
        public string GetStreamingAssetsImagePath(string quality, params string[] paths)
        {
            return GetStreamingAssetsPath(new string[] { StoragePath.PrependStreamingAssetsImagePath(quality, paths) });
        }

        public static string PrependStreamingAssetsImagePath(string quality)
        {
            return Path.Combine("Images", quality);
        }

        public static string PrependStreamingAssetsImagePath(string quality, params string[] paths)
        {
            return PathCombine(PrependStreamingAssetsImagePath(quality), paths);
        }

        public virtual bool PurgeCachePath()
        {
            return this.PurgeFolder(this.CachePath);
        }

        public virtual bool PurgeTemporaryPath()
        {
            return this.PurgeFolder(this.TemporaryPath);
        }

        public virtual bool PurgeUserDocument()
        {
            return this.PurgeFolder(this.UserDocumentPath);
        }

        public virtual bool PurgeSecureDocument()
        {
            return this.PurgeFolder(this.SecureDocumentPath);
        }

        /// <summary>
        /// Deletes recursively and returns true whenever the folder is absent afterwards, including
        /// when it never existed; exceptions from Directory.Delete are not caught. The folder is
        /// not recreated.
        /// </summary>
        protected bool PurgeFolder(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            return !Directory.Exists(path);
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so purging stops at the first folder still present after
        /// deletion, and later folders stay untouched.
        /// </summary>
        public bool PurgeAllFiles()
        {
            return this.PurgeCachePath() && this.PurgeTemporaryPath() && this.PurgeUserDocument() && this.PurgeSecureDocument();
        }

        /// <summary>
        /// Throws InvalidOperationException until Instantiate has stored an instance.
        /// </summary>
        public static StoragePath Instance
        {
            get
            {
                if (StoragePath._instance == null)
                {
                    throw new InvalidOperationException("StoragePath is not instantiated");
                }
                return StoragePath._instance;
            }
            private set
            {
                StoragePath._instance = value;
            }
        }

        /// <summary>
        /// Creates the Android implementation on Android and the desktop one elsewhere, and
        /// replaces any earlier instance.
        /// </summary>
        public static StoragePath Instantiate(ApplicationDetails applicationDetails)
        {
            // Building the instance runs SetupFolders, so this call creates folders on disk.
            StoragePath.Instance = Application.platform == RuntimePlatform.Android
                ? (StoragePath)new AndroidStoragePath(applicationDetails)
                : new WindowsStandaloneStoragePath(applicationDetails);
            return StoragePath.Instance;
        }

        /// <summary>
        /// Set by CreateFolders when creating any folder throws; nothing here clears it.
        /// </summary>
        public bool CreateFolderError;

        private static StoragePath _instance;
    }
}
