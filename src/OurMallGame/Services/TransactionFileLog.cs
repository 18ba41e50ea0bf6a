/*
 * Builds one line, optionally prefixed by the UTC time as a first CSV column, and appends it under
 * a lock; a write error only logs a warning, so the line is lost and the caller never sees an
 * exception.
 */
using System;
using System.IO;
using EvdaFen.IO;

namespace OurMallGame.Services
{
    /// <summary>
    /// A CSV log file under the app's secure documents: each line is appended, after the time it
    /// was written when asked.
    /// </summary>
    public class TransactionFileLog
    {
        /// <summary>
        /// Held per instance, so only appends made through this same object are serialized.
        /// </summary>
        private readonly object _lock = new object();

        public TransactionFileLog(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public string FilePath
        {
            get { return StoragePath.Instance.GetSecureDocumentPath(FileName); }
        }

        public void LogToTransactionFile(string line, bool withTime = false)
        {
            try
            {
                string text = (withTime ? DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "," : string.Empty) + line + Environment.NewLine;
                lock (_lock)
                {
                    // Made on every write, so the first line works before the folder exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.AppendAllText(FilePath, text);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Cannot write " + FileName + ": " + e.Message);
            }
        }
    }
}
