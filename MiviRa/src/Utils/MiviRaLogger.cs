/*
 * Writes log messages either to a daily file, gated by the XDD_LOG environment variable, or to the
 * Windows event log. InfoLog and DebugLog each build a new FileLogger per message and pass the
 * message on only if the variable holds their word. FileLogger checks for log again before
 * writing. A static lock serializes writes from all instances, and failures go to Trace instead of
 * the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MiviRa.Utils
{
    /// <summary>
    /// Represents the MiviRa logger.
    /// </summary>
    public static class MiviRaLogger
    {
        /// <summary>
        /// Logs an informational message to a log file.
        /// </summary>
        /// <param name="message">The message to be logged.</param>
        public static void InfoLog(string message)
        {
            // Matching ignores case and finds the word anywhere in the value. A value containing
            // debuglog also contains log, so it enables both levels.
            if (Environment.GetEnvironmentVariable("XDD_LOG")?.ToLower().Contains("log") ?? false)
            {
                ILogger logger = new FileLogger();
                logger.LogEvent(message);
            }
        }

        /// <summary>
        /// Logs a debug message to a log file.
        /// </summary>
        /// <param name="message">The message to be logged.</param>
        public static void DebugLog(string message)
        {
            if (Environment.GetEnvironmentVariable("XDD_LOG")?.ToLower().Contains("debuglog") ?? false)
            {
                ILogger logger = new FileLogger();
                logger.LogEvent(message);
            }
        }
    }

    public class FileLogger : ILogger
    {
        private static object threadsafe = new object();
        /// <summary>
        /// Kept per instance, and every InfoLog or DebugLog call uses a new instance, so the
        /// Directory.Exists check runs again each time.
        /// </summary>
        private Boolean initialized = false;

        void ILogger.LogEvent(string message)
        {
            lock (threadsafe)
            {
                try
                {
                    if (!(Environment.GetEnvironmentVariable("XDD_LOG")?.ToLower().Contains("log") ?? false)) return;
                    var xddLogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Obrefen\DRADATIA\log");
                    if (!initialized && !Directory.Exists(xddLogFolder))
                    {
                        Directory.CreateDirectory(xddLogFolder);
                        initialized = true;
                    }
                    DateTime now = DateTime.Now;
                    // Month and day are not zero-padded, so the file for day 5 of month 3 ends in
                    // -3-5.log.
                    var xddLogFile = Path.Combine(xddLogFolder, String.Format("XDDLog-{0}-{1}-{2}.log", now.Year, now.Month, now.Day));

                    var ts_marker = '\u0021';  //! character to emphasize timestamps easily
                    // Thread.Name is null for unnamed threads and formats as empty text after T=.
                    var log_line = String.Format("{0:HH:mm:ss} - T={1} - {2}{3}", DateTime.Now, Thread.CurrentThread.Name, ts_marker, message);
                    File.AppendAllText(xddLogFile, log_line + Environment.NewLine);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                }
            }
        }
    }

    public class WindowsEventLogger : ILogger
    {
        private static object threadsafe = new object();
        private string source = "MeldeBex";
        private string log = "Application";
        void ILogger.LogEvent(string message)
        {
            lock (threadsafe)
            {
                try
                {
                    // A missing source is registered in the Application log; any failure here or
                    // in WriteEntry goes to Trace.
                    if (!EventLog.SourceExists(source))
                    {
                        EventLog.CreateEventSource(source: source, logName: log);
                    }
                    EventLog.WriteEntry(source, message);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.ToString());
                }
            }
        }
    }
}
