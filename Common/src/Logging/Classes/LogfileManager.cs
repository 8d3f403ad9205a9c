using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Logging.Interfaces;

namespace Common.Logging.Classes
{
    /// <summary>
    /// Writes the application's log file and names its crash logs, both in the user's
    /// application-data folder under the application's name. Loggers may be taken before
    /// Initialize (static fields); they write once Initialize has run.
    /// </summary>
    public class LogfileManager : ILogfileManager
    {
        private const string LOG_EXTENSION = ".log";
        private const string CRASH_EXTENSION = ".crash";

        private static readonly LogfileManager instance = new LogfileManager();
        public static LogfileManager Instance
        {
            get { return instance; }
        }

        private readonly object sync = new object();
        private string logFolder;
        private string logFile;
        private LogLevel level = LogLevel.INFO;

        public void Initialize(string sApplicationName, string component, LogLevel level)
        {
            // the application's name is its executable's file name, e.g. "VideoConverter.exe"
            sApplicationName = Path.GetFileNameWithoutExtension(sApplicationName);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), sApplicationName, "logs");
            Directory.CreateDirectory(folder);
            lock (sync)
            {
                this.level = level;
                logFolder = folder;
                logFile = CreateFilename(string.IsNullOrEmpty(component) ? sApplicationName : sApplicationName + "_" + component, LOG_EXTENSION);
            }
        }

        /// <summary>
        /// a new file name in the log folder: name_date_process.extension
        /// </summary>
        private string CreateFilename(string sName, string sExtension)
        {
            if (logFolder == null)
                throw new InvalidOperationException("LogfileManager is not initialized");
            return Path.Combine(logFolder, sName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Process.GetCurrentProcess().Id + sExtension);
        }

        public string CreateCrashlogFilenameForLibrary(string sLibraryName)
        {
            lock (sync)
                return CreateFilename(sLibraryName, CRASH_EXTENSION);
        }

        public string CreateLogFilenameForModule(string sModuleName)
        {
            lock (sync)
                return CreateFilename(sModuleName, LOG_EXTENSION);
        }

        private string[] FindFiles(string sExtension)
        {
            if (logFolder == null || !Directory.Exists(logFolder))
                return new string[0];
            return Directory.GetFiles(logFolder, "*" + sExtension);
        }

        public bool HasCrashes()
        {
            return FindFiles(CRASH_EXTENSION).Length > 0;
        }

        public string[] AllLogsAndAllCrashes()
        {
            return FindFiles(LOG_EXTENSION).Concat(FindFiles(CRASH_EXTENSION)).ToArray();
        }

        public string[] ActualLogAndAllCrashes()
        {
            return FindFiles(LOG_EXTENSION).Where(f => f == logFile).Concat(FindFiles(CRASH_EXTENSION)).ToArray();
        }

        /// <summary>
        /// deletes all log and crash files except the actual log file
        /// </summary>
        public void CleanupLastCrashes()
        {
            foreach (string file in AllLogsAndAllCrashes().Where(f => f != logFile))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                    // still in use by a running module; removed next time
                }
            }
        }

        public ILog GetLog(string component)
        {
            return new Logger(this, component);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ILog GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1, false).GetMethod().DeclaringType;
            return new Logger(this, caller == null ? "" : caller.FullName);
        }

        public void LogException(Exception exception)
        {
            Write(LogLevel.ERROR, "", ExceptionLogger.getExceptionStringForLogging(exception));
        }

        public void LogException(string sText)
        {
            Write(LogLevel.ERROR, "", "Exception: " + sText);
        }

        /// <summary>
        /// appends one entry to the actual log file; entries before Initialize are dropped, and so
        /// is an entry that can't be written (the log file is gone or locked): logging never throws
        /// into its caller, which may be a native callback
        /// </summary>
        internal void Write(LogLevel entryLevel, string sComponent, string sText)
        {
            lock (sync)
            {
                if (logFile == null || entryLevel > level)
                    return;
                try
                {
                    File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} [{2}] {3}: {4}{5}",
                        DateTime.Now, entryLevel, Environment.CurrentManagedThreadId, sComponent, sText, Environment.NewLine));
                }
                catch (IOException)
                {
                }
            }
        }

        private class Logger : ILog
        {
            private readonly LogfileManager manager;
            private readonly string component;

            public Logger(LogfileManager manager, string component)
            {
                this.manager = manager;
                this.component = component;
            }

            public void Info(String text) { manager.Write(LogLevel.INFO, component, text); }
            public void Debug(String text) { manager.Write(LogLevel.DEBUG, component, text); }
            public void Error(String text) { manager.Write(LogLevel.ERROR, component, text); }
            public void Warning(String text) { manager.Write(LogLevel.WARNING, component, text); }
            public void Exception(String text) { manager.Write(LogLevel.ERROR, component, "Exception: " + text); }
            public void Exception(Exception exception) { manager.Write(LogLevel.ERROR, component, ExceptionLogger.getExceptionStringForLogging(exception)); }
        }
    }
}
