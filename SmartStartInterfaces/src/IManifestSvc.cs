using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Interface description for manifest service
    /// </summary>
    public interface IManifestSvc
    {
        /// <summary>
        /// URI template for marketing lookups, passed to IDeviceMarketing.Initialize.
        /// </summary>
        string MarketingTemplate { get; }

        string RootManifestFolder { get; }

        string SmartStartDownloadUrl { get; }

        string ManifestVersion { get; }

        /// <summary>
        /// Description of source of print driver manifest
        /// </summary>
        string ManifestSource { get; set; }

        /// <summary>
        /// The loaded manifest document; every lookup below reads it, so load it first with an
        /// Initialize method.
        /// </summary>
        XDocument Xml { get; set; }

        string GetDesktopVersion();

        string GetDesktopUrl();

        /// <summary>
        /// Extracts the download information from an xml driver element
        /// </summary>
        string GetDriverUrl(XElement element);

        /// <summary>
        /// Registration URI template for the given model.
        /// </summary>
        string GetRegistrationTemplate(string modelName);

        /// <summary>
        /// Get the printer models as described by the loaded manifest
        /// </summary>
        /// <returns>collection of devices</returns>
        IEnumerable<IPrinterModel> GetPrinterModels(bool onlyV4 = false);

        /// <summary>
        /// True when the manifest lists a model for the given SNMP sysObjectId.
        /// </summary>
        bool CheckSupportedPrinterModels(string sysObjectId);

        /// <summary>
        /// Finds the driver element with matching pdl and arch
        /// </summary>
        /// <param name="modelDef">model definition element</param>
        /// <param name="sPdl">pdl to look for</param>
        /// <param name="bIs32bit">32bit PC Architecture</param>
        XElement GetDriverDownloadElementForModel(XElement modelDef, string sPdl, bool bIs32bit);

        /// <summary>
        /// PDLs for which the model definition lists drivers.
        /// </summary>
        IEnumerable<PDL> GetPdlsSupportedByModel(XElement modelInfo);       

        List<System.Tuple<string, string>> GetV3DriverNamesWithPdlInfo(XElement modelDef);

        List<string> GetAlternateDriverNames();

        bool SupportsScan(XElement modelXml);

        /// <summary>
        /// Lookup the bitmap Data name for a given model
        /// </summary>
        /// <param name="sysObjectId">the SNMP object id of the printer</param>
        /// <param name="modelName">printer model name</param>
        /// <returns>the bitmap ID</returns>
        string GetLargeImageFromModelDefinition(string sysObjectId, string modelName);

        /// <summary>
        /// Matches a model against hardware ids, for example the ids read from an installed queue.
        /// </summary>
        XElement GetModelDefinitionByHardwareIds(string[] hardwareIds);

        XElement GetModelDefinitionByUsbPnpId(string pnpid);

        /// <summary>
        /// Get the definition based on the driver name of the discovered driver
        /// </summary>
        XElement GetModelDefinitionByDriverName(string driverName);

        /// <summary>
        /// Finds the model definition for an installed queue by its name.
        /// </summary>
        XElement GetModelDefinitionByQueueName(string sQueueName);

        /// <summary>
        /// Returns null when no model has that name, in the same way as the other lookups.
        /// </summary>
        XElement GetModelDefinitionByModelName(string modelName);

        /// <summary>
        /// Display name taken from a model definition element.
        /// </summary>
        string GetNameFromModelDefinition(XElement modelXml);

        /// <summary>
        /// Application names that trigger the PostScript pass-through recommendation.
        /// </summary>
        IEnumerable<string> GetPassthroughRecommendedAppList();

        IEnumerable<string> GetPassthroughRecommendedPatternList();

        /// <summary>
        /// PnP id stored in the model definition.
        /// </summary>
        string GetPnpId(XElement modelDef);

        /// <summary>
        /// Get the printer definition node from the manifest for the specified model
        /// </summary>
        XElement GetPrinterDefinitionForModel(IPrinterItem item);

        /// <summary>
        /// Looks up by sysObjectId and by model name for printers found without a known id.
        /// </summary>
        XElement GetPrinterDefinitionForModel(string sysObjectId, string modelName);

        /// <summary>
        /// Like @GetPrinterModelList but returns the actual Xelements
        /// </summary>
        /// <returns> List of Model definitions</returns>
        List<XElement> GetPrinterModelDefinitionList();

        /// <summary>
        /// Returns the list of model types for which there are installable drivers
        /// </summary>
        /// <returns>List of Manufacturer and model</returns>
        List<IDeviceData> GetPrinterModelList();

        /// <summary>
        /// Extracts the product node from the printer definition node
        /// </summary>
        XElement GetProductDefinitionFromModelDefinition(XElement modelDef);

        /// <summary>
        /// Local folder where product images are downloaded.
        /// </summary>
        string GetProductGraphicDirForDownloading();

        /// <summary>
        /// Recommended PDL as text; compare with the PDL values when mapping.
        /// </summary>
        string GetRecommendedPdlFromModelDefinition(XElement modelDef);

        /// <summary>
        /// Returns the recommended platform version from a model definition in manifest
        /// </summary>
        /// <param name="modelDef">model definition node</param>
        string GetRecommendedPlatformVersionFromModelDefinition(XElement modelDef);

        /// <summary>
        /// Scan manager settings by name; returns null when the manifest has none with that name.
        /// </summary>
        IScanManagerInfo GetScanManager(string name);

        /// <summary>
        /// Gets the model/url name of the image based on the port connection
        /// </summary>        
        string GetSmallImageFromModelDefinition(string sysObjectId, string modelName);

        /// <summary>
        /// sysObjectIds listed for a model, returned as one string.
        /// </summary>
        string GetSysObjectIdsFromModelDefinition(XElement modelXml);
        
        /// <summary>
        /// Loads the manifest from the XML view
        /// </summary>
        /// <param name="printerManifestXML">The Xml formatted manifest</param>
        /// <returns>Success of the loading operation and any messages</returns>
        IManifestResult InitializeFromXml(XDocument printerManifestXML);
        
        /// <summary>
        /// Loads the manifest from a local file
        /// </summary>
        IManifestResult InitializeFromFile(string sFileName);
        
        /// <summary>
        /// Clean up printer model file download from manager
        /// </summary>
        IManifestResult InitializePrinterDefinitions(INetworkSvc network);

        /// <summary>
        /// Short text describing the loaded manifest, used for diagnostics.
        /// </summary>
        string ManifestDescription();
        
        /// <summary>
        /// Replaces placeholders in src with values from the printer item.
        /// </summary>
        string MapString(string src, IPrinterItem item);
        
        /// <summary>
        /// Constructs unique installation workflow for scan driver
        /// </summary>
        string ScanDriverDownloadUrl(IPrinterItem item);

        /// <summary>
        /// Command line arguments for the scan driver installer of this printer.
        /// </summary>
        string ScanDriverInstallArguments(IPrinterItem item);

        /// <summary>
        /// Executable name of the scan driver installer.
        /// </summary>
        string ScanDriverInstallExecutable(IPrinterItem item);

        /// <summary>
        /// Gets the scan manager name from the scan manager element
        /// </summary>
        /// <param name="scanManager">A specific scanmanager definition</param>
        string ScanManagerName(XElement scanManager);

        /// <summary>
        /// True when the manifest offers scan-to for this printer's model.
        /// </summary>
        bool ScanToAvailable(IPrinterItem item);

        /// <summary>
        /// Combines the manifest requirements with the installed state for one scan manager.
        /// </summary>
        IScannerInfo GetScannerInfo(string ScanManagerName, XElement scanManager);

        IEnumerable<IScannerInfo> ScanManagersSupported(XElement modelXml);

        /// <summary>
        /// True when the model definition lists the named scan manager.
        /// </summary>
        bool SupportsManager(XElement modelXml, string ScanManagerName);

        /// <summary>
        /// Methods to verify the content of the manifest including loading
        /// all the image names into the device definitions.
        /// </summary>
        /// <param name="output">Any issues will go to this string</param>
        bool Verify(StringBuilder output);

        /// <summary>
        /// Driver element by name; false when no driver with that name exists.
        /// </summary>
        bool TryGetDriver(string name, out XElement value);

        /// <summary>
        /// Apps the manifest asks to sideload, with their certificate and minimum build.
        /// </summary>
        IEnumerable<ISideloadApp> GetSideloadApps();
    }
}
