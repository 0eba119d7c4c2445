using System.Collections.Generic;
using System.Threading;

namespace SmartStartInterfaces
{
    /// <summary>
    /// A collection of native methods used in the installation and discovery features.
    /// Not all these methods have currently been migrated from the old solution.
    /// </summary>
    public interface IInstallFunctions
    {
        /// <summary>
        /// Reads whether Windows developer mode is enabled; sideloading depends on it.
        /// </summary>
        bool GetDeveloperMode();
        /// <summary>
        /// Null result means the change did not complete, for example when cancelled through the
        /// token.
        /// </summary>
        bool? SetDeveloperMode(bool shouldBeDeveloper, CancellationTokenSource token);

        /// <summary>
        /// Installs the app package; the returned string reports the outcome.
        /// </summary>
        string Sideload(ISideloadApp app, CancellationTokenSource token);

        int InstallDesktopApplication(string filename, string path);
        /// <summary>
        /// disableRedirection controls file system redirection for 32-bit processes on 64-bit
        /// Windows.
        /// </summary>
        int AddDriverToStore(string infFileName, bool disableRedirection);
        uint AddPrinterDriver(string name, int version, string path);
        string GetInstalledDesktopVersion(bool bUseReg = true);
        string GetInstalledVersion(string driverId);
        /// <summary>
        /// IsSuccessful is passed by ref and reports whether a usable port name was produced.
        /// </summary>
        string GetPortName(IInstallationItem installationItem, string baseName, ref bool IsSuccessful);
        bool AddPort(string portName, string address, out string errorMessage);
        bool AddQueue(string queueName, string driverName, string portName, string pnpId);
        string SendEntryToPrinter(IPrinterItem printer, Dictionary<string, string> parms, string shareName, string[] bugs);
        /// <summary>
        /// Null until the desktop application status has been determined.
        /// </summary>
        DesktopApplicationStatus? DesktopStatus { get; set; }
    }
}
