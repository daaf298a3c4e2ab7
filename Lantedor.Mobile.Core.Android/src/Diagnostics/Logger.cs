using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Android.Content;
using Android.OS;

namespace Lantedor.Mobile.Core.Android.Diagnostics
{
    /// <summary>
    /// Standard implementation of ILogger for Android platform
    /// Will save logs to file during application life-cycle
    /// </summary>
    public class Logger : Lantedor.Mobile.Core.Diagnostics.ILogger
    {
        #region Constants

        /// <summary>
        /// Backup log filename
        /// </summary>
        private const string LogFileBackupName = "LogBackup.txt";

        /// <summary>
        /// Log filename
        /// </summary>
        private const string LogFileName = "Log.txt";

        /// <summary>
        /// Max size in byte of log cache
        /// </summary>
        private const int MaxCacheSizeAllowed = 35840; // 35 kBytes

        /// <summary>
        /// Max file size in byte
        /// </summary>
        private const int MaxSizeAllowed = 65536; // 64 kBytes

        /// <summary>
        /// Memory dump filename
        /// </summary>
        private const string MemoryDumpFilename = "Dump.hprof";

        /// <summary>
        /// Logger tag
        /// </summary>
        private const string Tag = "Lantedor";

        #endregion


        #region Fields
        
        /// <summary>
        /// Current cache size in bytes
        /// </summary>
        private int m_currentCacheSize;

        /// <summary>
        /// Current file size in bytes
        /// </summary>
        private int m_currentFileSize;

        /// <summary>
        /// Backup log filename with path
        /// </summary>
        private string m_logFileBackupPath;

        /// <summary>
        /// Log filename with path
        /// </summary>
        private string m_logFilePath;

        /// <summary>
        /// Log header when creating a new file
        /// Used when a file already exists but the file size is above max file size
        /// and we need to backup the previous file and start a new one
        /// </summary>
        private string m_startOfLogFileLog;

        /// <summary>
        /// Object to lock the save to file step in case of simultaneous write attempt
        /// </summary>
        private object m_fileSizeLock = new object();

        /// <summary>
        /// Current log cache
        /// Will save to file when cache size is big enough or on error trace
        /// </summary>
        private StringBuilder m_logCache = new StringBuilder();

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">Android context</param>
        public Logger(Context context)
        {
            // FilesDir is app-private internal storage, so both log files live where only this app
            // can read them until CopyLogsPublicStorage copies them out.
            string filesDir = context.FilesDir.Path;
            m_logFilePath = Path.Combine(filesDir, LogFileName);
            m_logFileBackupPath = Path.Combine(filesDir, LogFileBackupName);
            var deviceOs = Build.VERSION.Release;
            var deviceModel = Build.Model;
            var versionName = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            // The header ends with a newline so the first cached entry appended after it starts on
            // its own line.
            m_startOfLogFileLog = string.Format("New log file start [Android version: {0}, Model: {1}, Software version: {2}]{3}", deviceOs, deviceModel, versionName, System.Environment.NewLine);

            global::Android.Util.Log.Debug(Tag, "Log file path: " + m_logFilePath);
            global::Android.Util.Log.Debug(Tag, "Log file backup: " + m_logFileBackupPath);

            // Get current file size, or create new one if it does not exists
            try
            {
                // An existing file is kept and appended to, so logs survive app restarts until the
                // size limit triggers a backup.
                if (!File.Exists(m_logFilePath))
                {
                    // Create new file to ensure we will be able to create it
                    global::Android.Util.Log.Debug(Tag, "Log file does not exists. Will be create on first log attempt.");
                    m_currentFileSize = 0;
                    // Writing the header at once surfaces a missing or unwritable directory here,
                    // inside the try, rather than on the first trace. The header bytes are not
                    // added to m_currentFileSize, so a fresh file is counted as empty.
                    File.AppendAllText(m_logFilePath, m_startOfLogFileLog);
                }
                else
                {
                    global::Android.Util.Log.Debug(Tag, "Log file already exists");
                    FileInfo f = new FileInfo(m_logFilePath);
                    // The cast to int is fine here because rotation keeps the file near
                    // MaxSizeAllowed (64 KiB), far below int.MaxValue.
                    m_currentFileSize = (int)f.Length;
                }
            }
            catch (Exception ex)
            {
                // Initialization failures are only written to the Android log; the logger is still
                // built and later writes will retry the file.
                global::Android.Util.Log.Debug(Tag, "Log file initialization exception " + ex);
            }
        }

