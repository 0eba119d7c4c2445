/*
 * Holds one printer's state for the user interface and the install steps. Properties backed by
 * fields raise PropertyChanged through Set, so bound views follow them. SetModelInfo fills the
 * model-derived fields from the manifest. It then builds the capability text, which is cached by
 * model name in a static dictionary that every instance shares until ResetCapability clears it. It
 * then asks driver selection for a driver. The install actions register this printer and a queue
 * with the state manager through Select before calling GoToState, so the selection is in place
 * when the state changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace MeldeBex.Model
{
    /// <summary>
    /// A printer found by discovery, by the installed queues or chosen offline, with its manifest model and queues.
    /// </summary>
    public class PrinterItem : IPrinterItem, INotifyPropertyChanged
    {
        /// <summary>
        /// The id passed both to UserPreference.IsDialogHidden and to the warning handler in
        /// OnQueueActionInvoked.
        /// </summary>
        private const string NewSoftwareDialogId = "NewSoftwareInstall";

        // Capabilities are kept per model until the user searches again.
        private static readonly ConcurrentDictionary<string, string> capabilityByModel = new ConcurrentDictionary<string, string>();

        private readonly IServices _svc;
        private readonly ILogEvent log;

        public event PropertyChangedEventHandler PropertyChanged;

        public PrinterItem(IServiceProvider sp, IServices svc, DiscoveryTypes discoveryMethod, string ip, string serial, string sysObjId)
        {
            _svc = svc;
            // log stays null when sp is null or has no ILogEvent, which is why SetModelInfo logs
            // through log?.
            log = sp?.GetService(typeof(ILogEvent)) as ILogEvent;
            DiscoveryMethod = discoveryMethod;
            IpAddress = ip;
            SerialNumber = serial;
            SysObjectId = sysObjId;
        }

        public static void ResetCapability()
        {
            // Clearing the static cache affects every PrinterItem, so each model's capability text
            // is rebuilt on its next SetCapabilityVal.
            capabilityByModel.Clear();
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// CallerMemberName supplies the calling property's name, so setters pass only the field
        /// and the value.
        /// </summary>
        private T Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return value;
        }

        /// <summary>
        /// MatchesPattern starts true, so a new printer passes the filter until told otherwise; the
        /// other flags start false.
        /// </summary>
        private bool _matchesPattern = true, _showDetails, _showDetailsButton, _showInfoButton, _offline, _scanDriverMissing, _recommendedDriverFound;
        private string _displayName, _glyph = "\uE1B0", _queueNames;
        private IDriverItem _driverToInstall;

        /// <summary>
        /// A non-empty serial number wins; with a null or empty serial, the IP address is the id.
        /// </summary>
        public string PrinterId { get { return string.IsNullOrEmpty(SerialNumber) ? IpAddress : SerialNumber; } }
        public ObservableCollection<IQueueItem> AllQueues { get; } = new ObservableCollection<IQueueItem>();
        public string Capabilities { get; set; }
        public bool MatchesPattern { get { return _matchesPattern; } set { Set(ref _matchesPattern, value); } }
        public string Location { get; set; }
        /// <summary>
        /// For example, DisplayName "Office" and Location "Floor 2" give "Office (Floor 2)";
        /// without a location, only the display name is shown.
        /// </summary>
        public string NameAndLocation { get { return string.IsNullOrEmpty(Location) ? DisplayName : DisplayName + " (" + Location + ")"; } }
        public string ScanManager { get; private set; }
        public bool ScanToSupported { get; private set; }
        public DiscoveryTypes DiscoveryMethod { get; set; }
        public string DisplayName { get { return _displayName; } set { Set(ref _displayName, value); } }
        public string DnsAddress { get; set; }
        public string RegistrationUri
        {
            get
            {
                // The manifest template is looked up by model name, with {0} filled by the serial
                // and {1} by the model. The result is null when there is no manifest or no
                // template, and string.Format throws if the template refers to a higher index.
                string template = _svc.Manifest?.GetRegistrationTemplate(ModelName);
                return string.IsNullOrEmpty(template) ? null : string.Format(template, SerialNumber, ModelName);
            }
        }
        public IDriverItem DriverToInstall { get { return _driverToInstall; } set { Set(ref _driverToInstall, value); } }
        public string FriendlyName { get; set; }
        public bool HasV3BeenUpgraded { get; set; }
        public string ImagePath { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// The IP address is followed by a space and the comma-joined queue names that AddQueue
        /// keeps current.
        /// </summary>
        public string IpAndQueueNames { get { return string.IsNullOrEmpty(QueueNames) ? IpAddress : IpAddress + " " + QueueNames; } }
        public string LargeImageName { get; set; }
        public string Glyph { get { return _glyph; } set { Set(ref _glyph, value); } }
        public string SerialNumber { get; set; }
        public string ManualAddress { get; set; }
        public string ModelName { get; set; }
        public string ProductName { get; private set; }
        /// <summary>
        /// Set only through SetModelInfo's |=, so once true it stays true there.
        /// </summary>
        public bool Offline { get { return _offline; } set { Set(ref _offline, value); } }
        public string PnpId { get; set; }
        public IPrinterOptions PrinterOptions { get; set; }
        public string QueueNames { get { return _queueNames; } set { Set(ref _queueNames, value); } }
        public IQueueItem QueueToInstall { get; set; }
        public PDL RecommendedPDL { get; private set; }
        public PlatformVersion RecommendedPlatformVersion { get; private set; }
        public bool ScanDriverMissing { get { return _scanDriverMissing; } set { Set(ref _scanDriverMissing, value); } }
        public bool ShowDetails { get { return _showDetails; } set { Set(ref _showDetails, value); } }
        public bool ShowDetailsButton { get { return _showDetailsButton; } set { Set(ref _showDetailsButton, value); } }
        public bool ShowInfoButton { get { return _showInfoButton; } set { Set(ref _showInfoButton, value); } }
        public string SmallImageName { get; set; }
        public string SysObjectId { get; set; }
        public XElement PrinterModelInfoFromManifest { get; set; }
        public List<PDL> SupportedPDLs { get; private set; } = new List<PDL>();
        public bool RecommendedDriverFound { get { return _recommendedDriverFound; } set { Set(ref _recommendedDriverFound, value); } }

        public void AddQueue(IQueueItem item)
        {
            AllQueues.Add(item);
            // QueueNames is rebuilt from all queues on every add, for example queues "A" and "B"
            // give "A, B". Duplicates are not filtered, and the setter raises PropertyChanged.
            QueueNames = string.Join(", ", AllQueues.Select(q => q.Name));
            ShowDetailsButton = true;
        }

        /// <summary>
        /// Prints the Windows test page on the queue just created, or else the queue chosen.
        /// </summary>
        public void PrintTestPage()
        {
            // The queue created by the current installation takes priority; if the state manager,
            // its installation item or that queue is null, the chosen queue's name is used.
            string queue = _svc.StateManager?.InstallationItem?.CreatedQueue ?? QueueToInstall?.Name;
            if (string.IsNullOrEmpty(queue))
                return;
            // PrintUIEntry /k prints a test page on the printer given by /n; the quotes keep names
            // with spaces as one argument.
            Process.Start("rundll32.exe", "printui.dll,PrintUIEntry /k /n \"" + queue + "\"");
        }

        public void OnAdvancedWorkflow()
        {
            // Only the process is changed here, with no state transition; StateManager must be
            // non-null.
            _svc.StateManager.CurrentProcess = DradatiaProcess.ADVANCED;
        }

        public void ExitAdvancedWorkflow()
        {
            _svc.StateManager.CurrentProcess = DradatiaProcess.UNDECIDED;
        }

        public void OnCustomInstall()
        {
            // Select runs before GoToState so the printer and queue are registered when the custom
            // setup state starts.
            Select(QueueToInstall, DradatiaProcess.ADVANCED);
            _svc.StateManager.GoToState(DradatiaState.CustomSetupStatus);
        }

        public void OnInstallScan(IQueueItem item)
        {
            Select(item, DradatiaProcess.QUICK);
            _svc.StateManager.GoToState(DradatiaState.InstallScanStatus);
        }

        /// <summary>
        /// The handler shows the new-software warning; it is skipped once the user has hidden it.
        /// </summary>
        public void OnQueueActionInvoked(IQueueItem item, Func<IServices, string, bool> handler)
        {
            // The install goes ahead if the dialog is hidden, if there is no handler, or if the
            // handler returns true. A null UserPreference gives null, which is not true, so the
            // handler is still consulted.
            if (_svc.UserPreference?.IsDialogHidden(NewSoftwareDialogId) != true && handler != null && !handler(_svc, NewSoftwareDialogId))
                return;
            // QueueToInstall must be set first, since OnQuickInstall passes it to Select.
            QueueToInstall = item;
            OnQuickInstall();
        }

        public void OnQuickInstall()
        {
            Select(QueueToInstall, DradatiaProcess.QUICK);
            _svc.StateManager.GoToState(DradatiaState.QuickInstallStatus);
        }

        public void OnUpdate(IInstallationData installationData, bool updateExisting, bool keepOldQueues)
        {
            // The caller's installation data is changed in place. The current process is reused
            // rather than replaced, so an update keeps whichever workflow was active.
            installationData.UpdateOperation = true;
            installationData.UpdateExistingQueues = updateExisting;
            installationData.KeepOldQueues = keepOldQueues;
            Select(QueueToInstall, _svc.StateManager.CurrentProcess);
            _svc.StateManager.GoToState(DradatiaState.UpdateQueues);
        }

        private void Select(IQueueItem queue, DradatiaProcess process)
        {
            _svc.StateManager.CurrentProcess = process;
            // Sets the process before adding the selection, so both are in place for the GoToState
            // that each caller runs next.
            _svc.Printers.AddSelectedPrinter(this, queue);
        }

        /// <summary>
        /// Capabilities name the model's PDLs and scan support, e.g. "PCL6, PS, Scan".
        /// </summary>
        public void SetCapabilityVal(XElement modelInfo)
        {
            // A missing name becomes "" because ConcurrentDictionary rejects null keys, so all
            // unnamed models share one cache entry. A later model with an already cached name gets
            // the first model's text without being inspected.
            string name = _svc.Manifest.GetNameFromModelDefinition(modelInfo) ?? "";
            Capabilities = capabilityByModel.GetOrAdd(name, n =>
            {
                // Duplicate PDLs are dropped in manifest order. For example, PCL6, PCL6 and PS
                // with scan support give "PCL6, PS, Scan".
                var caps = _svc.Manifest.GetPdlsSupportedByModel(modelInfo).Distinct().Select(p => p.ToString()).ToList();
                if (_svc.Manifest.SupportsScan(modelInfo))
                    caps.Add("Scan");
                return string.Join(", ", caps);
            });
        }

        public void SetModelInfo(XElement modelInfo, bool offline = false)
        {
            // A null model leaves every field as it was.
            if (modelInfo == null)
                return;
            var manifest = _svc.Manifest;
            PrinterModelInfoFromManifest = modelInfo;
            ModelName = manifest.GetNameFromModelDefinition(modelInfo);
            // A SysObjectId or DisplayName that is already set, for example from discovery, is
            // kept; the manifest only fills in empty ones.
            if (string.IsNullOrEmpty(SysObjectId))
                SysObjectId = manifest.GetSysObjectIdsFromModelDefinition(modelInfo);
            if (string.IsNullOrEmpty(DisplayName))
                DisplayName = ModelName;
            // If the product definition or its Name element is missing, the model name is used.
            ProductName = manifest.GetProductDefinitionFromModelDefinition(modelInfo)?.Element("Name")?.Value ?? ModelName;
            PnpId = manifest.GetPnpId(modelInfo);
            ScanManager = modelInfo.Element("ScanManager")?.Value;
            // The value is lowercased, so "True" also counts; a missing ScanTo element gives
            // false.
            ScanToSupported = modelInfo.Element("ScanTo")?.Value.ToLower() == "true";
            SupportedPDLs = manifest.GetPdlsSupportedByModel(modelInfo).Distinct().ToList();
            // The TryParse result is ignored, so an unknown or missing PDL name leaves
            // default(PDL).
            Enum.TryParse(manifest.GetRecommendedPdlFromModelDefinition(modelInfo), out PDL pdl);
            RecommendedPDL = pdl;
            // Only the exact text "V3" gives V3; anything else, including null, gives V4.
            RecommendedPlatformVersion = manifest.GetRecommendedPlatformVersionFromModelDefinition(modelInfo) == "V3" ? PlatformVersion.V3 : PlatformVersion.V4;
            try
            {
                // Both small-image properties get the same value. If the lookup throws, the
                // exception is logged, and the image names keep earlier values, or only the small
                // ones change if the large lookup fails.
                SmallImageName = ImagePath = manifest.GetSmallImageFromModelDefinition(SysObjectId, ModelName);
                LargeImageName = manifest.GetLargeImageFromModelDefinition(SysObjectId, ModelName);
            }
            catch (Exception e)
            {
                log?.LogEvent("No image for " + ModelName + ": " + e.Message);
            }
            Offline |= offline;
            // Runs after ModelName is set, on the same model element, so the cache key matches
            // this model.
            SetCapabilityVal(modelInfo);
            // Chosen as soon as the model is known, so any queue of this printer can be rated.
            DriverToInstall = _svc.DriverSelection.ChooseDriver(this);
        }

        public override string ToString()
        {
            return DisplayName + " " + IpAddress;
        }
    }
}
