using System;
using System.IO;
using System.Threading;

namespace MeldeBex.Model
{
    /// <summary>
    /// Service for logging device events and debug messages, and 
    /// for storing product base name
    /// </summary>
    public class LoggingSvc : ILogEvent
    {
        private static LoggingSvc lastInstantiated;

        private string productName = "DRADATIA";

        public LoggingSvc()
        {
            lastInstantiated = this;
        }

        /// <summary>
        /// Returns the most recently constructed instance, or null before any is built.
        /// </summary>
        public static LoggingSvc Last()
        {
            return lastInstantiated;
        }

        public string PRODUCT_NAME
        {
            get
            {
                return productName;
            }

            set
            {
                productName = value;
            }
        }
        /// <summary>
        /// Built on each read, so it follows PRODUCT_NAME; with the default value it gives
        /// Software\Obrefen\DRADATIA.
        /// </summary>
        public string PRODUCT_KEY { get { return "Software\\Obrefen\\" + productName; } }

        static Object threadsafe = new Object();

        static string initialized = null;

        /// <summary>
        /// Never throws: every failure is only written to the console.
        /// </summary>
        public void LogEvent(string message, bool mandatory = false)
        {
            try
            {
                // The lock is static, so all instances share it and appended lines do not
                // interleave.
                lock (threadsafe)
                {
                    // Mandatory messages reach the event log even when file logging is off.
                    // Creating the source needs administrative rights, and a failure only skips
                    // that entry.
                    if (mandatory)
                    {
                        string SSX_EVENT_SOURCE = "MeldeBex";
                        string SSX_EVENT_LOG= "Application";
                        try
                        {
                            if (!System.Diagnostics.EventLog.SourceExists(SSX_EVENT_SOURCE))
                            {
                                System.Diagnostics.EventLog.CreateEventSource(
                                    SSX_EVENT_SOURCE, SSX_EVENT_LOG);
                            }
                            System.Diagnostics.EventLog.WriteEntry(SSX_EVENT_SOURCE, message);
                        }
                        catch (System.Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    // File logging runs only when DRADATIA_LOG is "log" in any letter case. An unset
                    // variable gives null and returns here.
                    if (Environment.GetEnvironmentVariable("DRADATIA_LOG")?.ToLower() != "log") return;

                    var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                        "\\Obrefen\\" + PRODUCT_NAME + "\\log";
                    // initialized is set to the folder only when this call creates it, so if the folder
                    // already exists the check repeats on every call.
                    if (initialized != folder && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                        initialized = folder;
                    }

                    var now = DateTime.Now;
                    // Gives one file per local day; month and day are not zero-padded.
                    var file = folder + $"\\DradatiaLog-{now.Year}-{now.Month}-{now.Day}.log";
                    char mand = mandatory ? '!' : ' ';
                    // An unnamed thread has a null Name, which prints as empty. '!' marks
                    // mandatory entries.
                    var line = $@"{DateTime.Now:HH:mm:ss} - T={Thread.CurrentThread.Name} - {mand}{message}";
                    try { File.AppendAllText(file, line + Environment.NewLine); }
                    catch (System.Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
