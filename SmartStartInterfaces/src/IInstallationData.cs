namespace SmartStartInterfaces
{
    /// <summary>
    /// Interface to use access the platform and pdl versions that are
    /// being used for installation.
    /// </summary>
    public interface IInstallationData
    {
        /// <summary>
        /// Options chosen for one installation run; ResetCurrentInstallationData on the item
        /// restores the defaults.
        /// </summary>
        bool EnabledDeveloperMode { get; set; }

        bool UpdateOperation { get; set; }

        bool CustomInstall { get; set; }

        bool IsSetPrinterAsDefault { get; set; }

        bool IsSharePrinter { get; set; }

        bool InstallQueue { get; set; }

        bool KeepOldQueues { get; set; }

        bool UpdateExistingQueues { get; set; }

        bool OfflineInstall { get; set; }

        PDL PDLToInstall { get; set; }

        PlatformVersion PlatformToInstall { get; set; }

        /// <summary>
        /// Names of the queues created by this run.
        /// </summary>
        string QueuesInstalled { get; set; }

        ScanInstallRequestStatus ScanDriverInstallation { get; set; }

        ScanInstallRequestStatus ScanToInstallation { get; set; }
    }
}
