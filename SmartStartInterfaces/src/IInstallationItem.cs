using System.Collections.Generic;
using System.ComponentModel;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for installation item
    /// </summary>
    public interface IInstallationItem
    {
        /// <summary>
        /// All installation operations executed at a given time as opposed to DiscoveryOperations.
        /// Installation Operations are list of tasks that needs to be processed before and after
        /// the driver gets installed. 
        /// </summary>
        IEnumerable<IInstallationOperation> InstallationOperations { get; }

        /// <summary>
        /// Add new @IInstallationOperation to the installation items list of operations to process.
        /// </summary>
        /// <param name="op">@IInstallationOperation</param>
        void AddInstallationOperation(IInstallationOperation op);


        /// <summary>
        /// Gets or Sets the installation type capabilities,
        /// </summary>
        IInstallationCapabilitiesData InstallationCapabilities { get; }

        /// <summary>
        /// Stores the print queue created
        /// </summary>
        string CreatedQueue { get; set; }

        /// <summary>
        /// Contains info for what is seen on the device card.
        /// </summary>
        IDeviceMarketing DeviceMarketing { get; }

        /// <summary>
        /// Gets or sets the selected installation parameters for a printer
        /// </summary>
        IInstallationData CurrentInstallationData { get; set; }

        /// <summary>
        /// Gets or sets the installation status of the SmartStart desktop application
        /// </summary>
        InstallationStatus DesktopAppStatus { get; set; }

        /// <summary>
        /// Gets or sets the Install status text of the SmartStart desktop application
        /// </summary>
        string DesktopAppStatusDescription { get; set; }

        /// <summary>
        /// Shows the desktop version in use
        /// </summary>
        string DesktopVersion { get; set; }

        /// <summary>
        /// Shows the version of the Scan Manager app. Non-null values indicate installed version, null values indicate the store app.
        /// </summary>
        string StoreAppVersion { get; set; }

        /// <summary>
        /// Gets or sets the ability to lookup a device through the WSDA API
        /// </summary>
        InstallationStatus WSDAStatus { get; set; }

        /// <summary>
        /// Status of the print driver step; DriverStatusDescription carries the text shown to the
        /// user.
        /// </summary>
        InstallationStatus DriverStatus { get; set; }

        string DriverStatusDescription { get; set; }

        /// <summary>
        /// Returns the description of the error given the error code
        /// </summary>
        string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets installation state
        /// </summary>
        InstallationState InstallationState { get; set; }

        /// <summary>
        /// Name of the driver that ended up installed, filled in after installation.
        /// </summary>
        string InstalledDriver { get; set; }

        string InstalledScanner { get; set; }

        string InstalledScannerVersion { get; set; }

        /// <summary>
        /// Gets the printer associated with the installation item
        /// </summary>
        IPrinterItem PrinterItem { get; }

        /// <summary>
        /// PostScript pass-through setting applied to the queue.
        /// </summary>
        string PSPassThrough { get; set; }

        /// <summary>
        /// Each install step has a status plus a description string; update both so the view stays
        /// consistent.
        /// </summary>
        InstallationStatus QueueStatus { get; set; }

        string QueueStatusDescription { get; set; }

        InstallationStatus ScanConnectStatus { get; set; }

        string ScanConnectStatusDescription { get; set; }

        InstallationStatus ScanStatus { get; set; }

        string ScanStatusDescription { get; set; }

        InstallationStatus PushScanStatus { get; set; }

        /// <summary>
        /// True when the scan-to feature should be set up for this item.
        /// </summary>
        bool SetupScanTo { get; }

        /// <summary>
        /// Trigger notifications
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Can this item accept a postscript driver from this vendor?
        /// </summary>
        bool DoesDeviceSupportPostscript();

        /// <summary>
        /// Replaces CurrentInstallationData with defaults derived from the printer and environment.
        /// </summary>
        void ResetCurrentInstallationData();

        string ToString();

        /// <summary>
        /// With no name given, the queue name is recalculated instead of taking a user value.
        /// </summary>
        void UpdateQueueName(string name = null);
    }

}
