/*
 * Loads a printer manifest XML document and answers queries against it. The manifest can be
 * downloaded into a temp folder, read from an _Artifacts folder beside the assembly, or fetched
 * from a URL given by an environment variable. The queries cover model lookup by sysObjectId,
 * model name, USB PnP id, hardware ids or print queue, plus download URLs, images, PDLs, scan
 * managers, passthrough lists and sideload apps. InitializePrinterDefinitions, InitializeFromFile
 * or InitializeFromXml must run first, because nearly every other method dereferences
 * printerManifestXML. Download URLs come from picking a driver element for the current
 * architecture and resolving its value against a base directory chosen by its "from" attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Win32;
using SmartStartInterfaces;
using Obrefen.Telemetry;
using VersionAndDate;

namespace MeldeBex.Model
{
    /// <summary>
    /// Holds one manifest document at a time. The Initialize methods replace the document, and so
    /// does the Xml setter, which replaces it without re-reading version data.
    /// </summary>
    public class ManifestSvc : IManifestSvc
    {
        #region Fields

        /// <summary>
        /// Read from the first ManifestVersion element anywhere in the document by
        /// InitializeFromXml. It is null when the manifest has no such element.
        /// </summary>
        public string ManifestVersion { get; private set; }
        /// <summary>
        /// Holds the URL or local file path the last manifest was taken from. It is set by
        /// InitializePrinterDefinitions and is reported with the loaded manifest.
        /// </summary>
        public string ManifestSource { get; set; }
        /// <summary>
        /// Fixed root of the download location. InitializePrinterDefinitions appends the product
        /// name followed by "Manifest.xml" to build the manifest URL when no override is given.
        /// </summary>
        public string RootManifestFolder { get; } = "http://downloads.example/pub/drivers/V4INSTALLER/drivers/win81/en/";
        private string BaseDirV3 { get; set; }
        private string BaseDirV4 { get; set; }
        private string AltDownloadPrefixV3 { get; set; }
        private string AltDownloadPrefixV4 { get; set; }
        /// <summary>
        /// The loaded manifest. It stays null until one of the Initialize methods or the Xml setter
        /// assigns it, and most queries below throw while it is null.
        /// </summary>
        private XDocument printerManifestXML;
        /// <summary>
        /// CommonDataDirectory followed by \temp\. InitializePrinterDefinitions creates this folder
        /// when it is missing, and downloaded manifests are saved here.
        /// </summary>
        private string _pathToTempFolder;
        /// <summary>
        /// Folder the manifest file is finally read from. It is the _Artifacts folder beside the
        /// assembly when that folder exists, and otherwise the temp folder.
        /// </summary>
        private string _pathToTestManifestFolder;

        private IOperatingSystem _os;
        private IServices _svc;


        /// <summary>
        /// Resolved with an "as" cast, so it is null when the service provider has no ILogEvent
        /// registered.
        /// </summary>
        private ILogEvent log;
        #endregion

        /// <summary>
        /// Name of the attribute on driver and desktop elements that chooses which base directory
        /// their relative path is resolved against.
        /// </summary>
        private const string fromAttribute = "from";
        /// <summary>
        /// Value of the "from" attribute that switches the lookup to the AltBaseDir variant of the
        /// base directory.
        /// </summary>
        private const string altValue = "altbasedir";
        private const string normalBaseDir = "BaseDir";
        private const string altBaseDir = "AltBaseDir";

        /// <summary>
        /// Built and sorted on the first call to GetPassthroughRecommendedPatternList, then reused.
        /// Loading a new manifest does not rebuild it.
        /// </summary>
        private List<string> passthroughPatternList;
        /// <summary>
        /// Built and sorted on the first call to GetPassthroughRecommendedAppList, then reused on
        /// later calls even after another manifest is loaded.
        /// </summary>
        private List<string> passthroughList;

        public ManifestSvc(IServiceProvider sp, IServices svc)
        {
            // OperatingSystem is cached separately, but several methods below reach it again
            // through _svc; both references point at the same service.
            _svc = svc;
            _os = svc.OperatingSystem;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
        }

        /// <summary>
        /// Finds the manifest, downloads it when needed, parses it through InitializeFromFile, and
        /// returns a result whose DebugText marks a non-standard source. Every exception is logged
        /// and turned into FailedToLoadManifest, so the caller only ever sees a result object.
        /// </summary>
        public IManifestResult InitializePrinterDefinitions(INetworkSvc network)
        {
            try
            {
                _pathToTempFolder = _os.CommonDataDirectory + @"\temp\";
                log.LogEvent($"InitializePrinterDefinitions, _pathToTempFolder={_pathToTempFolder}");
                // The temp folder must exist before LoadFileFromUri writes the downloaded manifest
                // into it.
                if (!Directory.Exists(_pathToTempFolder))
                {
                    Directory.CreateDirectory(_pathToTempFolder);
                }

                string curDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                log.LogEvent("Directory=" + curDirectory);
                // A local _Artifacts folder next to the running assembly takes priority. When it
                // exists, the manifest is read from there and no download is attempted.
                _pathToTestManifestFolder = curDirectory + @"\_Artifacts\";
                string debugText = "";
                if (!Directory.Exists(_pathToTestManifestFolder))
                {
                    _pathToTestManifestFolder = _pathToTempFolder;
                    string url;

                    // A non-empty _MANIFEST environment value replaces the default URL. The ">"
                    // prefix set below later marks the result's DebugText as coming from that
                    // override.
                    string testingManifest = _os.Environmental("_MANIFEST");
                    if (string.IsNullOrEmpty(testingManifest))
                    {
                        url = GetRootManifestFolderForDownloadFromObrefenDotCom() + _os.PRODUCT_NAME + "Manifest.xml";
                    }
                    else
                    {
                        debugText = ">";
                        ManifestSource = testingManifest;
                        url = testingManifest;
                    }

                    // Both branches end here, so ManifestSource always holds the URL that was
                    // actually requested, replacing the value assigned in the override branch.
                    ManifestSource = url;
                    // Saves the download as the product name plus "Manifest.xml" in the temp
                    // folder. For a product named "X" the file is "XManifest.xml". A failed
                    // download returns FailedToLoadManifest without touching the current document.
                    if (!network.LoadFileFromUri(url, _pathToTestManifestFolder + _os.PRODUCT_NAME + "Manifest.xml"))
                    {
                        return new ManifestResult { Result = ManifestSuccess.FailedToLoadManifest };
                    }
                }
                else
                {
                    // The "_" prefix marks a manifest taken from the local _Artifacts folder.
                    debugText = "_";
                    ManifestSource = _pathToTestManifestFolder + _os.PRODUCT_NAME + "Manifest.xml";
                }

                // The cast holds because InitializeFromXml only ever creates ManifestResult
                // instances.
                ManifestResult success = (ManifestResult)InitializeFromFile(_pathToTestManifestFolder + _os.PRODUCT_NAME
                    + "Manifest.xml");
                // Any status other than Success is returned as is when xTelemetryMode is unset or
                // "prod". That includes NewSoftwareAvailable and OlderSoftwareAvailable. Other
                // telemetry modes fall through, so a debug prefix can still be attached to those
                // statuses.
                if (success.Result != ManifestSuccess.Success)
                {
                    string telemetryMode = System.Environment.GetEnvironmentVariable("xTelemetryMode")?.ToLower();
                    if (telemetryMode == null || telemetryMode == "prod")
                        return success;
                }
                // debugText is only set for the override or artifacts paths. It is combined with
                // the manifest description, so a description "Test" from the override becomes
                // ">Test".
                if (!string.IsNullOrEmpty(debugText))
                {
                    success.DebugText = debugText + ManifestDescription();
                }

                return success;
            }
            catch (Exception e)
            {
                // Catches failures from directory creation, downloading, XML parsing and version
                // parsing alike, and logs only the exception type name and message.
                log.LogEvent(e.GetType().Name + ": " + e.Message);
                return new ManifestResult { Result = ManifestSuccess.FailedToLoadManifest };
            }
        }

        /// <summary>
        /// Setting this property swaps the document without running InitializeFromXml.
        /// ManifestVersion, MarketingTemplate and the telemetry context keep their old values.
        /// </summary>
        public XDocument Xml
        {
            get
            {
                return printerManifestXML;
            }

            set
            {
                printerManifestXML = value;
            }
        }

        public IManifestResult InitializeFromFile(string sFileName)
        {
            // XDocument.Load throws on a missing or malformed file. Only
            // InitializePrinterDefinitions catches that exception.
            return InitializeFromXml(XDocument.Load(sFileName));
        }
        /// <summary>
        /// Stores the document, then reads version metadata and compares the manifest's
        /// CurrentSmartStartVersion with this application's version to choose the result status.
        /// </summary>
        public IManifestResult InitializeFromXml(XDocument xml)
        {
            printerManifestXML = xml;
            // Telemetry drops or samples events by the manifest's <Telemetry> policy from now on.
            _svc.Telemetry.Context = printerManifestXML?.Root;
            // The "//" prefix searches the whole document, and the first matching element in
            // document order wins.
            ManifestVersion = printerManifestXML.XPathSelectElement("//ManifestVersion")?.Value;
            MarketingTemplate = printerManifestXML.XPathSelectElement("//eConcierge")?.Attribute("uri")?.Value;

            string description = printerManifestXML.XPathSelectElement("//ManifestDescription")?.Value;
            string created = printerManifestXML.XPathSelectElement("//ManifestCreated")?.Value;

            log.LogEvent(VersionAndDate.VersionAndDate.XABOUT_BOX_VERSION_WO_DATE_STRING + " " + DateTime.Now.ToShortDateString()
                + " Loaded Manifest:" + created + ":" + ManifestVersion + "->" + description, true);

            // The Version constructor throws on a malformed string, both here and for the manifest
            // value read below.
            Version version = new Version(VersionAndDate.VersionAndDate.XABOUT_BOX_VERSION_WO_DATE_STRING);
            string CurrentSmartStartVersion = printerManifestXML.XPathSelectElement("//CurrentSmartStartVersion")?.Value;

            ManifestSuccess warning = ManifestSuccess.Success;
            // A missing element leaves the status at Success. With the app at 2.1.0 and the
            // manifest at 2.2.0, NewSoftwareAvailable is returned. With the app at 2.3.0 and the
            // manifest at 2.2.0, OlderSoftwareAvailable is returned. Equal versions give Success.
            if (CurrentSmartStartVersion != null)
            {
                Version msiVersion = new Version(CurrentSmartStartVersion);
                if (version < msiVersion)
                {
                    return new ManifestResult { Result = ManifestSuccess.NewSoftwareAvailable };
                }
                else if (version > msiVersion)
                {
                    warning = ManifestSuccess.OlderSoftwareAvailable;
                }
            }

            return new ManifestResult { Result = warning };
        }
        public string ManifestDescription()
        {
            // Returns an empty string rather than null when the element is absent, so callers can
            // concatenate the result directly.
            return printerManifestXML.XPathSelectElement("//ManifestDescription")?.Value ?? "";
        }

        public XElement GetProductDefinitionFromModelDefinition(XElement modelDef)
        {
            // Descendants searches every depth, so a Product matches when the model's Name value
            // appears anywhere beneath it. The first such Product in document order is returned,
            // or null when none matches. The model must have a Name child.
            return printerManifestXML.Descendants("Product").Where(a => a.Descendants("Name").Where(b => b.Value == modelDef.Element("Name").Value).Count() > 0).FirstOrDefault();
        }

        public string GetDesktopUrl()
        {
            // When no desktop node suits this OS, GetDesktopNode returns null and the attribute
            // read below throws NullReferenceException.
            XElement desktopElement = GetDesktopNode();

            XAttribute fromURI = desktopElement.Attribute(fromAttribute);
            string downloadFolder;
            // Without a "from" attribute, BaseDirV4 is used, with BaseDir as the fallback. With
            // from="altbasedir", AltBaseDirV4 is used. Any other value names a BaseDir, so
            // from="beta" reads //BaseDir[@Name='beta'].
            if (fromURI == null)
            {
                downloadFolder = printerManifestXML.XPathSelectElement("//BaseDirV4")?.Value ?? printerManifestXML.XPathSelectElement("//BaseDir")?.Value;
            }
            else if (fromURI.Value == altValue)
            {
                downloadFolder = printerManifestXML.XPathSelectElement("//AltBaseDirV4")?.Value;
            }
            else
            {
                downloadFolder = printerManifestXML.XPathSelectElement("//BaseDir[@Name='" + fromURI.Value + "']")
                    ?.Value ?? "";
            }

            // A missing base directory becomes an empty string, so AbsoluteUri always receives a
            // non-null base.
            if (string.IsNullOrEmpty(downloadFolder))
            {
                downloadFolder = ""; // prevent NULLEXCEPTION
            }

            return OperatingSystemSvc.AbsoluteUri(desktopElement.Value, downloadFolder);
        }

        /// <summary>
        /// The driver element's own local name is used as the base directory suffix. A &lt;V4&gt;
        /// element therefore resolves against //BaseDirV4, or against //AltBaseDirV4 when its
        /// "from" attribute selects the alternate.
        /// </summary>
        public string GetDriverUrl(XElement element)
        {
            XElement element64 = element.Element("x64Driver");
            XElement element32 = element.Element("x86Driver");
            XElement elementArm64 = element.Element("Arm64Driver");
            return GetUrl(element64, element32, elementArm64, element.Name.LocalName);
        }

        /// <summary>
        /// Picks the ARM64 element on ARM64 devices, the x64 element on other 64-bit systems, and
        /// the x86 element otherwise. It then resolves that element's value with the same three-way
        /// "from" rule as GetDesktopUrl.
        /// </summary>
        private string GetUrl(XElement element64, XElement element32, XElement elementarm64, string baseDirType)
        {
            XElement element;
            if (_svc.Env.IsArm64Device())
            {
                element = elementarm64;
            }
            else
            {
                if (_svc.OperatingSystem.Is64BitOS())
                {
                    element = element64;
                }
                else
                {
                    element = element32;
                }
            }

            // Returns null when the manifest has no driver for this architecture, even if the
            // other architectures are present.
            if (element == null)
            {
                return null;
            }

            XAttribute fromURI = element.Attribute(fromAttribute);
            string downloadFolder;
            if (fromURI == null)
            {
                // For baseDirType "Scan" this reads //BaseDirScan and falls back to //BaseDir when
                // that element is missing.
                downloadFolder = printerManifestXML.XPathSelectElement("//BaseDir" + baseDirType)?.Value ?? printerManifestXML.XPathSelectElement("//BaseDir")?.Value;
            }
            else if (fromURI.Value == altValue)
            {
                downloadFolder = printerManifestXML.XPathSelectElement("//AltBaseDir" + baseDirType)?.Value;
            }
            else
            {
                downloadFolder = printerManifestXML.XPathSelectElement("//BaseDir[@Name='" + fromURI.Value + "']")
                    ?.Value ?? "";
            }

            if (string.IsNullOrEmpty(downloadFolder))
            {
                downloadFolder = ""; // prevent NULLEXCEPTION
            }

            return OperatingSystemSvc.AbsoluteUri(element.Value, downloadFolder);
        }

        /// <summary>
        /// Returns the correct Desktop Application node based on OS & OS Version
        /// </summary>
        private XElement GetDesktopNode()
        {
            IEnumerable<XElement> desktopAppList;
            // Only bitness chooses the list here. ARM64 devices take the 64-bit list when
            // Is64BitOS reports true.
            if (_svc.OperatingSystem.Is64BitOS())
            {
                desktopAppList = printerManifestXML.XPathSelectElements("//DesktopApplication64");
            }
            else
            {
                desktopAppList = printerManifestXML.XPathSelectElements("//DesktopApplication32");
            }
            // Entries are tried in document order and the first fit wins. An entry without ostype
            // is accepted at once, so it shadows any conditional entries placed after it. A min
            // attribute is compared as an integer build number: min="22000" passes on build 22621.
            // int.Parse throws on non-numeric values.
            foreach (XElement desktopApp in desktopAppList)
            {
                XAttribute ostype = desktopApp.Attribute("ostype");
                if (ostype == null)
                {
                    return desktopApp;
                }
                else
                {
                    string osType = ostype.Value;
                    if (_svc.Env.GetCurrentOSType() == _svc.Env.MapOsType(osType))
                    {
                        XAttribute min = desktopApp.Attribute("min");
                        if (min == null)
                        {
                            return desktopApp;
                        }
                        else if (int.Parse(_svc.Env.GetCurrentOSBuild()) >= int.Parse(min?.Value))
                        {
                            return desktopApp;
                        }
                    }
                }
            }

            // Returns null when no entry fits the current OS type and build.
            return null;
        }

        public string GetDesktopVersion()
        {
            XElement desktopNode = GetDesktopNode();
            string versionNode = _svc.OperatingSystem.Is32BitOS() ? "//DesktopApplicationVersion32" : "//DesktopApplicationVersion64";
            var version = desktopNode?.Attribute("version")?.Value ?? printerManifestXML.XPathSelectElement(versionNode)?.Value;
            if (version == null) version = "0.0.0.0";
            return version;
        }

        public IEnumerable<string> GetPassthroughRecommendedAppList()
        {
            // Built once from the Name attribute of every PassthroughSoftware/Application element
            // and sorted with the default string comparer. An Application element without a Name
            // attribute throws here.
            if (passthroughList == null)
            {
                passthroughList = new List<string>();

                foreach (var node in printerManifestXML.XPathSelectElements("//PassthroughSoftware/Application"))
                {
                    passthroughList.Add(node.Attribute("Name").Value);
                }

                passthroughList.Sort();
            }

            return passthroughList;
        }

        public IEnumerable<string> GetPassthroughRecommendedPatternList()
        {
            // Filled from the Pattern attributes of the same Application elements, but sorted on
            // its own. Position i in this list therefore need not match position i in the name
            // list.
            if (passthroughPatternList == null)
            {
                passthroughPatternList = new List<string>();

                foreach (var node in printerManifestXML.XPathSelectElements("//PassthroughSoftware/Application"))
                {
                    passthroughPatternList.Add(node.Attribute("Pattern").Value);
                }

                passthroughPatternList.Sort();
            }

            return passthroughPatternList;
        }

        /// <summary>
        /// Get USB PnPId from manifest for preloaded printers
        /// </summary>
        /// <param name="modelDef"></param>
        /// <returns></returns>
        public string GetPnpId(XElement modelDef)
        {
            return modelDef.Element("USBPnpId")?.Value;
        }

        public string GetLargeImageFromModelDefinition(string sysObjectId, string modelName)
        {
            string image;
            // The model definition is found by sysObjectId first and then by model name. The
            // model's own GraphicLarge is preferred over the one on its Product.
            XElement devicedefinition = GetPrinterDefinitionForModel(sysObjectId, modelName);
            if (devicedefinition == null)
                return null;
            if (devicedefinition.Element("GraphicLarge") != null)
                image = devicedefinition.Element("GraphicLarge").Value;
            else
                image = GetProductDefinitionFromModelDefinition(devicedefinition).Element("GraphicLarge")?.Value;

            var altGraphicsDir = GetProductGraphicDirForDownloading();
            // A leading "./" or ".\" in BaseDirGraphics makes the graphics folder relative to the
            // application base directory. Replace substitutes every occurrence, so "./img/"
            // becomes the base directory followed by "img/".
            if (altGraphicsDir.StartsWith("./"))
                altGraphicsDir = altGraphicsDir.Replace("./", AppDomain.CurrentDomain.BaseDirectory);
            if (altGraphicsDir.StartsWith(".\\"))
                altGraphicsDir = altGraphicsDir.Replace(".\\", AppDomain.CurrentDomain.BaseDirectory);
            return OperatingSystemSvc.AbsoluteUri(image, altGraphicsDir);
        }
        public string GetSmallImageFromModelDefinition(string sysObjectId, string modelName)
        {
            string image;
            // Same lookup as the large image but for GraphicSmall: the model definition first,
            // then the Product's value, against the same expanded graphics folder.
            XElement devicedefinition = GetPrinterDefinitionForModel(sysObjectId, modelName);
            if (devicedefinition == null)
                return null;
            if (devicedefinition.Element("GraphicSmall") != null)
                image = devicedefinition.Element("GraphicSmall").Value;
            else
                image = GetProductDefinitionFromModelDefinition(devicedefinition).Element("GraphicSmall")?.Value;
            var altGraphicsDir = GetProductGraphicDirForDownloading();
            if (altGraphicsDir.StartsWith("./"))
                altGraphicsDir = altGraphicsDir.Replace("./", AppDomain.CurrentDomain.BaseDirectory);
            if (altGraphicsDir.StartsWith(".\\"))
                altGraphicsDir = altGraphicsDir.Replace(".\\", AppDomain.CurrentDomain.BaseDirectory);
            return OperatingSystemSvc.AbsoluteUri(image, altGraphicsDir);
        }

        public IEnumerable<PDL> GetPdlsSupportedByModel(XElement modelInfo)
        {
            // Collects every DriverPdl descendant that parses as a PDL enum value, in document
            // order. Unknown names are skipped, and a PDL listed under both V3 and V4 drivers
            // appears twice.
            List<PDL> pdls = new List<PDL>();

            foreach (XElement element in modelInfo.Descendants("DriverPdl"))
            {
                PDL pdl;
                if (element != null && Enum.TryParse(element.Value, out pdl))
                {
                    pdls.Add(pdl);
                }
            }

            return pdls;
        }

        /// <summary>
        /// Gets the recommended pdl associated with the printer.  
        /// Order: model,
        /// Product, Default V4
        /// </summary>
        public string GetRecommendedPdlFromModelDefinition(XElement modelDef)
        {
            // On the model, RecommendedPdlForModel is checked before RecommendedPdl. The Product's
            // RecommendedPdl comes next, then the default "PCL6".
            return modelDef.Element("RecommendedPdlForModel")?.Value ?? modelDef.Element("RecommendedPdl")?.Value ??
                GetProductDefinitionFromModelDefinition(modelDef)?.Element("RecommendedPdl")?.Value ?? "PCL6";
        }

        /// <summary>
        /// Gets the recommended platform version associated with the printer.  
        /// Order: model,
        /// Product, V4
        /// </summary>
        public string GetRecommendedPlatformVersionFromModelDefinition(XElement modelDef)
        {
            // Falls back from the model to its Product, and then to "V4" when neither names a
            // platform.
            return modelDef.Element("RecommendedPlatform")?.Value ??
                GetProductDefinitionFromModelDefinition(modelDef)?.Element("RecommendedPlatform")?.Value ?? "V4";
        }

        public string GetProductGraphicDirForDownloading()
        {
            // BaseDirGraphics must be a direct child of the root, unlike the "//" lookups
            // elsewhere. A missing element throws. Surrounding whitespace is trimmed before
            // callers prepend it to image names.
            return printerManifestXML.Root.Element("BaseDirGraphics").Value.Trim();

        }

        public string SmartStartDownloadUrl
        {
            get
            {
                // Returns null when no manifest is loaded or when the root has no
                // SmartStartDownload child.
                return printerManifestXML?.Root.Element("SmartStartDownload")?.Value;
            }
        }

        /// <summary>
        /// Taken from the uri attribute of the first eConcierge element when the manifest is loaded
        /// through InitializeFromXml.
        /// </summary>
        public string MarketingTemplate { get; private set; }

        #region Scan Managers

        //this returns the manager required by name
        public IScanManagerInfo GetScanManager(string name)
        {
            // The XPath matches the Name attribute with the exact case given. The Version element
            // and all five driver and ConnectScan child elements must be present, or the property
            // reads below throw.
            var info = printerManifestXML.XPathSelectElement($"//ScanManagers/ScanManager[@Name='{name}']");
            if (info == null)
            {
                return null;
            }
            return new ScanManagerInfo
            {
                Name = name,
                VersionRequired = new Version(info.Element("Version").Value),
                X86Driver = info.Element("x86Driver").Value,
                X64Driver = info.Element("x64Driver").Value,
                ConnectScanKey = info.Element("ConnectScanKey").Value,
                ConnectScanAddArguments = info.Element("ConnectScanAddArguments").Value,
                ConnectScanQueryArguments = info.Element("ConnectScanQueryArguments").Value
            };
        }

        public string ScanManagerName(XElement scanManager)
        {
            // Lowercased so the result compares directly with the lowercased text that
            // SupportsManager builds from a model definition.
            return scanManager.Attribute("Name")?.Value?.ToLower();
        }

        /// <summary>
        /// Plain data holder returned by GetScanManager. All of its values are copied from one
        /// ScanManager element.
        /// </summary>
        private class ScanManagerInfo : IScanManagerInfo
        {
            public string Name { get; set; }
            public string ConnectScanQueryArguments { get; set; }
            public string ConnectScanAddArguments { get; set; }
            public Version VersionRequired { get; set; }
            public string ConnectScanKey { get; set; }
            public string X86Driver { get; set; }
            public string X64Driver { get; set; }
        }

        /// <summary>
        /// Combines the manifest's required version with what the registry reports as installed.
        /// Source keeps the ScanManager element it was built from.
        /// </summary>
        public class ScannerInfo : IScannerInfo
        {
            public string Name { get; set; }
            public Version VersionInstalled { get; set; }
            public Version VersionRequired { get; set; }
            public string Executable { get; set; }
            public bool IsInstalled { get; set; }
            public XElement Source { get; set; }
        }


        public bool SupportsScan(XElement modelXml)
        {
            //check if any managers in the manifest are in modelXml
            foreach (var manager in printerManifestXML.XPathSelectElements("//ScanManagers/ScanManager"))
            {
                // The manager name is lowercased here and the model text is lowercased in
                // SupportsManager, so the match ignores case on both sides.
                var name = manager.Attribute("Name")?.Value?.ToLower();
                if (SupportsManager(modelXml, name))
                {
                    return true;
                }
            }
            return false;
        }

        public XElement GetModelDefinitionByHardwareIds(string[] hardwareIds)
        {
            foreach (string hardwareId in hardwareIds)
            {
                // Only the text after the last backslash is compared, lowercased, so
                // "USBPRINT\Vendor1234" is looked up as "vendor1234". The ids are tried in order
                // and the first one with a matching model wins.
                string pnpID = hardwareId.Split('\\').Last().ToLower();
                log.LogEvent("checking pnpID=" + pnpID);
                // Compares each Model/USBPnpId case-insensitively and returns the enclosing Model
                // element.
                XElement modelDef = printerManifestXML.XPathSelectElements("//Model/USBPnpId")
                    .Where(p => p.Value.ToLower() == pnpID)
                    .Select(p => p.Parent)
                    .FirstOrDefault();
                if (modelDef != null)
                {
                    return modelDef;
                }
            }
            return null;
        }

        public XElement GetModelDefinitionByUsbPnpId(string pnpid)
        {
            // A null pnpid stays null, no USBPnpId value equals it, and the method returns null.
            pnpid = pnpid?.ToLower();
            return printerManifestXML.XPathSelectElements("//Model/USBPnpId")
                .Where(p => p.Value.ToLower() == pnpid)
                .Select(p => p.Parent)
                .FirstOrDefault();
        }

        public string GetNameFromModelDefinition(XElement modelXml)
        {
            if (modelXml == null)
            {
                return null;
            }
            // Returns only the model's direct Name child, or null when the model is null or has no
            // Name.
            return modelXml.XPathSelectElement("./Name")?.Value;
        }

        public string GetSysObjectIdsFromModelDefinition(XElement modelXml)
        {
            if (modelXml == null)
            {
                return null;
            }
            // Returns only the first string under SysObjectIds, even when the model lists several
            // ids.
            return modelXml.XPathSelectElement("./SysObjectIds/string")?.Value;
        }

        /// <summary>
        /// Returns information on the given scan manager. Not the info on the specific serial number.
        /// </summary>
        /// <param name="ScanManagerName"></param>
        public IScannerInfo GetScannerInfo(string ScanManagerName, XElement scanManager)
        {
            // Version is read from the manager element. ConnectScanKey has the form
            // "HKLM\Software\Path": it is split at the first backslash into the hive and the
            // subkey path.
            var info = new ScannerInfo
            {
                Source = scanManager,
                Name = ScanManagerName,
                VersionRequired = new Version(scanManager.XPathSelectElement(".//Version")?.Value)
            };
            string keyName = scanManager.XPathSelectElement(".//ConnectScanKey")?.Value;
            int index = keyName.IndexOf(@"\");
            string hive = keyName.Substring(0, index);
            keyName = keyName.Substring(index + 1);
            RegistryKey view;
            // Only HKLM and HKCU are recognised, and any other hive makes the method return null.
            // The 64-bit or 32-bit registry view follows Is64BitOS.
            switch (hive)
            {
                case "HKLM":
                    view = _svc.OperatingSystem.Is64BitOS() ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    break;
                case "HKCU":
                    view = _svc.OperatingSystem.Is64BitOS() ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64) : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    break;
                default:
                    return null;
            }
            using RegistryKey infoKey = view.OpenSubKey(keyName);
            if (infoKey == null)
            {
                // A missing key, a missing Version value, or any failure while reading the values
                // leaves IsInstalled false.
                info.IsInstalled = false;
            }
            else
            {
                object versionObj = infoKey.GetValue("Version");
                if (versionObj == null)
                {
                    info.IsInstalled = false;
                }
                else
                {
                    try
                    {
                        info.VersionInstalled = new Version(versionObj.ToString());
                        // The cast needs the "installed" value to be stored as a DWORD. A missing
                        // or differently typed value throws, and the catch below then sets
                        // IsInstalled false with VersionInstalled already filled in.
                        info.IsInstalled = (int)infoKey.GetValue("installed") == 1;
                        info.Executable = infoKey.GetValue("ConnectScanExecutable")?.ToString();
                    }
                    catch (Exception ex)
                    {
                        log.LogEvent(ex.Message, true);
                        info.IsInstalled = false;
                    }
                }
            }

            return info;
        }

        public IEnumerable<IScannerInfo> ScanManagersSupported(XElement modelXml)
        {
            // Returns scanner information for every manifest ScanManager whose name equals the
            // model's ScanManager text, in manifest order.
            var managers = new List<IScannerInfo>();
            foreach (var manager in printerManifestXML.XPathSelectElements("//ScanManagers/ScanManager"))
            {
                var name = manager.Attribute("Name")?.Value?.ToLower();
                if (SupportsManager(modelXml, name))
                {
                    managers.Add(GetScannerInfo(name, manager));
                }
            }
            return managers;
        }

        public bool ScanToAvailable(IPrinterItem item)
        {
            var modelXml = GetPrinterDefinitionForModel(item);
            // Returns true only when the model's ScanTo text is "true" in any case. If no model
            // definition is found, modelXml is null and this line throws.
            return modelXml.Element("ScanTo")?.Value.ToLower() == "true";
        }

        public string ScanDriverDownloadUrl(IPrinterItem item)
        {
            var modelXml = GetPrinterDefinitionForModel(item);
            // The first supported manager wins. Its driver URL is resolved against BaseDirScan, or
            // AltBaseDirScan when its "from" attribute selects the alternate.
            foreach (var manager in printerManifestXML.XPathSelectElements("//ScanManagers/ScanManager"))
            {
                var name = manager.Attribute("Name")?.Value?.ToLower();
                if (SupportsManager(modelXml, name))
                {
                    XElement x64Driver = manager.XPathSelectElement(".//x64Driver");
                    XElement x86Driver = manager.XPathSelectElement(".//x86Driver");
                    XElement arm64Driver = manager.XPathSelectElement(".//Arm64Driver");
                    return GetUrl(x64Driver, x86Driver, arm64Driver, "Scan");
                }
            }
            return null;
        }

        public string ScanDriverInstallExecutable(IPrinterItem item)
        {
            var modelXml = GetPrinterDefinitionForModel(item);
            foreach (var manager in printerManifestXML.XPathSelectElements("//ScanManagers/ScanManager"))
            {
                var name = manager.Attribute("Name")?.Value?.ToLower();
                if (SupportsManager(modelXml, name))
                {
                    // The executable path comes from the ConnectScanExecutable registry value
                    // rather than from the manifest.
                    return GetScannerInfo(name, manager).Executable;
                }
            }
            return null;
        }

        public string ScanDriverInstallArguments(IPrinterItem item)
        {
            var modelXml = GetPrinterDefinitionForModel(item);
            foreach (var manager in printerManifestXML.XPathSelectElements("//ScanManagers/ScanManager"))
            {
                var name = manager.Attribute("Name")?.Value?.ToLower();
                if (SupportsManager(modelXml, name))
                {
                    // A missing ConnectScanAddArguments element becomes an empty string before its
                    // placeholders are substituted.
                    string args = manager.XPathSelectElement(".//ConnectScanAddArguments")?.Value ?? "";
                    return MapString(args, item);
                }
            }
            return null;
        }

        public string MapString(string src, IPrinterItem item)
        {
            string ipAddress = item.ManualAddress;
            if (string.IsNullOrEmpty(ipAddress))
                ipAddress = item.DnsAddress ?? item.IpAddress;

            return src?.Replace("{ip}", ipAddress).Replace("{win}", Environment.GetFolderPath(Environment.SpecialFolder.Windows));
        }

        public bool SupportsManager(XElement modelXml, string ScanManagerName)
        {
            // All child nodes of the model's ScanManager element are concatenated into one string
            // and lowercased, then compared exactly with the name. That name is expected to be
            // lowercase already, and a model without ScanManager returns false.
            var nodes = modelXml.Element("ScanManager")?.Nodes();
            if (nodes == null)
            {
                return false;
            }
            return string.Concat(nodes).ToLower() == ScanManagerName;
        }

        #endregion Scan Managers

        public string GetRootManifestFolderForDownloadFromObrefenDotCom()
        {
            // Returns the fixed RootManifestFolder.
            return RootManifestFolder;
        }

        public XElement GetDriverDownloadElementForModel(XElement modelDef, string sPdl, bool bIs32bit)
        {
            // Takes the first Driver under PrintDrivers whose DriverPdl equals sPdl exactly,
            // including case, and returns its x86 or x64 child. Returns null when no Driver
            // matches; a missing PrintDrivers element throws.
            var printDrivers = modelDef.Element("PrintDrivers").Descendants("Driver");
            foreach (XElement driver in printDrivers)
            {
                if (driver.Element("DriverPdl").Value == sPdl)
                {
                    return bIs32bit ? driver.Element("x86Driver") : driver.Element("x64Driver");
                }
            }

            return null;
        }

        // NOTE HORRIBLY SLOW.
        public bool CheckSupportedPrinterModels(string sysObjectId)
        {
            IEnumerable<string> supportedPrinters = GetSupportedSysObjectIds();
            foreach (string printerTypeId in supportedPrinters)
            {
                if (printerTypeId == sysObjectId)
                {
                    return true;
                }

                if (sysObjectId.StartsWith(printerTypeId))
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerable<IPrinterModel> GetPrinterModels(bool onlyV4 = false)
        {
            var models = new List<IPrinterModel>();
            foreach (XElement modelDeclaration in printerManifestXML.Descendants("Model"))
            {
                // With onlyV4 set, models whose Drivers element has no V4 child are skipped.
                if (onlyV4 && modelDeclaration.Element("Drivers").Elements("V4").Count() ==0)
                {
                    //This hack is to remove v3 only printers. They won't be supported because they don't have a USBPnpId
                    continue;
                }

                // On ARM64 devices, models without IPPQueueSupport set to true are skipped, which
                // matches the filter in GetPrinterDefinitionForModel.
                if (_svc.Env.IsArm64Device() && !CheckIfIPPQueueSupported(modelDeclaration))
                {
                    continue;
                }
                PrinterModel model = new PrinterModel(modelDeclaration);
                // Models whose parsed name is empty are left out of the result.
                if (!string.IsNullOrEmpty(model.Name))
                {
                    models.Add(model);
                }
            }
            return models;
        }

        public List<IDeviceData> GetPrinterModelList()
        {
            var models = new List<IDeviceData>();
            foreach (XElement model in printerManifestXML.Descendants("Model"))
            {
                var name = model.Element("Name")?.Value;
                if (!string.IsNullOrEmpty(name))
                {
                    // The image path is the trimmed BaseDirGraphics value plus the model's
                    // GraphicLarge, or the parent element's GraphicLarge when the model has none.
                    // A leading "./" is not expanded here, unlike the image getters.
                    var pd = new DeviceData { Model = name };
                    if (model.Element("GraphicLarge") != null)
                        pd.PrinterMimicFilename = GetProductGraphicDirForDownloading() + model.Element("GraphicLarge").Value;
                    else
                        pd.PrinterMimicFilename = GetProductGraphicDirForDownloading() + model.Parent.Element("GraphicLarge")?.Value;
                    models.Add(pd);
                }
            }
            return models;
        }

        public bool CheckIfIPPQueueSupported(XElement ModelInfo)
        {
            // Returns true only when the IPPQueueSupport child text is "true" in any case. A
            // missing element or any other text gives false.
            string IPPQueueSupported = ModelInfo.XPathSelectElement("./IPPQueueSupport")?.Value;
            if (IPPQueueSupported != null)
            {
                if (IPPQueueSupported.ToLower().Equals("true"))
                {
                    //printer supports IPP queues.
                    return true;
                }
            }
            return false;
        }

        public List<Tuple<string, string>> GetV3DriverNamesWithPdlInfo(XElement modelDef)
        {
            var names = new List<Tuple<string, string>>();
            foreach (XElement driver in modelDef.XPathSelectElements(".//Drivers/V3"))
            {
                // Each tuple is (lowercase pdl, driver name). A name containing " PCL" or " PS" is
                // split at its last space, so "Model 500 PCL6" gives ("pcl6", "Model 500"). Other
                // names keep their full text and take their pdl from DriverPdl.
                string name = driver.XPathSelectElement("./Name")?.Value;
                if (name.Contains(" PCL") || name.Contains(" PS"))
                {
                    int idx = name.LastIndexOf(" ");
                    names.Add(new Tuple<string, string>(name.Substring(idx + 1).ToLower(), name.Substring(0, idx)));
                }
                else
                {
                    string pdl = driver.XPathSelectElement("./DriverPdl")?.Value;
                    names.Add(new Tuple<string, string>(pdl.ToLower(), name));
                }
            }
            return names;
        }

        public List<String> GetAlternateDriverNames()
        {
            //<AlternateDriverNames>
            //  <Driver Name="xxx" Platform="V4" />
            //</AlternateDriverNames>
            var names = new List<string>();
            // With no manifest loaded this returns an empty list instead of throwing. Each Driver
            // element must have a Name attribute.
            if (printerManifestXML != null)
            {
                foreach (XElement alternate in printerManifestXML.XPathSelectElements("//AlternateDriverNames/Driver"))
                {
                    names.Add(alternate.Attribute("Name").Value);
                }
            }
            return names;
        }

        public List<XElement> GetPrinterModelDefinitionList()
        {
            // Returns every Model element at any depth, in document order.
            return printerManifestXML.Descendants("Model").ToList();
        }

        public XElement GetPrinterDefinitionForModel(IPrinterItem item)
        {
            return GetPrinterDefinitionForModel(item.SysObjectId, item.ModelName);
        }

        public XElement GetPrinterDefinitionForModel(string sysObjectId, string modelName)
        {
            // The sysObjectId is tried first and the model name only when that finds nothing. On
            // ARM64 devices a found model without IPP queue support is replaced by null, so
            // callers must handle null even for known models.
            XElement printerDef = GetPrinterDataBySysObjectId(sysObjectId);
            if (printerDef == null)
            {
                printerDef = GetModelDefinitionByModelName(modelName);
            }

            if (printerDef == null)
            {
                log.LogEvent("Unable to find PrinterDefinitionData for IPrinterItem " + modelName);
            }
            if (_svc.Env.IsArm64Device() && printerDef != null)
            {
                if (!CheckIfIPPQueueSupported(printerDef))
                {
                    printerDef = null;
                }
            }
            return printerDef;
        }


        #region Private Methods

        private List<string> GetSupportedSysObjectIds()
        {
            var printerIds = new List<string>();
            foreach (XElement child in printerManifestXML.Descendants("Model"))
            {
                // Collects the text of every child of each Model's SysObjectIds element. A Model
                // without SysObjectIds throws.
                foreach (XElement sysObj in child.Element("SysObjectIds").Elements())
                {
                    printerIds.Add(sysObj.Value);
                }
            }

            return printerIds;
        }

        public XElement GetModelDefinitionByDriverName(string driverName)
        {
            if (string.IsNullOrEmpty(driverName))
            {
                return null;
            }

            // Models are tried in document order, and the first whose name is contained in
            // driverName wins. With "Model 50" listed before "Model 500", the driver "Model 500
            // PCL6" resolves to "Model 50". The Model element is then looked up again by its exact
            // Name.
            foreach (var model in GetPrinterModelList())
            {
                if (driverName.Contains(model.Model))
                {
                    return printerManifestXML.Descendants("Model").Where(a => a.Element("Name").Value == model.Model).FirstOrDefault();
                }
            }

            return null;
        }

        public XElement GetModelDefinitionByQueueName(string queueName)
        {
            if (string.IsNullOrEmpty(queueName))
            {
                return null;
            }
            // Reads the HardwareID stored for the queue under the Print\Printers registry key on
            // the local machine, and returns null when the value is missing or empty.
            string queueData = _svc.OperatingSystem.GetRegistryMachine($"SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\{queueName}\\PnpData", "HardwareID") as string;
            if (string.IsNullOrEmpty(queueData))
            {
                return null;
            }

            string wsdprint = "wsdprint\\";
            // Only WSD queues resolve. The prefix check is case-sensitive, and stripping it turns
            // "wsdprint\abc123" into "abc123" for the USB PnP id lookup. Other hardware ids return
            // null.
            if (queueData.StartsWith(wsdprint))
            {
                //removing because if we don't, then we won't find it because the Model/USBPnpId doesn't have it.
                queueData = queueData.Substring(wsdprint.Length);
                return GetModelDefinitionByUsbPnpId(queueData);
            }
            return null;

        }

        public XElement GetModelDefinitionByModelName(string printerModelName)
        {
            if (string.IsNullOrEmpty(printerModelName))
            {
                return null;
            }
            var models = GetPrinterModelList();
            // An exact match on any model is preferred before any partial match is considered.
            foreach (var model in models)
            {
                if (printerModelName.Equals(model.Model))
                {
                    return printerManifestXML.Descendants("Model").Where(a => a.Element("Name").Value == model.Model).FirstOrDefault();
                }
            }
            //there is a third option, a partial match. We need to compare with our manufacturers model names, 
            //see if our model string is contained fully
            foreach (var model in models)
                if (printerModelName.Contains(model.Model) || model.Model.Contains(printerModelName))
                {
                    return printerManifestXML.Descendants("Model").Where(a => a.Element("Name").Value == model.Model).FirstOrDefault();
                }
            return null;
        }

        private XElement GetPrinterDataBySysObjectId(string printersSysObjectId)
        {
            if (string.IsNullOrEmpty(printersSysObjectId))
            {
                return null;
            }

            foreach (XElement modelDeclaration in printerManifestXML.Descendants("Model"))
            {
                foreach (XElement sysObj in modelDeclaration.Element("SysObjectIds").Elements())
                {
                    bool match = true;
                    string[] supportedIdParts = sysObj.Value.Split('.');
                    string[] foundIdParts = printersSysObjectId.Split('.');
                    // An id shorter than the supported id as a string is rejected before any parts
                    // are compared.
                    if (printersSysObjectId.Length >= sysObj.Value.Length)
                    {
                        for (int i = 0; i < supportedIdParts.Length; i++)
                            if (i >= foundIdParts.Length || supportedIdParts[i] != foundIdParts[i])
                            {
                                match = false;
                                break;
                            }
                    }
                    else
                    {
                        match = false;
                    }
                    if (match)
                    {
                        return modelDeclaration;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sends a HEAD request for each URL built by plain concatenation of a base directory and a
        /// relative path, ignoring "from" attributes. Failures are appended to output. The &amp;=
        /// operator evaluates every check, so all failures are reported, not just the first.
        /// </summary>
        public bool Verify(StringBuilder output)
        {
            var success = true;
            var baseDirScan = printerManifestXML.XPathSelectElement("//BaseDirScan")?.Value ?? "";
            var baseDirV4 = printerManifestXML.XPathSelectElement("//BaseDirV4")?.Value ?? "";
            var baseDirV3 = printerManifestXML.XPathSelectElement("//BaseDirV3")?.Value ?? "";
            var baseDirGraphics = printerManifestXML.XPathSelectElement("//BaseDirGraphics")?.Value ?? "";

            // Only the first DesktopApplication32 and DesktopApplication64 elements are checked,
            // both against BaseDirV4.
            success &= UrlGood(baseDirV4 + printerManifestXML.XPathSelectElement("//DesktopApplication32")?.Value, output, "32 bit desktop");
            success &= UrlGood(baseDirV4 + printerManifestXML.XPathSelectElement("//DesktopApplication64")?.Value, output, "64 bit desktop");
            foreach (var scanManager in printerManifestXML.XPathSelectElements("//ScanManagers/ScanManager"))
            {
                // Each scan manager's driver paths are checked against BaseDirScan.
                success &= UrlGood(baseDirScan + scanManager.XPathSelectElement(".//x64Driver")?.Value, output, "64 bit scan driver");
                success &= UrlGood(baseDirScan + scanManager.XPathSelectElement(".//x86Driver")?.Value, output, "32 bit scan driver");
            }
            // Only models at the Products/Product/Model path are checked. A missing driver or
            // image element leaves just the base directory as the URL, and that URL is still
            // requested.
            foreach (var model in printerManifestXML.XPathSelectElements("//Products/Product/Model"))
            {
                string name = model.XPathSelectElement("./Name")?.Value;
                success &= UrlGood(baseDirGraphics + model.XPathSelectElement("./GraphicSmall")?.Value, output, name + " GraphicSmall");
                success &= UrlGood(baseDirGraphics + model.XPathSelectElement("./GraphicLarge")?.Value, output, name + " GraphicLarge");
                foreach (var v4 in model.XPathSelectElements(".//Drivers/V4"))
                {
                    string pdl = v4.XPathSelectElement("./DriverPdl")?.Value;
                    // Both V4 and V3 drivers check all three architectures, so a driver entry that
                    // has no Arm64Driver element still triggers a request for the bare base
                    // directory.
                    success &= UrlGood(baseDirV4 + v4.XPathSelectElement("./x64Driver")?.Value, output, name + " V4 x64Driver for " + pdl);
                    success &= UrlGood(baseDirV4 + v4.XPathSelectElement("./x86Driver")?.Value, output, name + " V4 x86Driver for " + pdl);
                    success &= UrlGood(baseDirV4 + v4.XPathSelectElement("./Arm64Driver")?.Value, output, name + " V4 Arm64Driver for " + pdl);
                }
                foreach (var v3 in model.XPathSelectElements(".//Drivers/V3"))
                {
                    string pdl = v3.XPathSelectElement("./DriverPdl")?.Value;
                    success &= UrlGood(baseDirV3 + v3.XPathSelectElement("./x64Driver")?.Value, output, name + " V3 x64Driver for " + pdl);
                    success &= UrlGood(baseDirV3 + v3.XPathSelectElement("./x86Driver")?.Value, output, name + " V3 x86Driver for " + pdl);
                    success &= UrlGood(baseDirV3 + v3.XPathSelectElement("./Arm64Driver")?.Value, output, name + " V3 Arm64Driver for " + pdl);
                }
            }
            return success;
        }

        private bool UrlGood(string url, StringBuilder output, string tag = "url")
        {
            HttpStatusCode statusCode;
            string exceptionMessage = "";
            try
            {
                // Any exception, such as an error status raised by GetResponse or an invalid URI,
                // is recorded as Forbidden with its message. Only an HTTP 200 response counts as
                // found.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                statusCode = response.StatusCode;
                response.Close();
            }
            catch (Exception e)
            {
                statusCode = HttpStatusCode.Forbidden;
                exceptionMessage = e.Message;
            }
            if (statusCode != HttpStatusCode.OK)
            {
                // Writes one line per failure in the form "tag not found: url, message", where the
                // message is empty when a non-OK status came back without an exception.
                output.AppendLine($"{tag} not found: {url}, {exceptionMessage}");
                return false;
            }
            return true;
        }

        #endregion Private Methods

        internal List<string> GetPrinterImageList()
        {
            // Returns the raw GraphicLarge values without a base directory, with duplicates
            // removed.
            return printerManifestXML.Descendants("GraphicLarge").Select(a => a.Value).Distinct().ToList();
        }

        public bool TryGetDriver(string name, out XElement value)
        {
            const string xpath = "/*/AlternateDriverNames/Driver[@Name='{0}']";
            XElement driver = printerManifestXML.XPathSelectElement(string.Format(xpath, name));
            if (driver == null)
            {
                value = null;
                return false;
            }

            value = driver;
            return true;
        }

        public string GetRegistrationTemplate(string modelName)
        {
            // Returns the uri attribute of the first RegistrationTemplate element anywhere in the
            // manifest, or null when either is missing.
            return printerManifestXML.XPathSelectElement("//RegistrationTemplate")?.Attribute("uri")?.Value;
        }

        public IEnumerable<ISideloadApp> GetSideloadApps()
        {
            var list = new List<SideloadApp>();
            // Without a SideLoad element the result is an empty list rather than null.
            var sideload = printerManifestXML.XPathSelectElement("//SideLoad");
            if (sideload == null)
            {
                return list;
            }

            var certPath = sideload.Attribute("CertificatePath")?.Value;
            var thumbprint = sideload.Attribute("Thumbprint")?.Value;

            foreach (var app in sideload.XPathSelectElements("App"))
            {
                try
                {
                    var newApp = new SideloadApp
                    {
                        Name = app.Attribute("Name")?.Value,
                        PackagePath = app.Attribute("PackagePath")?.Value,
                        Thumbprint = app.Attribute("Thumbprint")?.Value ?? thumbprint,
                        CertificatePath = app.Attribute("CertificatePath")?.Value ?? certPath,
                        MinBuild = int.Parse(app.Attribute("MinBuild")?.Value ?? "0"),
                        AppVersion = new Version(app.Attribute("AppVersion")?.Value ?? "0.0.0.0"),
                        RemoveOld = app.Attribute("RemoveOld")?.Value?.ToLower() == "y" || app.Attribute("RemoveOld")?.Value?.ToLower() == "true"
                    };
                    list.Add(newApp);
                }
                catch (Exception) { }
            }
            return list;
        }

        /// <summary>
        /// Carries the load status, plus an optional DebugText that marks a manifest taken from an
        /// override or a local artifacts folder.
        /// </summary>
        public class ManifestResult : IManifestResult
        {
            public ManifestSuccess Result { get; set; }
            public string DebugText { get; set; }
        }

    } //ManifestSvc class
} //MeldeBex.Model Namespace
