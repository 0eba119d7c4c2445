/*
 * Wraps the Windows facilities the model needs: product-specific environment variables, per-user
 * and per-machine registry values, data and download folders, and event logging. PRODUCT_NAME
 * drives the registry key, the data folders, the log folder and the environment-variable prefix.
 * All of these read it at call time, so changing it redirects them. Registry access goes through
 * the static GetValue, SetValue and iteration helpers, with CurrentUser or LocalMachine as root.
 * LogEvent writes mandatory messages to the Windows event log and, when DRADATIA_LOG is "log",
 * appends every message to a daily file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace MeldeBex.Model
{
    public partial class OperatingSystemSvc : IOperatingSystem
    {
        public string PRODUCT_NAME { get; set; } = "DRADATIA";

        public OperatingSystemSvc(IServiceProvider sp)
        {
        }

        /// <summary>
        /// Used under HKEY_CURRENT_USER by ValueOfKey and SetKey.
        /// </summary>
        public string PRODUCT_KEY { get { return "Software\\Obrefen\\" + PRODUCT_NAME; } }

        /// <summary>
        /// An absolute URI or rooted path comes back as it is; anything else is joined to baseFolder.
        /// </summary>
        public static string AbsoluteUri(string fileOrUri, string baseFolder)
        {
            // On Windows a drive path such as "C:\a.xml" parses as an absolute file URI and so
            // comes back unchanged.
            if (string.IsNullOrEmpty(fileOrUri) || Uri.TryCreate(fileOrUri, UriKind.Absolute, out _) || string.IsNullOrEmpty(baseFolder))
                return fileOrUri;
            if (Uri.TryCreate(baseFolder, UriKind.Absolute, out Uri baseUri) && !baseUri.IsFile)
                return new Uri(new Uri(baseFolder.TrimEnd('/') + "/"), fileOrUri.TrimStart('/')).AbsoluteUri;
            return Path.Combine(baseFolder, fileOrUri);
        }

        public bool Is64BitOS() { return Environment.Is64BitOperatingSystem; }
        public bool Is32BitOS() { return !Environment.Is64BitOperatingSystem; }
        public string Read(string path) { return File.ReadAllText(path); }

        /// <summary>
        /// Settings are environment variables prefixed with the product name, e.g. DRADATIA_MANIFEST.
        /// </summary>
        public string Environmental(string name) { return Environment.GetEnvironmentVariable(PRODUCT_NAME + name); }
        /// <summary>
        /// The name is appended without a separator, so callers pass "_MANIFEST" to read
        /// DRADATIA_MANIFEST.
        /// </summary>
        public bool HasEnvironmental(string name) { return Environmental(name) != null; }

        public object ValueOfKey(string keyname) { return GetRegistryUser(PRODUCT_KEY, keyname); }
        public void SetKey(string key, object value) { SetRegistryUser(PRODUCT_KEY, key, value); }

        public string CommonDataDirectory { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obrefen\" + PRODUCT_NAME; } }
        /// <summary>
        /// Ends with a backslash, so callers can append a file name directly.
        /// </summary>
        public string DownloadDirectory { get { return CommonDataDirectory + @"\download\"; } }
        public string ProgramFilesDirectory { get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); } }
        /// <summary>
        /// Blocks the calling thread for the whole delay.
        /// </summary>
        public void DelaySeconds(int seconds) { Thread.Sleep(seconds * 1000); }

        public object GetRegistryUser(string path, string item) { return GetValue(Registry.CurrentUser, path, item); }
        public void SetRegistryUser(string path, string item, object value) { SetValue(Registry.CurrentUser, path, item, value); }
        public object GetRegistryMachine(string path, string item) { return GetValue(Registry.LocalMachine, path, item); }
        public void SetRegistryMachine(string path, string item, object value) { SetValue(Registry.LocalMachine, path, item, value); }

        private static object GetValue(RegistryKey root, string path, string item)
        {
            // A missing key gives null instead of throwing.
            using (var key = root.OpenSubKey(path))
                return key?.GetValue(item);
        }

        private static void SetValue(RegistryKey root, string path, string item, object value)
        {
            // CreateSubKey opens the key or creates it together with any missing parents.
            using (var key = root.CreateSubKey(path))
                key.SetValue(item, value);
        }

        /// <summary>
        /// Calls func(subkey name, item, value) for each subkey of path; true when any call returned true.
        /// </summary>
        public bool IterateRegistryKeysMachine(string path, string item, Func<string, string, object, bool> func) { return IterateKeys(Registry.LocalMachine, path, item, func); }
        public bool IterateRegistryKeysUser(string path, string item, Func<string, string, object, bool> func) { return IterateKeys(Registry.CurrentUser, path, item, func); }
        public bool IterateRegistryValuesMachine(string path, Func<string, string, object, bool> func) { return IterateValues(Registry.LocalMachine, path, func); }
        public bool IterateRegistryValuesUser(string path, Func<string, string, object, bool> func) { return IterateValues(Registry.CurrentUser, path, func); }

        private static bool IterateKeys(RegistryKey root, string path, string item, Func<string, string, object, bool> func)
        {
            bool any = false;
            using (var key = root.OpenSubKey(path))
            {
                if (key == null) return false;
                foreach (var name in key.GetSubKeyNames())
                    using (var sub = key.OpenSubKey(name))
                        any |= func(name, item, sub?.GetValue(item));
            }
            return any;
        }

        private static bool IterateValues(RegistryKey root, string path, Func<string, string, object, bool> func)
        {
            bool any = false;
            using (var key = root.OpenSubKey(path))
            {
                // A missing path counts as no match.
                if (key == null) return false;
                foreach (var name in key.GetValueNames())
                    any |= func(path, name, key.GetValue(name));
            }
            return any;
        }

        public string AboutVersion { get { return VersionAndDate.VersionAndDate.XABOUT_BOX_VERSION_WO_DATE_STRING; } }
        public bool IsRelativePath(string pathname) { return !Path.IsPathRooted(pathname); }
        /// <summary>
        /// A missing key gives default(T), e.g. null for strings or 0 for ints.
        /// </summary>
        public T GetKey<T>(Dictionary<string, T> dic, string key) { return dic.TryGetValue(key, out T value) ? value : default(T); }

        /// <summary>
        /// Static, so it is shared by every instance; it becomes true only when this code created
        /// the log folder.
        /// </summary>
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
                        // Failures here, such as being unable to create the source, are written to
                        // the console and do not stop the file logging below.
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
                if (Environment.GetEnvironmentVariable("DRADATIA_LOG")?.ToLower() != "log")
                    return;

                // The same folder as CommonDataDirectory plus "\log".
                string logDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obrefen\" + PRODUCT_NAME + @"\log";
                if (initialized == false && !Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                    initialized = true;
                }
                DateTime timeStamp = DateTime.Now;
                // For example, 5 March 2024 gives DradatiaLog-2024-3-5.log, since month and day are not
                // zero-padded.
                string logFile = logDir + string.Format(@"\DradatiaLog-{0}-{1}-{2}.log", timeStamp.Year, timeStamp.Month, timeStamp.Day);
                char isMandatory = mandatory ? '!' : ' ';
                // For example "14:03:07 - T=Main - !Started"; T= is empty for an unnamed thread,
                // and '!' marks mandatory messages.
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
