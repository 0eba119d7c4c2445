using System;
using System.IO;
using System.Threading;

namespace MeldeBex.Model
{
    public partial class StarterOs : IOperatingSystem
    {
        public string PRODUCT_NAME { get; set; } = "DRADATIA";

        private static bool initialized = false;

        /// <summary>
        /// Mandatory messages always go to the Windows Application event log; any message goes to
        /// the daily file only when DRADATIA_LOG is set to "log", case-insensitively.
        /// </summary>
        public void LogEvent(string message, bool mandatory = false)
        {
            try
            {
                if (mandatory)
                {
                    string sSource;
                    string sLog;

                    sSource = "MeldeBex";
                    sLog = "Application";

                    try
                    {
                        // Creating an event source needs admin rights; any failure here is written
                        // to the console and does not stop file logging.
                        if (!System.Diagnostics.EventLog.SourceExists(sSource))
                            System.Diagnostics.EventLog.CreateEventSource(sSource, sLog);

                        System.Diagnostics.EventLog.WriteEntry(sSource, message);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.Message);
                    }
                }

                // check the env var
                var isLogging = (Environment.GetEnvironmentVariable("DRADATIA_LOG")?.ToLower() == "log");
                if (!isLogging)
                    return;

                string logDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obrefen\" + PRODUCT_NAME + @"\log";
                // The static flag skips the directory check once a run has created the folder.
                if (initialized == false && !Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                    initialized = true;
                }
                DateTime timeStamp = DateTime.Now;
                // For example, 5 March 2024 gives DradatiaLog-2024-3-5.log, since month and day are not
                // zero-padded.
                string logFile = logDir + string.Format(@"\DradatiaLog-{0}-{1}-{2}.log", timeStamp.Year, timeStamp.Month, timeStamp.Day);
                // A "!" before the text marks entries that also went to the event log.
                char isMandatory = mandatory ? '!' : ' ';
                string toLog = string.Format("{0:HH:mm:ss} - T={1} - {2}{3}", DateTime.Now, Thread.CurrentThread.Name, isMandatory, message);
                try
                {
                    File.AppendAllText(logFile, toLog + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
