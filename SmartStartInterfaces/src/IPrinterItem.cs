using CommInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Describe the functions one can perform with a discovered printer
    /// </summary>
    public interface IPrinterItem
    {
        /// <summary>
        /// Identifier of the printer within the printer list.
        /// </summary>
        string PrinterId { get; }

        /// <summary>
        /// Queues linked to this printer; observable so the view updates when queues are added.
        /// </summary>
        ObservableCollection<IQueueItem> AllQueues { get; }

        string Capabilities { get; set; }

        /// <summary>
        /// Set when the printer matches the current search pattern.
        /// </summary>
        bool MatchesPattern { get; set; }

        /// <summary>
        /// Returns the location of the printer
        /// </summary>
        string Location { get; set; }

        /// <summary>
        /// Display name combined with location for the list view.
        /// </summary>
        string NameAndLocation { get; }

        string ScanManager { get; }

        /// <summary>
        /// True when the model supports scan-to.
        /// </summary>
        bool ScanToSupported { get; }

        DiscoveryTypes DiscoveryMethod { get; set; }

        /// <summary>
        /// Printer name
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// DNS name of the printer when known.
        /// </summary>
        string DnsAddress { get; set; }

        /// <summary>
        /// Registration URI built from the manifest template.
        /// </summary>
        string RegistrationUri { get; }

        /// <summary>
        /// Gets or sets the driver used to install this printer
        /// </summary>
        IDriverItem DriverToInstall { get; set; }

        string FriendlyName { get; set; }

        /// <summary>
        /// Set after a V3 install has been upgraded for this printer.
        /// </summary>
        bool HasV3BeenUpgraded { get; set; }

        string ImagePath { get; set; }

        // Discovered ip address (not the settingsData.ip)
        string IpAddress { get; set; }

        /// <summary>
        /// Used to show ip address only for user created queues
        /// </summary>
        string IpAndQueueNames { get; }

        /// <summary>
        /// Name of image found in the manifest
        /// </summary>
        string LargeImageName { get; set; }

        /// <summary>
        /// Glyph text shown for the printer.
        /// </summary>
        string Glyph { get; set; }

        /// <summary>
        /// Serial number
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Manually supplied address
        /// </summary>
        string ManualAddress { get; set; }

        /// <summary>
        /// The High level name from the manifest.. the DLL description.
        ///  Z900
        /// </summary>
        string ModelName { get; set; }

        /// <summary>
        /// Product name derived from the model information.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// True for printers added offline from a model instead of found on the network.
        /// </summary>
        bool Offline { get; set; }

        /// <summary>
        /// 18 digit product number
        /// </summary>
        string PnpId { get; set; }

        /// <summary>
        /// Default, share, PDL and platform choices for this printer.
        /// </summary>
        IPrinterOptions PrinterOptions { get; set; }

        void PrintTestPage();

        /// <summary>
        /// Returns a comma separated string of the names of the queues installed with this
        /// device.
        /// </summary>
        string QueueNames { get; set; }

        /// <summary>
        /// Queue that the next installation will create or update.
        /// </summary>
        IQueueItem QueueToInstall { get; set; }

        /// <summary>
        /// Returns the recommended PDL according to the manifest
        /// </summary>
        PDL RecommendedPDL { get; }

        /// <summary>
        /// Recommended PlatformVersion according to the manifest
        /// </summary>
        PlatformVersion RecommendedPlatformVersion { get; }

        /// <summary>
        /// True when the printer supports scan but no scan driver is installed.
        /// </summary>
        bool ScanDriverMissing { get; set; }

        bool ShowDetails { get; set; }

        bool ShowDetailsButton { get; set; }

        bool ShowInfoButton { get; set; }

        /// <summary>
        /// image name of printer model found in manifest
        /// </summary>
        string SmallImageName { get; set; }

        /// <summary>
        /// SNMP sysObjectId used to match the printer with a manifest model.
        /// </summary>
        string SysObjectId { get; set; }

        void AddQueue(IQueueItem item);

        void ExitAdvancedWorkflow();

        void OnAdvancedWorkflow();

        void OnCustomInstall();

        void OnInstallScan(IQueueItem item);

        /// <summary>
        /// handler receives the services and a string argument; its result reports success.
        /// </summary>
        void OnQueueActionInvoked(IQueueItem item, Func<IServices,String,bool> handler);

        void OnQuickInstall();

        /// <summary>
        /// updateExisting and keepOldQueues are copied into installationData for the update run.
        /// </summary>
        void OnUpdate(IInstallationData installationData, bool updateExisting, bool keepOldQueues);

        /// <summary>
        /// Reads capability values from the model definition element.
        /// </summary>
        void SetCapabilityVal(XElement modelInfo);

        /// <summary>
        /// Applies the manifest model information; offline marks printers added without discovery.
        /// </summary>
        void SetModelInfo(XElement modelInfo, bool offline = false);

        XElement PrinterModelInfoFromManifest { get; set; }

        List<PDL> SupportedPDLs { get; }

        bool RecommendedDriverFound { get; set; }
    }
}
