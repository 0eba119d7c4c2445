using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace MeldeBex.Model
{
    /// <summary>
    /// One installation for a printer: what is to be installed and how each step went.
    /// </summary>
    public class InstallationItem : IInstallationItem, INotifyPropertyChanged
    {
        private readonly IServices _svc;
        private readonly List<IInstallationOperation> _operations = new List<IInstallationOperation>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public InstallationItem(IServices svc, IPrinterItem printer)
        {
            _svc = svc;
            PrinterItem = printer;
            InstallationCapabilities = new InstallationCapabilitiesData(svc, printer);
            var marketing = new DeviceMarketing();
            marketing.Initialize(svc.Manifest.MarketingTemplate, printer.SerialNumber, CultureInfo.CurrentUICulture.Name);
            DeviceMarketing = marketing;
            // Runs last, so the item handed to GetDefaultInstallationData already has its printer,
            // capabilities and marketing set.
            ResetCurrentInstallationData();
        }

        /// <summary>
        /// The properties below are stored under their own member name; one never set reads as
        /// default(T), e.g. null or the enum's zero value.
        /// </summary>
        private T Get<T>([CallerMemberName] string name = null)
        {
            lock (_values)
                return _values.TryGetValue(name, out object v) ? (T)v : default(T);
        }

        private void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (_values)
                _values[name] = value;
            // Raised outside the lock and on the thread that sets the value, on every set even
            // when the value is unchanged.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A copy, so callers can enumerate while an install adds steps.
        /// </summary>
        public IEnumerable<IInstallationOperation> InstallationOperations { get { lock (_operations) return _operations.ToArray(); } }

        public void AddInstallationOperation(IInstallationOperation op)
        {
            lock (_operations)
                _operations.Add(op);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstallationOperations)));
        }

        public IInstallationCapabilitiesData InstallationCapabilities { get; }
        public IDeviceMarketing DeviceMarketing { get; }
        public IPrinterItem PrinterItem { get; }
        public string CreatedQueue { get { return Get<string>(); } set { Set(value); } }
        public IInstallationData CurrentInstallationData { get { return Get<IInstallationData>(); } set { Set(value); } }
        public InstallationStatus DesktopAppStatus { get { return Get<InstallationStatus>(); } set { Set(value); } }
        public string DesktopAppStatusDescription { get { return Get<string>(); } set { Set(value); } }
        public string DesktopVersion { get { return Get<string>(); } set { Set(value); } }
        public string StoreAppVersion { get { return Get<string>(); } set { Set(value); } }
        public InstallationStatus WSDAStatus { get { return Get<InstallationStatus>(); } set { Set(value); } }
        public InstallationStatus DriverStatus { get { return Get<InstallationStatus>(); } set { Set(value); } }
        public string DriverStatusDescription { get { return Get<string>(); } set { Set(value); } }
        public string ErrorCode { get { return Get<string>(); } set { Set(value); } }
        public InstallationState InstallationState { get { return Get<InstallationState>(); } set { Set(value); } }
        public string InstalledDriver { get { return Get<string>(); } set { Set(value); } }
        public string InstalledScanner { get { return Get<string>(); } set { Set(value); } }
        public string InstalledScannerVersion { get { return Get<string>(); } set { Set(value); } }
        public string PSPassThrough { get { return Get<string>(); } set { Set(value); } }
        public InstallationStatus QueueStatus { get { return Get<InstallationStatus>(); } set { Set(value); } }
        public string QueueStatusDescription { get { return Get<string>(); } set { Set(value); } }
        public InstallationStatus ScanConnectStatus { get { return Get<InstallationStatus>(); } set { Set(value); } }
        public string ScanConnectStatusDescription { get { return Get<string>(); } set { Set(value); } }
        public InstallationStatus ScanStatus { get { return Get<InstallationStatus>(); } set { Set(value); } }
        public string ScanStatusDescription { get { return Get<string>(); } set { Set(value); } }
        public InstallationStatus PushScanStatus { get { return Get<InstallationStatus>(); } set { Set(value); } }

        /// <summary>
        /// False while there is no current installation data.
        /// </summary>
        public bool SetupScanTo { get { return CurrentInstallationData?.ScanToInstallation == ScanInstallRequestStatus.INSTALL_REQUESTED; } }

        public bool DoesDeviceSupportPostscript()
        {
            return InstallationCapabilities.DoesDeviceSupportPS;
        }

        public void ResetCurrentInstallationData()
        {
            CurrentInstallationData = _svc.DriverSelection.GetDefaultInstallationData(this);
        }

        /// <summary>
        /// Names the queue to install; without a name a unique one is made from the printer's name and PDL.
        /// </summary>
        public void UpdateQueueName(string name = null)
        {
            var printer = PrinterItem;
            // CurrentInstallationData must be set here, because its PDL is part of the generated
            // name.
            if (string.IsNullOrEmpty(name))
                name = _svc.Queue.CreateUniqueQueueName(printer.DisplayName, printer.ModelName, CurrentInstallationData.PDLToInstall);
            // The queue item is created once; later calls only rename it.
            if (printer.QueueToInstall == null)
                printer.QueueToInstall = _svc.Queue.CreateQueueItem(name, QueueItemStatus.NEW_QUEUE, printer);
            else
                printer.QueueToInstall.Name = name;
        }

        public override string ToString()
        {
            return PrinterItem.DisplayName + ": " + InstallationState;
        }
    }

    /// <summary>
    /// One run's choices. InstallationSvc reads InstallQueue, UpdateOperation,
    /// UpdateExistingQueues, PlatformToInstall and ScanDriverInstallation and writes
    /// QueuesInstalled; SetupScanTo reads ScanToInstallation.
    /// </summary>
    public class InstallationData : IInstallationData
    {
        public bool EnabledDeveloperMode { get; set; }
        public bool UpdateOperation { get; set; }
        public bool CustomInstall { get; set; }
        public bool IsSetPrinterAsDefault { get; set; }
        public bool IsSharePrinter { get; set; }
        public bool InstallQueue { get; set; }
        public bool KeepOldQueues { get; set; }
        public bool UpdateExistingQueues { get; set; }
        public bool OfflineInstall { get; set; }
        public PDL PDLToInstall { get; set; }
        public PlatformVersion PlatformToInstall { get; set; }
        public string QueuesInstalled { get; set; }
        public ScanInstallRequestStatus ScanDriverInstallation { get; set; }
        public ScanInstallRequestStatus ScanToInstallation { get; set; }
    }

    /// <summary>
    /// A finished step as listed in InstallationOperations; it does not change once made.
    /// </summary>
    public class InstallationOperation : IInstallationOperation
    {
        public InstallationOperation(OperationType type, InstallationStatus status, string text)
        {
            OperationType = type;
            OperationStatus = status;
            Text = text;
        }

        public OperationType OperationType { get; }
        public InstallationStatus OperationStatus { get; }
        public string Text { get; }
    }
}
