/*
 * File helpers for Windows. Source paths are resolved under the application's streaming assets
 * folder through StoragePath.Instance, so StoragePath.Instantiate must have run first. A copy
 * destination is used as given. Free space comes from the drive whose name matches the path's
 * root.
 */
using System;
using System.IO;
using System.Linq;

namespace EvdaFen.IO
{
    internal class WindowsPlatformFileUtilities : PlatformFileUtilities
    {
        public WindowsPlatformFileUtilities()
            : base()
        {
        }

        public override bool FileExists(string path)
        {
            return File.Exists(StoragePath.Instance.GetApplicationStreamingAssetsPath(path));
        }

        public override long GetAvailableSpaceInBytes(string path)
        {
            // Single throws InvalidOperationException if no drive name equals the path's root, as
            // with a relative path whose root is empty.
            return DriveInfo.GetDrives().Single(d => d.Name.Equals(Path.GetPathRoot(path))).TotalFreeSpace;
        }

        public override bool CopyFile(string src, string dest, int overwrite)
        {
            // Only the source is resolved under streaming assets; dest is used as given, and its
            // folder is created if missing. Any exception is logged and returns false.
            string source = StoragePath.Instance.GetApplicationStreamingAssetsPath(src);
            try
            {
                string dir = Path.GetDirectoryName(dest);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.Copy(source, dest, overwrite != 0);
                return File.Exists(dest);
            }
            catch (Exception e)
            {
                EvdaFenDebugTrace.TaggedError(this.GetType().Name, e.Message, e);
                return false;
            }
        }
    }
}
