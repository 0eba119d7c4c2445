using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Contract for interacting with the operating system
    /// </summary>
    public interface IOperatingSystem
    {
        /// <summary>
        /// Registry product name used to build the application's registry paths.
        /// </summary>
        string PRODUCT_NAME { get; set; }

        string PRODUCT_KEY { get; }

        /// <summary>
        /// Bitness of the OS; driver downloads pick x86 or x64 from this.
        /// </summary>
        bool Is64BitOS();
        bool Is32BitOS();

        /// <summary>
        /// Reads a text file
        /// </summary>
        string Read(string path);

        /// <summary>
        /// Value of an environment variable; check HasEnvironmental first to tell missing from
        /// empty.
        /// </summary>
        string Environmental(string name);
        bool HasEnvironmental(string name);

        /// <summary>
        /// Loads the value of the specified registry key
        /// </summary>
        object ValueOfKey(string keyname);
        /// <summary>
        /// Writes a registry value at the application key.
        /// </summary>
        void SetKey(string key, object value);

        /// <summary>
        /// Common data directory for all users (ProgramData in Windows)
        /// </summary>
        string CommonDataDirectory { get; }
        /// <summary>
        /// Local folder where downloads are stored.
        /// </summary>
        string DownloadDirectory { get; }
        string ProgramFilesDirectory { get; }

        /// <summary>
        /// Blocks the calling thread for the given number of seconds.
        /// </summary>
        void DelaySeconds(int seconds);

        /// <summary>
        /// Looks at the root User branch of the registry reading item from path.
        /// </summary>
        /// <param name="path">registry path below the root branch</param>
        object GetRegistryUser(string path, string item);
        /// <summary>
        /// Writes the value under the current user root branch.
        /// </summary>
        void SetRegistryUser(string path, string item, object value);

        /// <summary>
        /// Looks at the root LocalMachine branch of the registry reading item from path.
        /// </summary>
        /// <param name="path">registry path below the root branch</param>
        object GetRegistryMachine(string path, string item);           
        /// <summary>
        /// Writes under the local machine branch, which usually needs elevated rights.
        /// </summary>
        void SetRegistryMachine(string path, string item, object value);

        /// <summary>
        /// Calls func for each key found; true when any call returned true.
        /// </summary>
        bool IterateRegistryKeysMachine(string path, string item, Func<string, string, object, bool> func);
        bool IterateRegistryKeysUser(string path, string item, Func<string, string, object, bool> func);
        /// <summary>
        /// Calls func for each value under path; true when any call returned true.
        /// </summary>
        bool IterateRegistryValuesMachine(string path, Func<string, string, object, bool> func);
        bool IterateRegistryValuesUser(string path, Func<string, string, object, bool> func);
        /// <summary>
        /// Version text shown in the about view.
        /// </summary>
        string AboutVersion { get; }
        bool IsRelativePath(string pathname);
        /// <summary>
        /// Dictionary lookup helper for a key that may be missing.
        /// </summary>
        T GetKey<T>(Dictionary<string, T> dic, string key);

        void LogEvent(string message, bool mandatory = false);
    }
}