        /// <summary>
        /// Check to see if media is mounted
        /// </summary>
        public bool CheckAccesToPublicStorage()
        {
            // MediaMounted means external storage is readable and writable.
            return global::Android.OS.Environment.ExternalStorageState.Equals(global::Android.OS.Environment.MediaMounted);
        }

        /// <summary>
        /// Copy logs to public storage
        /// </summary>
        /// <param name="context">Android context</param>
        /// <returns>The filename list as string</returns>
        public IEnumerable<string> CopyLogsPublicStorage(Context context, bool includeMemoryDump = false)
        {
            // Save cache to disk to ensure it contains latest logs
            SaveLogCacheToDisk();

            // Copy to external storage
            List<string> files = new List<string>();

            // The backup copy is attempted only when the main log was copied; an empty return
            // means the source file did not exist.
            string logFile = CopyToPublicStorage(m_logFilePath, LogFileName, context);
            if (!string.IsNullOrEmpty(logFile))
            {
                files.Add(logFile);
                string logFileBackup = CopyToPublicStorage(m_logFileBackupPath, LogFileBackupName, context);
                if (!string.IsNullOrEmpty(logFileBackup))
                {
                    files.Add(logFileBackup);
                }
            }

            // The dump failing here is not caught, so an exception from it reaches the caller
            // after the log copies are already made.
            if (includeMemoryDump && global::Android.OS.Environment.ExternalStorageState.Equals(global::Android.OS.Environment.MediaMounted))
            {
                var destFolder = context.GetExternalFilesDir(null);
                if (destFolder != null)
                {
                    // The dump goes to the same app-specific external folder as the copied logs
                    // but is not added to the returned list.
                    MemoryDump.Dump(Path.Combine(destFolder.AbsolutePath, MemoryDumpFilename));
                }
            }

            return files;
        }
        #endregion

        #region ILogger Members

        /// <summary>
        /// This method trace a debug
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="arguments">Other method arguments</param>
        public void TraceDebug(string message, params object[] arguments)
        {
            TraceLog(Lantedor.Mobile.Core.Diagnostics.LogType.DEBUG, message, arguments);
        }

        /// <summary>
        /// This method trace an error
        /// </summary>
        /// <param name="ex">Exception</param>
        public void TraceError(Exception ex)
        {
            TraceLog(Lantedor.Mobile.Core.Diagnostics.LogType.ERROR, ex.ToString(), null);
        }

        /// <summary>
        /// This method trace an error
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="arguments">Other method arguments</param>
        public void TraceError(string message, params object[] arguments)
        {
            TraceLog(Lantedor.Mobile.Core.Diagnostics.LogType.ERROR, message, arguments);
        }

        /// <summary>
        /// This method trace an information
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="arguments">Other method arguments</param>
        public void TraceInformation(string message, params object[] arguments)
        {
            TraceLog(Lantedor.Mobile.Core.Diagnostics.LogType.INFORMATION, message, arguments);
        }

        /// <summary>
        /// This method trace a warning
        /// </summary>
        /// <param name="ex">Exception</param>
        public void TraceWarning(Exception ex)
        {
            TraceLog(Lantedor.Mobile.Core.Diagnostics.LogType.WARNING, ex.ToString(), null);
        }

