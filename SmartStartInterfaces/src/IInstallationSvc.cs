using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for installation services
    /// </summary>
    public interface IInstallationSvc
    {
        /// <summary>
        /// Raised when a print installation finishes; handlers may run off the UI thread.
        /// </summary>
        event EventHandler PrinterInstallationComplete;

        event EventHandler ScanInstallationComplete;

        /// <summary>
        /// Create a new @IInstallationItem
        /// </summary>
        /// <param name="selectedPrinter">@IPrinterItem</param>
        /// <returns>@IInstallationItem</returns>
        IInstallationItem InitializeInstallationItem(IPrinterItem selectedPrinter);

        /// <summary>
        /// Builds an installation item that is bound to the given service container.
        /// </summary>
        IInstallationItem CreateInstallationItem(IPrinterItem printer, IServices viewModelServices);

        /// <summary>
        /// instruct receives the cancellation source so the caller can cancel the running
        /// operation.
        /// </summary>
        void PerformInstallationOperation(IInstallationItem installationItem, Action<CancellationTokenSource> instruct);
        
        /// <summary>
        /// Runs an update on existing queues according to CurrentInstallationData.
        /// </summary>
        void PerformUpdateOperation(IInstallationItem installationItem);

        void InstallScanDriver(IInstallationItem installationItem);

        IEnumerable<IInstallationItem> GetPrintersInstalled();

        /// <summary>
        /// Determines if the scan driver for this device is connected in smartstart
        /// </summary>
        /// <param name="manifest">smartstart manifest</param>
        /// <param name="item">printer</param>
        bool IsScanDriverConnected(IManifestSvc manifest, IPrinterItem item);

        /// <summary>
        /// Marks a device as having had it's scan driver connected in smartstart
        /// </summary>
        /// <param name="manifest">smartstart manifest</param>
        /// <param name="item">printer</param>
        void MarkScanDriverConnected(IManifestSvc manifest, IPrinterItem item);

        /// <summary>
        /// Gets the scan driver status for the given printer
        /// </summary>
        ScanDriverStatus GetScanDriverStatus(IPrinterItem printerItem);

        /// <summary>
        /// Determine if the driver is up to date with respect to the status lookup.
        /// </summary>
        UpToDateStatus IsDriverUpToDate(IPrinterItem item, IQueueInfo queueInfo);

        /// <summary>
        /// True when the named driver is a generic GPD driver.
        /// </summary>
        bool IsDriverGpd(string name);

        /// <summary>
        /// Denotes that new drivers have been installed.
        /// </summary>
        bool HasNewlyInstalledComponents { get; set; }

        /// <summary>
        /// True while driver or component installation is in progress.
        /// </summary>
        bool IsInstallingComponents { get; }

        /// <summary>
        /// Drivers that were installed.
        /// </summary>
        IEnumerable<IDriverItem> NewDriversInstalled { get; }

        /// <summary>
        /// platformVersion is the numeric driver version passed to the spooler.
        /// </summary>
        void AddNewPrinterDriver(string name, uint platformVersion);

        bool IsV4Driver(string name);

        /// <summary>
        /// Set when an installed component needs a restart before it can be used.
        /// </summary>
        bool NeedsReboot { get; }

        bool NeedToInstallWSDA();

        bool InstallerCurrentlyRunning();

        bool IsSpoolerRunning();

        /// <summary>
        /// Attempts to start the print spooler; returns whether it is running afterwards.
        /// </summary>
        bool StartupSpooler();

        /// <summary>
        /// Finds the PlatformVersion that corresponds with {sDriverName}: V4 when the driver is
        /// registered as a V4 driver, else V3.
        /// </summary>
        PlatformVersion GetPlatformVersionFromDriverName(string sDriverName);

        /// <summary>
        /// Default SMB scan parameters for the printer, used to prefill SetupSmbScan.
        /// </summary>
        Dictionary<string, string> DefaultSmbScan(IPrinterItem printer);

        /// <summary>
        /// Applies SMB scan setup with the given parameters; the returned string reports the
        /// outcome.
        /// </summary>
        string SetupSmbScan(IPrinterItem printer, Dictionary<string, string> parms);

        string PrepareSmbScan(IPrinterItem printer);

		void CancelSmbScan(IPrinterItem printer);

        string Sideload(ISideloadApp app, CancellationTokenSource token);

        /// <summary>
        /// True when the sideloaded app must be installed or updated.
        /// </summary>
        bool IsSideloadNeeded();
	}
}
