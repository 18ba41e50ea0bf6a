using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EvdaFen.IO;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The player's save in the cloud: the save files are zipped at each start and uploaded to the
    /// backup server at most once a day; the latest backup's level and time (latestData) let the
    /// start offer a restore, which downloads and unpacks it.
    /// </summary>
    public static class StandardCloudBackupManager
    {
        public const string BackupServerUrl = "http://backup.gamehost.example/omg/backup/";
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const string LastBackupKey = "cloud_backup_last_time";

        private static Hashtable _latestData;
        private static bool _latestDataAsked;

        private static string UserId
        {
            get { return EvdaFen.SystemInfo.DeviceUniqueIdentifier; }
        }

        /// <summary>
        /// The latest backup's details ("user_level", "upload_time", "url"), asked of the server
        /// on first use; null when there is none or the server does not answer.
        /// </summary>
        public static Hashtable latestData
        {
            get
            {
                if (!_latestDataAsked)
                {
                    _latestDataAsked = true;
                    byte[] answer;
                    if (GameServerRequest.SendSync(BackupServerUrl + "latest?user=" + Uri.EscapeDataString(UserId), null, out answer))
                        _latestData = Parse(answer);
                }
                return _latestData;
            }
        }

        /// <summary>When this device last uploaded a backup (UTC); MinValue before the first.</summary>
        public static DateTime LastBackupDateTime
        {
            get
            {
                long ticks;
                return long.TryParse(PlayerPrefs.GetString(LastBackupKey, string.Empty), out ticks) ? new DateTime(ticks, DateTimeKind.Utc) : DateTime.MinValue;
            }
            set
            {
                PlayerPrefs.SetString(LastBackupKey, value.ToUniversalTime().Ticks.ToString());
                PlayerPrefs.Save();
            }
        }

        public static DateTime StringToDateTime(string text)
        {
            DateTime time;
            if (DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                return time;
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Zips the save files (the files of the secure documents folder, logs left out) into a
        /// temporary file; gives its path, or null when there is no save yet.
        /// </summary>
        public static string ZipBackup()
        {
            try
            {
                string folder = StoragePath.Instance.GetSecureDocumentPath();
                if (!Directory.Exists(folder) || !File.Exists(Path.Combine(folder, "user.db")))
                    return null;
                string zipPath = StoragePath.Instance.GetTemporaryPath("user_backup.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
                using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.GetFiles(folder).Where(x => !x.EndsWith(".csv")))
                        zip.CreateEntryFromFile(file, Path.GetFileName(file));
                }
                return zipPath;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Cloud backup: cannot zip the save: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Uploads the zipped save with the player's level, unless a backup was made in the last
        /// day.
        /// </summary>
        public static void DailyBackup(int userLevel, string facebookId, string zipPath)
        {
            if (string.IsNullOrEmpty(zipPath) || !File.Exists(zipPath))
                return;
            if (LastBackupDateTime != DateTime.MinValue && DateTime.UtcNow - LastBackupDateTime < TimeSpan.FromDays(1))
                return;
            string url = string.Format("{0}upload?user={1}&level={2}&fb={3}", BackupServerUrl, Uri.EscapeDataString(UserId), userLevel,
                Uri.EscapeDataString(facebookId ?? string.Empty));
            GameServerRequest.Send(url, File.ReadAllBytes(zipPath), (success, answer) =>
            {
                Hashtable data = success ? Parse(answer) : null;
                if (data == null)
                {
                    Debug.LogWarning("Cloud backup: upload failed");
                    return;
                }
                _latestData = data;
                _latestDataAsked = true;
                LastBackupDateTime = DateTime.UtcNow;
            });
        }

        /// <summary>
        /// Downloads the latest backup and unpacks it into a temporary folder, whose path goes to
        /// the callback (on a worker thread). Without a backup, or when the download fails, the
        /// callback is not called.
        /// </summary>
        public static void GetLatestBackup(Action<string> callback)
        {
            Hashtable data = latestData;
            string url = data != null ? data["url"] as string : null;
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogWarning("Cloud backup: no backup to restore");
                return;
            }
            string folder = StoragePath.Instance.GetTemporaryPath("cloud_backup");
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                byte[] zip;
                if (!GameServerRequest.SendSync(url, null, out zip))
                {
                    Debug.LogWarning("Cloud backup: download failed");
                    return;
                }
                try
                {
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    Directory.CreateDirectory(folder);
                    using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
                        archive.ExtractToDirectory(folder);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Cloud backup: cannot unpack: " + e.Message);
                    return;
                }
                callback(folder);
            });
        }

        private static Hashtable Parse(byte[] answer)
        {
            try
            {
                Hashtable data = fastJSON.JSON.Parse(Encoding.UTF8.GetString(answer)) as Hashtable;
                return data != null && data.Count > 0 ? data : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