        /// <summary>
        /// This method trace a warning
        /// </summary>
        /// <param name="message">Message to log</param>
        /// <param name="arguments">Other method arguments</param>
        public void TraceWarning(string message, params object[] arguments)
        {
            TraceLog(Lantedor.Mobile.Core.Diagnostics.LogType.WARNING, message, arguments);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Backup log file if size is too big
        /// </summary>
        /// <returns>True if backup performed, false otherwise</returns>
        private bool BackupLogFileIfNecessary()
        {
            // The size is checked only when the cache is flushed, so the file can grow past
            // MaxSizeAllowed by up to one cache flush (about 35 KiB) before it is rotated.
            if (m_currentFileSize >= MaxSizeAllowed)
            {
                // Delete log backup if exists
                if (File.Exists(m_logFileBackupPath))
                {
                    // Only one generation is kept: the previous backup is discarded before the
                    // current file replaces it.
                    File.Delete(m_logFileBackupPath);
                }
                // Copy current file to backup and remove current one to start over
                WorkaroundFileCopy(m_logFilePath, m_logFileBackupPath);
                // The delete happens after the copy so that if the copy throws, the current log is
                // still on disk.
                File.Delete(m_logFilePath);
                // The caller must then write the start header, because the next append creates a
                // new, empty file.
                m_currentFileSize = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copy file to external storage
        /// </summary>
        /// <param name="filepath">Full path of the file to copy</param>
        /// <param name="filename">Filename of the file to copy</param>
        /// <param name="context">Android context</param>
        /// <returns>String containing path of file copied</returns>
        private string CopyToPublicStorage(string filepath, string filename, Context context)
        {
            // Errors are written to the Android log and then rethrown, so export failures reach
            // the caller of CopyLogsPublicStorage.
            try
            {
                if (File.Exists(filepath))
                {
                    if (global::Android.OS.Environment.ExternalStorageState.Equals(global::Android.OS.Environment.MediaMounted))
                    {
                        var destFolder = context.GetExternalFilesDir(null);
                        if (destFolder != null)
                        {
                            var logsPath = Path.Combine(destFolder.AbsolutePath, filename);
                            // Overwrite is set because every export replaces the copy left by a
                            // previous one.
                            WorkaroundFileCopy(filepath, logsPath, true);
                            return logsPath;
                        }
                        throw new Exception("Unable to get path to external files directory");
                    }
                    throw new Exception("No mounted media found");
                }
                // An empty string, not an exception, signals a missing source file; callers test
                // it with IsNullOrEmpty.
                return string.Empty;
            }
            catch (Exception exception)
            {
                global::Android.Util.Log.Debug(Tag, "Error trying to copy log file to external storage: " + exception);
                throw;
            }
        }

        /// <summary>
        /// Internal method to format log and return the modified message that need to be displayed
        /// </summary>
        /// <param name="type">Log type</param>
        /// <param name="message">Log message</param>
        /// <returns>Formatted message</returns>
        private string FormatLog(Lantedor.Mobile.Core.Diagnostics.LogType type, string message, params object[] arguments)
        {
            string currentMessage = message;
            // A null argument array means the message is used as is, so braces in raw text such as
            // exception dumps are not parsed as format items.
            if (arguments != null)
            {
                currentMessage = string.Format(CultureInfo.InvariantCulture, message, arguments);
            }

            // The date is written day first with the UTC offset, for example "05/03/2024 14:07:09
            // +01:00", so entries from different time zones can be ordered.
            string dateTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss zzz");
            return string.Format(CultureInfo.InvariantCulture, "{0}---{1}-----{2}", dateTime, type.ToString("g"), currentMessage);
        }

        /// <summary>
        /// Internal method to save log cache to disk
        /// </summary>
        private void SaveLogCacheToDisk()
        {
            // Lock the save to avoid simultaneous write attempt
            lock (m_fileSizeLock)
            {
                // Backup file if too big
                if (BackupLogFileIfNecessary())
                {
                    // Log start header to new file
                    File.AppendAllText(m_logFilePath, m_startOfLogFileLog);
                }
                // Save log cache to disk and reset current size 
                File.AppendAllText(m_logFilePath, m_logCache.ToString());

                // The size tracks the UTF-8 bytes counted in TraceLog, not including newlines or
                // the header, so it slightly undercounts the real file length.
                m_currentFileSize += m_currentCacheSize;
                m_currentCacheSize = 0;
                m_logCache.Clear();
            }
        }

        /// <summary>
        /// This method trace message to log
        /// </summary>
        /// <param name="type">Type of log to trace</param>
        /// <param name="message">Message to log</param>
        /// <param name="arguments">Other method arguments</param>
        private void TraceLog(Lantedor.Mobile.Core.Diagnostics.LogType type, string message, params object[] arguments)
        {
            try
            {
                // Format output log if arguments has been used to build the message
                string logMessage = message;
                // Formatting happens once here; FormatLog is then called with null arguments so
                // the already-expanded text is not formatted a second time.
                if (arguments != null)
                {
                    logMessage = string.Format(CultureInfo.InvariantCulture, message, arguments);
                }

                // Log to Debug console the message, and shows the time only
                string time = DateTime.Now.ToString("HH:mm:ss zzz");
                // Logcat output shows only the time because logcat adds its own date; the file
                // entry gets the full date from FormatLog.
                switch (type)
                {
                    case Lantedor.Mobile.Core.Diagnostics.LogType.DEBUG:
                        global::Android.Util.Log.Debug(Tag, string.Format("[{0}] {1}", time, logMessage));
                        break;
                    case Lantedor.Mobile.Core.Diagnostics.LogType.INFORMATION:
                        global::Android.Util.Log.Info(Tag, string.Format("[{0}] {1}", time, logMessage));
                        break;
                    case Lantedor.Mobile.Core.Diagnostics.LogType.WARNING:
                        global::Android.Util.Log.Warn(Tag, string.Format("[{0}] {1}", time, logMessage));
                        break;
                    case Lantedor.Mobile.Core.Diagnostics.LogType.ERROR:
                        global::Android.Util.Log.Error(Tag, string.Format("[{0}] {1}", time, logMessage));
                        break;
                    default:
                        break;
                }

                // Lock resource to ensure we will be able to write without concurrency
                lock (m_fileSizeLock)
                {
                    // Write to log file (format output message)
                    var formattedMessage = FormatLog(type, logMessage, null);
                    // AppendLine adds a newline that is not counted in m_currentCacheSize.
                    m_logCache.AppendLine(formattedMessage);
                    m_currentCacheSize += Encoding.UTF8.GetBytes(formattedMessage).Length;

                    // Save cache to disk (always on error or if cache is full)
                    if (type == Lantedor.Mobile.Core.Diagnostics.LogType.ERROR || m_currentCacheSize >= MaxCacheSizeAllowed)
                    {
                        // SaveLogCacheToDisk takes the same lock again; C# Monitor locks are
                        // re-entrant, so this does not deadlock.
                        SaveLogCacheToDisk();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including bad format strings and disk errors, is swallowed, so
                // tracing never throws to the caller.
                global::Android.Util.Log.Debug(Tag, "Exception while tracing " + type.ToString("g") + ": " + ex);
            }
        }

        /// <summary>
        /// Copy file without concurrency access problem
        /// </summary>
        /// <param name="sourceFileName">Source file name</param>
        /// <param name="destFileName">Destination file name</param>
        /// <param name="overwrite">Overwrite flag</param>
        private void WorkaroundFileCopy(string sourceFileName, string destFileName, bool overwrite = false)
        {
            // Copying through a full in-memory read keeps the whole file in memory at once, which
            // is acceptable given the 64 KiB limit.
            if (!File.Exists(sourceFileName))
            {
                throw new IOException("Source file " + sourceFileName + " does not exist");
            }

            // Read file content
            var buffer = File.ReadAllBytes(sourceFileName);

            // Verify if file already exists
            if (File.Exists(destFileName))
            {
                if (overwrite != true)
                {
                    throw new IOException("Destination file " + destFileName + " already exists");
                }
                // The existing destination is deleted before writing so WriteAllBytes always
                // starts from an empty file.
                File.Delete(destFileName);
            }

            // Write file to destination
            File.WriteAllBytes(destFileName, buffer);
        }
        #endregion
    }
}
