/*
 * Backs the completion screen shown after an installation. Initialize reads the selected printer
 * and the state manager's current installation item, then fills bindable texts and visibilities
 * for the driver, queue, scan, push-scan, desktop and marketing rows. The constructor and Refresh
 * both run Initialize, so every visit rebuilds the screen from shared state. Button handlers print
 * a test page, open registration or marketing links, move the state manager to other screens, or
 * shut the application down after an optional reboot prompt. Most properties raise PropertyChanged
 * only when their value changes, and a few derived ones are raised by hand.
 */
namespace MeldeBex.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using MeldeBex.TextResources;
    using MeldeBex.View;

    public class InstallationCompleteVM : BlankVM, IViewModel, INotifyPropertyChanged
    {
        #region Data

        /// <summary>
        /// Backing fields for the bound properties below; each public setter compares against its
        /// field and raises PropertyChanged only on a real change, so assigning the same value
        /// twice notifies once.
        /// </summary>
        protected Visibility _ScanSoftwareVisibility;
        protected Visibility _SideloadVisibility;
        protected string _deviceTypeString = "";
        protected string _deviceName = "";
        protected string _queueName = "";
        private string _MarketingText;
        private string _MarketingTitle;
        private string _MarketingImage;
        private Visibility _MarketingVisibility;
        /// <summary>
        /// Shared services object; Initialize and every handler reach the printers, installation,
        /// state manager, telemetry and command-line settings through it.
        /// </summary>
        protected IServices _svc;
        private IPrinterItem _selectedItem;
        /// <summary>
        /// The test page label and enabled flag have no public setter; only Initialize and
        /// PrintTestPage change them, and they raise the notifications by hand.
        /// </summary>
        private string _PrintTestPageLabel;
        private bool _PrintTestPageEnabled;
        private IInstallationItem _Installation;
        private string _DesktopStatusText;
        private string _SideloadStatusText;
        private Visibility _DesktopStatusVisibility;
        private string _DriverStatusText;
        private Visibility _DriverStatusVisibility;
        private string _QueueStatusText;
        private Visibility _QueueStatusVisibility;
        private string _ScanStatusText;
        private Visibility _ScanStatusVisibility;
        private Visibility _PushScanStatusVisibility;
        private string _PushScanStatusText;

        #endregion

        #region public methods

        /// <summary>
        /// The services are stored before Initialize runs, because Initialize reads the selected
        /// printer and installation item through _svc.
        /// </summary>
        public InstallationCompleteVM(IServices viewModelServices) : base(viewModelServices, false)
        {
            _svc = viewModelServices;
            Initialize();
        }

        /// <summary>
        /// Plain auto property with no change notification; Initialize fills it from the selected
        /// printer.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Holds the selected printer's model name, assigned in Initialize.
        /// </summary>
        public string DeviceTypeString
        {
            get
            {
                return _deviceTypeString;
            }

            set
            {
                if (_deviceTypeString != value)
                {
                    _deviceTypeString = value;
                    OnPropertyChanged("DeviceTypeString");
                }
            }
        }

        public Visibility ScanSoftwareVisibility
        {
            get
            {
                return _ScanSoftwareVisibility;
            }

            set
            {
                if (_ScanSoftwareVisibility != value)
                {
                    _ScanSoftwareVisibility = value;
                    OnPropertyChanged("ScanSoftwareVisibility");
                }
            }
        }

        public Visibility SideloadVisibility
        {
            get
            {
                return _SideloadVisibility;
            }

            set
            {
                if (_SideloadVisibility != value)
                {
                    _SideloadVisibility = value;
                    OnPropertyChanged("SideloadVisibility");
                }
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                if (_deviceName != value)
                {
                    _deviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
        }

        public string QueueName
        {
            get
            {
                return _queueName;
            }

            set
            {
                if (_queueName != value)
                {
                    _queueName = value;
                    OnPropertyChanged("QueueName");
                }
            }
        }

        /// <summary>
        /// True only when QueueName is neither null nor empty; it is computed on every read rather
        /// than stored.
        /// </summary>
        public bool HasQueue
        {
            get
            {
                return !string.IsNullOrEmpty(QueueName);
            }
        }

        /// <summary>
        /// The printer the printers service reports as selected; PrintTestPage and Register act on
        /// it.
        /// </summary>
        public IPrinterItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Always the opposite of MarketingVisibility through NotCollapsed, so the device area and
        /// the marketing area are never both visible.
        /// </summary>
        public Visibility DeviceVisibility
        {
            get
            {
                return NotCollapsed(MarketingVisibility);
            }
        }

        public string MarketingText
        {
            get
            {
                return _MarketingText;
            }

            set
            {
                if (_MarketingText != value)
                {
                    _MarketingText = value;
                    OnPropertyChanged("MarketingText");
                }
            }
        }

        public string MarketingTitle
        {
            get
            {
                return _MarketingTitle;
            }

            set
            {
                if (_MarketingTitle != value)
                {
                    _MarketingTitle = value;
                    OnPropertyChanged("MarketingTitle");
                }
            }
        }

        public string MarketingImage
        {
            get
            {
                return _MarketingImage;
            }

            set
            {
                if (_MarketingImage != value)
                {
                    _MarketingImage = value;
                    OnPropertyChanged("MarketingImage");
                }
            }
        }

        /// <summary>
        /// Set from the installation item in Initialize and read by LaunchMarketing for the address
        /// to open.
        /// </summary>
        public IDeviceMarketing DeviceMarketing
        {
            get;
            set;
        }

        public Visibility MarketingVisibility
        {
            get
            {
                return _MarketingVisibility;
            }

            set
            {
                if (_MarketingVisibility != value)
                {
                    _MarketingVisibility = value;
                    OnPropertyChanged("MarketingVisibility");
                    // DeviceVisibility is derived from this property and has no field of its own,
                    // so its change must be raised here too.
                    OnPropertyChanged("DeviceVisibility");
                }
            }
        }

        /// <summary>
        /// Launches the operator marketing Uri
        /// </summary>
        public void LaunchMarketing()
        {
            // Opens the marketing address through the shell; DeviceMarketing must have been set by
            // Initialize first.
            Process.Start(DeviceMarketing.MarketingUri);
        }



        /// <summary>
        /// Go back to the device selection page so user can install another printer.
        /// </summary>
        public void OnInstallAnotherPrinter()
        {
            // The cast below skips the wait when the main window is not a MainWindow.
            (Application.Current.MainWindow as MainWindow)?.WaitForAlreadyRunningInstallers();
            // Returns to device discovery, the same screen the printer-not-found screen uses for
            // searching again.
            _svc.StateManager.GoToState(DradatiaState.DeviceSelectionScanning, true, true);
        }

        public void OnSetupPushScan()
        {
            _svc.StateManager.GoToState(DradatiaState.SetupSmbScanPath, true, true);
        }



        /// <summary>
        /// Bound to the Print Test Page button.
        /// Sends the test page to the printer.
        /// </summary>
        public void PrintTestPage()
        {
            // Does nothing without a selected printer. After sending, the label switches to the
            // sent text and the button stays disabled until Initialize resets both on the next
            // Refresh.
            if (_selectedItem != null)
            {
                _selectedItem.PrintTestPage();
                _PrintTestPageLabel = TextResources.IDS_TEST_PAGE_SENT;
                _PrintTestPageEnabled = false;
                // The properties are read-only, so the fields are written directly and both
                // notifications are raised here to update the button.
                OnPropertyChanged("PrintTestPageEnabled");
                OnPropertyChanged("PrintTestPageLabel");
            }
        }

        public void Register()
        {
            // Requires a selected printer with a non-empty registration address; otherwise the
            // click does nothing and no telemetry is sent.
            if (_selectedItem != null && !string.IsNullOrEmpty(_selectedItem.RegistrationUri))
            {
                // marketing pageview
                _svc.Telemetry.TrackEvent("Pageview",
                    new Dictionary<string, string>()
                    { { "UserActionId", "9" }, { "ScreenNameId", "31" } }, null);
                Process.Start(_selectedItem.RegistrationUri);
            }
        }

        public string PrintTestPageLabel
        {
            get
            {
                return _PrintTestPageLabel;
            }
        }

        public bool PrintTestPageEnabled
        {
            get
            {
                return _PrintTestPageEnabled;
            }
        }


        public Visibility PrintTestPageVisibilty
        {
            get
            {
                // Read from the state manager's current installation item on each get; Initialize
                // raises its change so the view re-reads it after a Refresh.
                if (_svc.StateManager.InstallationItem.CurrentInstallationData.InstallQueue)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility ReselectionVisibility
        {
            get
            {
                // The reselection controls are hidden only when the command line selected
                // auto-install mode; every other mode shows them.
                if (_svc.CmdArgs.Mode == DRADATIAMode.DRADATIAModeAutoInstall)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The state manager's installation item at the time Initialize ran; the driver and queue
        /// status texts and the push-scan row are built from it.
        /// </summary>
        public IInstallationItem Installation
        {
            get
            {
                return _Installation;
            }

            set
            {
                if (_Installation != value)
                {
                    _Installation = value;
                    OnPropertyChanged("Installation");
                }
            }
        }

        public string DesktopStatusText
        {
            get
            {
                return _DesktopStatusText;
            }

            set
            {
                if (_DesktopStatusText != value)
                {
                    _DesktopStatusText = value;
                    OnPropertyChanged("DesktopStatusText");
                }
            }
        }

        public string SideloadStatusText
        {
            get
            {
                return _SideloadStatusText;
            }

            set
            {
                if (_SideloadStatusText != value)
                {
                    _SideloadStatusText = value;
                    OnPropertyChanged("SideloadStatusText");
                }
            }
        }

        public Visibility DesktopStatusVisibility
        {
            get
            {
                return _DesktopStatusVisibility;
            }

            set
            {
                if (_DesktopStatusVisibility != value)
                {
                    _DesktopStatusVisibility = value;
                    OnPropertyChanged("DesktopStatusVisibility");
                }
            }
        }

        public string DriverStatusText
        {
            get
            {
                return _DriverStatusText;
            }

            set
            {
                if (_DriverStatusText != value)
                {
                    _DriverStatusText = value;
                    OnPropertyChanged("DriverStatusText");
                }
            }
        }

        public Visibility DriverStatusVisibility
        {
            get
            {
                return _DriverStatusVisibility;
            }

            set
            {
                if (_DriverStatusVisibility != value)
                {
                    _DriverStatusVisibility = value;
                    OnPropertyChanged("DriverStatusVisibility");
                }
            }
        }

        public string QueueStatusText
        {
            get
            {
                return _QueueStatusText;
            }

            set
            {
                if (_QueueStatusText != value)
                {
                    _QueueStatusText = value;
                    OnPropertyChanged("QueueStatusText");
                }
            }
        }

        public Visibility QueueStatusVisibility
        {
            get
            {
                return _QueueStatusVisibility;
            }

            set
            {
                if (_QueueStatusVisibility != value)
                {
                    _QueueStatusVisibility = value;
                    OnPropertyChanged("QueueStatusVisibility");
                }
            }
        }

        public string ScanStatusText
        {
            get
            {
                return _ScanStatusText;
            }

            set
            {
                if (_ScanStatusText != value)
                {
                    _ScanStatusText = value;
                    OnPropertyChanged("ScanStatusText");
                }
            }
        }

        public Visibility ScanStatusVisibility
        {
            get
            {
                return _ScanStatusVisibility;
            }

            set
            {
                if (_ScanStatusVisibility != value)
                {
                    _ScanStatusVisibility = value;
                    OnPropertyChanged("ScanStatusVisibility");
                }
            }
        }

        public Visibility PushScanStatusVisibility
        {
            get
            {
                return _PushScanStatusVisibility;
            }

            set
            {
                if (_PushScanStatusVisibility != value)
                {
                    _PushScanStatusVisibility = value;
                    OnPropertyChanged("PushScanStatusVisibility");
                }
            }
        }

        public string PushScanStatusText
        {
            get
            {
                return _PushScanStatusText;
            }

            set
            {
                if (_PushScanStatusText != value)
                {
                    _PushScanStatusText = value;
                    OnPropertyChanged("PushScanStatusText");
                }
            }
        }

        // this is not a real checkbox, it gets passed to telementry only
        public bool IsChecked { get; set; }

        /// <summary>
        /// Done button clicked.  Close the app.
        /// </summary>
        public void OnDone()
        {
            // The reboot prompt is modal, so Shutdown waits until it is closed; without a pending
            // reboot the application shuts down at once. Both buttons carry the close text.
            if (_svc.Installation.NeedsReboot)
            {
                var dlg = new PromptDialog(new PromptDialogData()
                {
                    IsTwoButton = false,
                    HeaderText = TextResources.IDS_REBOOT_REQUIRED,
                    BodyText = TextResources.IDS_REBOOT_IS_REQUIRED_TO,
                    Button1Text = TextResources.IDS_CLOSE,
                    Button2Text = TextResources.IDS_CLOSE,
                    IsDoNotShowAgain = false,
                });
                dlg.ShowDialog();
            }
            // Shutdown ends the application whether or not a reboot is needed; no reboot is
            // started here.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Inverts a visibility: Visible or Hidden gives Collapsed, and only Collapsed gives
        /// Visible.
        /// </summary>
        public Visibility NotCollapsed(Visibility source)
        {
            return source != Visibility.Collapsed ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion

        public string RegisterLabel { get; set; }

        public Visibility RegisterVisibility { get; set; }

        public void Initialize()
        {
            // Resets the test page button to its unsent state, so a screen revisited through
            // Refresh can print again.
            _PrintTestPageLabel = TextResources.IDS_PRINT_TEST_PAGE;
            _PrintTestPageEnabled = true;
            OnPropertyChanged("PrintTestPageEnabled");
            OnPropertyChanged("PrintTestPageLabel");
            // PrintTestPageVisibilty has no field; this notification makes the view re-read it
            // from the current installation item.
            OnPropertyChanged("PrintTestPageVisibilty");

            RegisterLabel = TextResources.IDS_REGISTER_THIS_DEVICE;
            SelectedItem = _svc.Printers.GetSelectedPrinter();
            // The null-conditional makes a missing printer and a missing Name element both hide
            // the register link.
            if (SelectedItem?.PrinterModelInfoFromManifest.Element("Name") == null)
            {
                RegisterVisibility = Visibility.Collapsed;
            }
            else
            {
                RegisterVisibility = Visibility.Visible;
            }
            // RegisterVisibility is an auto property, so its change is raised here once the branch
            // above has set it.
            OnPropertyChanged("RegisterVisibility");

            DeviceName = _selectedItem.DisplayName;
            DeviceTypeString = _selectedItem.ModelName;
            IpAddress = _selectedItem.IpAddress;

            var marketingItem = _svc.StateManager.InstallationItem.DeviceMarketing;
            // The marketing area is visible only when the marketing data reports membership and
            // the device is not yet registered; in every other case it collapses and
            // DeviceVisibility turns Visible.
            MarketingVisibility = marketingItem.IsMemberOfeConcierge && !marketingItem.IsRegistered ? Visibility.Visible : Visibility.Collapsed;
            MarketingTitle = marketingItem.MarketingTitle;
            MarketingText = marketingItem.MarketingText;
            MarketingImage = marketingItem.MarketingImage;
            DeviceMarketing = marketingItem;

            // Installation must be assigned before the status texts below, which read its
            // operations list.
            Installation = _svc.StateManager.InstallationItem;

            // Each component row is a fixed label followed by the version string the installation
            // item reports.
            SideloadStatusText = "Obrefen Print and Scan Experience " + _svc.StateManager.InstallationItem.StoreAppVersion;
            DesktopStatusText = "Obrefen Desktop Print Experience " + _svc.StateManager.InstallationItem.DesktopVersion;

            // Distinct drops duplicate driver operations before SumTexts joins their texts one per
            // line.
            DriverStatusText = SumTexts(Installation.InstallationOperations
                                            .Where((op) => op.OperationType == OperationType.INSTALL_DRIVER)
                                            .Distinct());
            ScanStatusText = "Obrefen Scanner Management Utility " + _svc.StateManager.InstallationItem.InstalledScannerVersion;
            // QueueName is the text of the first queue operation, or null when there is none; null
            // marks the queue status as not necessary, while an empty text leaves the status
            // unchanged.
            QueueName = Installation.InstallationOperations.Where((op) => op.OperationType == OperationType.INSTALL_QUEUE).FirstOrDefault()?.Text;
            if (QueueName == null)
                Installation.QueueStatus = InstallationStatus.INSTALLATION_NOT_NECESSARY;

            // Unlike the driver text, the queue text keeps duplicate operations and can list
            // several queues.
            QueueStatusText = SumTexts(Installation.InstallationOperations
                                            .Where((op) => op.OperationType == OperationType.INSTALL_QUEUE)
                                            );

            // Scan software is shown only when the device supports scanning and the install was
            // not offline.
            if (_svc.StateManager.InstallationItem.InstallationCapabilities.IsScanSupported
                && !_svc.StateManager.InstallationItem.CurrentInstallationData.OfflineInstall)
            {
                ScanSoftwareVisibility = Visibility.Visible;
            }
            else
            {
                ScanSoftwareVisibility = Visibility.Collapsed;
            }

            // The push-scan row shows the scan-to result SetupSmbScanVM recorded; it is collapsed
            // when scan-to was skipped or not set up in this run.
            switch (Installation.PushScanStatus)
            {
                case InstallationStatus.SUCCESS:
                    PushScanStatusText = TextResources.IDS_COMPLETED;
                    PushScanStatusVisibility = Visibility.Visible;
                    break;
                case InstallationStatus.FAILURE:
                    PushScanStatusText = TextResources.IDS_NOT_SETUP;
                    PushScanStatusVisibility = Visibility.Visible;
                    break;
                default:
                    // Any other status, including a row never set up in this run, collapses the
                    // row and leaves its previous text in place.
                    PushScanStatusVisibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Sum up texts of IInstallationOperations and return a string.
        /// </summary>
        /// <param name="ops"></param>
        /// <returns></returns>
        private string SumTexts(IEnumerable<IInstallationOperation> ops)
        {
            var texts = (from op in ops select op.Text).ToList();
            // Any list longer than two is cut to its first three entries and the third becomes an
            // ellipsis: four texts A, B, C, D give A, B, ... on separate lines, and exactly three
            // give the same. Zero texts give an empty string.
            if (texts.Count > 2)
            {
                texts = texts.GetRange(0, 3);
                texts[2] = "...";
            }
            // Entries are separated by Environment.NewLine, so each operation occupies its own
            // line in the view.
            return string.Join(Environment.NewLine, texts);
        }

        public override void Refresh()
        {
            // The base refresh runs before Initialize, which then rebuilds every row from the
            // current shared state.
            base.Refresh();
            Initialize();
        }
    }
}
