using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace EvlaBex
{
    public class Logger
    {
        private readonly string logLocation;
        private readonly int logLevel;
        private readonly string[] LogLevels = { "", "ERROR", "INFO", "DEBUG", "TRACE" };
        private const string DEFAULT_LOG_LOCATION = @"C:\Users\Public\Documents\AuthControlCredentialProvider";
        private const string LOG_FILE_NAME = @"\CydaLixCP.";
        private const string AD_HOC_LOG_FILE_NAME = @"\CydaLixCP.log";
        private static readonly object LogFileLock = new object();
        
        private int currentDay;
        private string logFile;

        /// <summary>
        /// Logger constructor taking a LoginSettings object.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public Logger(LoginSettings settings)
        {
            logLocation = settings.LoggingLocation;
            // A LoggingLevel that is not an integer throws here, so the logger cannot be built. A
            // level of 0 turns all logging off.
            logLevel = int.Parse(settings.LoggingLevel);
        }

        /// <summary>
        /// Logs a messages.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="methodName">Name of calling method.</param>
        private void Log(int level, string message, [CallerMemberName] string methodName = "")
        {
            if (level <= logLevel) // don't log if we're not configured to at this level
            {
                // The file is opened in append mode, which creates it if it is missing, and closed
                // on every call, so nothing stays locked between messages. One thread at a time
                // names and opens it: a second writer on an open file throws a sharing violation.
                lock (LogFileLock)
                using (StreamWriter writer = new StreamWriter(GetLogFileName(logLocation), true))
                {
                    // level indexes LogLevels directly. Entry 0 is blank, so only levels 1 to 4
                    // have names.
                    writer.WriteLine(string.Format("{0} {1} {2} {3}", GenLogTime(), LogLevels[level], methodName, message));
                }
            }
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void LogTrace(string message)
        {
            Log(4, message);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void LogDebug(string message)
        {
            Log(3, message);
        }

        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void LogInfo(string message)
        {
            Log(2, message);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        public void LogError(string message)
        {
            Log(1, message);
        }

        /// <summary>
        /// Gets the name of the log file.
        /// </summary>
        /// <param name="logFolder">The log folder.</param>
        /// <returns>The log file.</returns>
        private string GetLogFileName(string logFolder)
        {
            if (string.IsNullOrEmpty(logFolder))
            {
                logFolder = DEFAULT_LOG_LOCATION;
            }

            // Log always passes logLocation, so a daily file is written only when logLocation is
            // set. When it is empty, the default folder never matches it and every message goes to
            // the single fixed file there.
            if (string.Compare(logFolder, logLocation, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return logFolder + AD_HOC_LOG_FILE_NAME;
            }

            // Hard coded to use Day of the Month, changing to Day of the Week would be simple - just change .Day to .DayofWeek
            DateTime now = DateTime.Today;
            // currentDay starts at 0, so the first call always builds the name. After that the
            // name is rebuilt only when the day of the month changes.
            if (now.Day != this.currentDay)
            {
                this.currentDay = now.Day;
                // Zero-padded year, month and day give a sortable name: a logLocation of C:\Logs
                // on day 7 of month 3 of 2024 gives C:\Logs\CydaLixCP.20240307.log.
                this.logFile = string.Format("{0}{1}{2:D4}{3:D2}{4:D2}.log", logLocation, LOG_FILE_NAME, now.Year, now.Month, this.currentDay);
            }

            return this.logFile;
        }

        /// <summary>
        /// Generates the log time.
        /// </summary>
        /// <returns>The date.</returns>
        private string GenLogTime()
        {
            DateTime now = DateTime.Now;
            // This is local time on a 24-hour clock, to the second.
            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }
    }
}
