/*
 * Log file manager contract: setup with application, component and level, crash-log naming,
 * listing and cleanup, logger lookup and exception logging. LogLevel values run from ERROR (0) to
 * TRACE (4).
 */
using System;

namespace Common.Logging.Interfaces
{
	public interface ILogfileManager {
    void Initialize(string sApplicationName, string component, LogLevel level);
    string CreateCrashlogFilenameForLibrary(string sLibraryName);
    bool HasCrashes();
    string[] AllLogsAndAllCrashes(); 
    string[] ActualLogAndAllCrashes();
    void CleanupLastCrashes();
    
		ILog GetLog(string component);
		ILog GetCurrentClassLogger();
    void LogException(Exception exception);
    void LogException(string sText);
  }

  public enum LogLevel{
    ERROR,
    WARNING,
    INFO,
    DEBUG,
    TRACE
  };
}
