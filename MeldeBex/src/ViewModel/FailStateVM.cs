/*
 * Builds the screen shown after an install or update did not finish, turning the component
 * statuses of the state manager's current installation item into status lines, one error reason, a
 * title and button visibilities. The constructor and Refresh both run Initialize, which fills the
 * status text properties and then asks CalculateErrorState for a single reason that picks the
 * message and which buttons show. Each field-backed property raises change notification only when
 * its value really changes. The command methods show a prompt dialog, open a store page, go back
 * to device scanning, or end the application.
 */
using SmartStartInterfaces;
using System.Windows;
using MeldeBex.TextResources;
using MeldeBex.View;

namespace MeldeBex.ViewModel
{
    public class FailStateVM: BlankVM, IViewModel
    {
        #region Fields

        /// <summary>
        /// Chooses the message and button layout Initialize applies. UNKNOWN_ERROR is 0 and changes
        /// nothing in the final switch.
        /// </summary>
        private enum ErrorState
        {
            UNKNOWN_ERROR = 0,
            OS_ERROR,
            DOWNLOAD_ERROR,
            PRINT_QUEUE_ERROR,
            PORT_ERROR,
            PRINT_DRIVER_ERROR,
            SCAN_ERROR,
            WSDA_ERROR,
        }

        protected string _deviceTypeString = "";
        protected string _deviceName = "";
        protected string _titleString = "";
        protected string _errorString = "";
        /// <summary>
        /// Both action buttons start collapsed and are shown only by the WSDA_ERROR branch of
        /// Initialize.
        /// </summary>
        protected Visibility _actionButtonVisibility = Visibility.Collapsed;
        protected Visibility _moreInfoButtonVisibility = Visibility.Collapsed;
        /// <summary>
        /// No initializer, so this starts as Visibility.Visible, the enum's zero value; Initialize
        /// sets it explicitly anyway.
        /// </summary>
        protected Visibility _rebootMessageVisibility;
        /// <summary>
        /// Holds the same services object that is passed to the base constructor. It is used for
        /// the state manager, the dialog hooks around OnMoreInfo and the command-line mode.
        /// </summary>
        protected IServices _svc;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Initialize runs inside the constructor, so the state manager must already hold an
        /// installation item with a PrinterItem. Otherwise construction fails on the first
        /// dereference.
        /// </summary>
        public FailStateVM(IServices viewModelServices) : base(viewModelServices, false)
        {
            _svc = viewModelServices;
            Initialize();
        }

        #endregion Ctor

        #region Properties

        /// <summary>
        /// Unlike the other properties this is a plain auto-property with no change notification. A
        /// new value set by Refresh reaches a binding only if something else makes it read the
        /// property again.
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Strings compare by value here, so setting the same text again raises no PropertyChanged
        /// event.
        /// </summary>
        public string DeviceTypeString
        {
            get { return _deviceTypeString; }
            set
            {
                if (_deviceTypeString != value)
                {
                    _deviceTypeString = value;
                    OnPropertyChanged("DeviceTypeString");
               }
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                if (_deviceName != value)
                {
                    _deviceName = value;
                    OnPropertyChanged("DeviceName");
               }
            }
        }

        /// <summary>
        /// Reads through _installationItem, so this throws if it is used before Initialize has run.
        /// </summary>
        public IPrinterItem SelectedItem
        {
            get { return _installationItem.PrinterItem; }
        }

        public string TitleString
        {
            get { return _titleString; }
            set
            {
                if (_titleString != value)
                {
                    _titleString = value;
                    OnPropertyChanged("TitleString");
                }
            }
        }

        public string ErrorString
        {
            get { return _errorString; }
            set
            {
                if (_errorString != value)
                {
                    _errorString = value;
                    OnPropertyChanged("ErrorString");
                }
            }
        }

        public Visibility ActionButtonVisibility
        {
            get { return _actionButtonVisibility; }
            set
            {
                if (_actionButtonVisibility != value)
                {
                    _actionButtonVisibility = value;
                    OnPropertyChanged("ActionButtonVisibility");
                }
            }

        }

        public Visibility MoreInfoButtonVisibility
        {
            get { return _moreInfoButtonVisibility; }
            set
            {
                if (_moreInfoButtonVisibility != value)
                {
                    _moreInfoButtonVisibility = value;
                    OnPropertyChanged("MoreInfoButtonVisibility");
                }
            }

        }

        public Visibility RebootMessageVisibility
        {
            get { return _rebootMessageVisibility; }
            set
            {
                if (_rebootMessageVisibility != value)
                {
                    _rebootMessageVisibility = value;
                    OnPropertyChanged("RebootMessageVisibility");
                }
            }
        }
        #endregion Properties

        #region Commands

        /// <summary>
        /// Shows a modal two-button prompt and, when it returns true, opens the store page through
        /// OnOpenApp. A false result does nothing further.
        /// </summary>
        public void OnMoreInfo()
        {
            PromptDialog dlg = new PromptDialog(new PromptDialogData()
            {
                IsTwoButton = true,
                HeaderText = TextResources.TextResources.IDS_INSTALL_INCOMPLETE,
                BodyText = TextResources.TextResources.IDS_APP_NOT_INSTALLED_MORE_INFO,
                Button1Text = TextResources.TextResources.IDS_GET_APP,
                Button2Text = TextResources.TextResources.IDS_CANCEL,
                IsDoNotShowAgain = false,
            })
            {
                // Owning the dialog by the main window keeps it above that window and ties it to
                // that window in the usual WPF way.
                Owner = Application.Current.MainWindow
            };

            // The service is told before and after the modal call. ShowDialog blocks until the
            // prompt closes, so OnDismissDialog runs only after the user answers.
            _svc.OnLaunchDialog();
            // ShowDialog returns a nullable bool, and Value reads it directly.
            bool retVal = dlg.ShowDialog().Value;
            _svc.OnDismissDialog();
            if (retVal)
            {
                OnOpenApp();
            }
        }

        /// <summary>
        /// Sends the state machine back to device selection scanning, leaving this failure screen.
        /// </summary>
        public void OnInstallAnotherPrinter()
        {
            _svc.StateManager.GoToState( DradatiaState.DeviceSelectionScanning, true, false);
        }

        internal void OnDone()
        {
            // Ends the whole application, not just this view.
            Application.Current.Shutdown();
        }


        /// <summary>
        /// Any exception from starting the store URI is caught, and the user gets a message box
        /// instead of a crash.
        /// </summary>
        public void OnOpenApp()
        {            
            try
            {
                // Process.Start with a URI string hands it to the shell, which opens whatever
                // handler is registered for that scheme.
                System.Diagnostics.Process.Start("ms-windows-store://pdp/?ProductId=9wzdncrfj1f8");
            }
            catch
            {
                MessageBox.Show("Unable to open Windows Store.", TextResources.TextResources.IDS_ERROR, MessageBoxButton.OK);
            }
        }
        #endregion Commands

        #region Execution

        /// <summary>
        /// Re-reads everything from the state manager on each call. The constructor and Refresh are
        /// the only callers.
        /// </summary>
        private void Initialize()
        {
            // Must come first: every later line reads through _installationItem, and SelectedItem
            // does too.
            _installationItem = _svc.StateManager.InstallationItem;
            // finally update dialogue appearance
            DeviceName = _installationItem.PrinterItem.DisplayName;
            DeviceTypeString = _installationItem.PrinterItem.ModelName;
            IpAddress = _installationItem.PrinterItem.IpAddress;
            // UpdateOperation chooses the update title over the install title. The SCAN_ERROR and
            // WSDA_ERROR branches below replace it with the install title even for an update.
            TitleString = (_svc.StateManager.InstallationItem.CurrentInstallationData.UpdateOperation) ? TextResources.TextResources.IDS_UPDATE_INCOMPLETE : TextResources.TextResources.IDS_INSTALL_INCOMPLETE;

            // Each status switch sets its text only for SUCCESS and FAILURE. Any other status
            // leaves the text from the previous call, which matters when Refresh calls this method
            // again.
            switch (_installationItem.DesktopAppStatus)
            {
                case InstallationStatus.SUCCESS:
                    DesktopStatusText = string.Format("Obrefen Desktop Print Experience {0}", _installationItem.DesktopVersion);
                    break;
                case InstallationStatus.FAILURE:
                    DesktopStatusText = TextResources.TextResources.IDS_FAILED;
                    break;
            }
            switch (_installationItem.WSDAStatus)
            {
                case InstallationStatus.SUCCESS:
                    SideloadStatusText = string.Format("Obrefen Print and Scan Experience {0}", _svc.StateManager.InstallationItem.StoreAppVersion);
                    break;
                case InstallationStatus.FAILURE:
                    SideloadStatusText = TextResources.TextResources.IDS_FAILED;
                    break;
            }

            // Sets a default scanner line before the ScanStatus switch. That switch overwrites it
            // only when the status is SUCCESS or FAILURE.
            ScanStatusText = string.Format("Obrefen Scanner Management Utility {0}", _svc.StateManager.InstallationItem.InstalledScannerVersion);

            // The setter compares references, so on a Refresh that finds the same item object no
            // change is raised for Installation.
            Installation = _installationItem;

            switch (_installationItem.DriverStatus)
            {
                case InstallationStatus.SUCCESS:
                    // Joins the platform and the PDL with one space. For example, a platform A and
                    // a PDL B give "A B".
                    DriverStatusText = string.Format("{0} {1}", _svc.StateManager.InstallationItem.CurrentInstallationData.PlatformToInstall, _svc.StateManager.InstallationItem.CurrentInstallationData.PDLToInstall);
                    break;
                case InstallationStatus.FAILURE:
                    DriverStatusText = TextResources.TextResources.IDS_FAILED;
                    break;
            }

            switch (_installationItem.QueueStatus)
            {
                case InstallationStatus.SUCCESS:
                    // Needs QueueToInstall to be set whenever the queue is reported SUCCESS.
                    QueueStatusText = _installationItem.PrinterItem.QueueToInstall.Name;
                    break;
                case InstallationStatus.FAILURE:
                    QueueStatusText = TextResources.TextResources.IDS_NOT_CREATED;
                    break;
            }

            switch (_installationItem.ScanStatus)
            {
                case InstallationStatus.SUCCESS:
                    ScanStatusText = string.Format("Obrefen Scanner Management Utility {0}", _installationItem.InstalledScannerVersion);
                    break;
                case InstallationStatus.FAILURE:
                    ScanStatusText = TextResources.TextResources.IDS_NOT_INSTALLED;
                    break;
            }

            switch (_installationItem.PushScanStatus)
            {
                case InstallationStatus.SUCCESS:
                    PushScanStatusText = TextResources.TextResources.IDS_COMPLETED;
                    break;
                case InstallationStatus.FAILURE:
                    PushScanStatusText = TextResources.TextResources.IDS_NOT_SETUP;
                    break;
            }

            // Only the WSDA case below changes these, so a Refresh starts again from their first
            // values.
            ActionButtonVisibility = Visibility.Collapsed;
            MoreInfoButtonVisibility = Visibility.Collapsed;
            RebootMessageVisibility = Visibility.Visible;
            // Runs after the three visibilities are reset, so only the chosen branch can change
            // them from those starting values.
            ErrorState error = CalculateErrorState();

            switch (error)
            {
                case ErrorState.OS_ERROR:
                    // Puts the item's ErrorCode into the error-code format text instead of using a
                    // fixed message.
                    ErrorString = string.Format(TextResources.TextResources.IDS_ERROR_CODE_FORMAT, _installationItem.ErrorCode);
                    break;
                case ErrorState.DOWNLOAD_ERROR:
                    ErrorString = TextResources.TextResources.IDS_FAILED_TO_INSTALL_PRINT_DRIVER;
                    break;
                case ErrorState.PRINT_QUEUE_ERROR:
                    ErrorString = TextResources.TextResources.IDS_FAILED_TO_CREATE_QUEUE;
                    break;
                case ErrorState.PORT_ERROR:
                    ErrorString = TextResources.TextResources.IDS_FAILED_TO_CREATE_PORT;
                    break;
                case ErrorState.PRINT_DRIVER_ERROR:
                    ErrorString = TextResources.TextResources.IDS_FAILED_TO_INSTALL_PRINT_DRIVER;
                    break;
                // A scanner failure also forces the install title, replacing an update title set
                // above.
                case ErrorState.SCAN_ERROR:
                    ErrorString = TextResources.TextResources.IDS_FAILED_TO_CREATE_SCANNER;
                    TitleString = TextResources.TextResources.IDS_INSTALL_INCOMPLETE;
                    break;
                case ErrorState.WSDA_ERROR:
                    TitleString = TextResources.TextResources.IDS_INSTALL_INCOMPLETE;
                    ErrorString = TextResources.TextResources.IDS_APP_AUTO_INSTALL_MSG;
                    // In SILENT mode the action button stays collapsed. The More Info button and
                    // the hidden reboot message apply in every mode.
                    ActionButtonVisibility = (_svc.CmdArgs.Mode != DRADATIAMode.SILENT) ? Visibility.Visible : Visibility.Collapsed;
                    MoreInfoButtonVisibility = Visibility.Visible;
                    RebootMessageVisibility = Visibility.Collapsed;
                    break;
                // TitleString keeps the value chosen from UpdateOperation, and the visibilities
                // keep their reset values.
                case ErrorState.UNKNOWN_ERROR:
                    break;
            }
        }

        /// <summary>
        /// Checks run in a fixed priority order and the first component whose status is FAILURE wins, so
        /// only one reason is shown even when several parts failed. With both the driver and the
        /// scanner in error, the result is PRINT_DRIVER_ERROR and the scanner reason is not shown.
        /// Reordering these checks changes which message the user sees.
        /// </summary>
        private ErrorState CalculateErrorState()
        {
            if (_installationItem.DriverStatus == InstallationStatus.FAILURE)
            {
                return ErrorState.PRINT_DRIVER_ERROR;
            }
            if (_installationItem.DesktopAppStatus == InstallationStatus.FAILURE)
            {
                return ErrorState.PRINT_DRIVER_ERROR;
            }
            if (_installationItem.ScanStatus == InstallationStatus.FAILURE)
            {
                return ErrorState.SCAN_ERROR;
            }
            if (_installationItem.QueueStatus == InstallationStatus.FAILURE)
            {
                return ErrorState.PRINT_QUEUE_ERROR;
            }
            if (_installationItem.WSDAStatus == InstallationStatus.FAILURE)
            {
               return ErrorState.WSDA_ERROR;
            }
            // Reached when no component has the status FAILURE. The caller then leaves ErrorString as it was,
            // which is empty on first display.
            return ErrorState.UNKNOWN_ERROR;
        }

        /// <summary>
        /// The base refresh runs first, then Initialize rebuilds every text and visibility from the
        /// state manager's current item. Because of this, a different installation item set on the
        /// state manager shows up here.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Initialize();
        }
        #endregion Execution

        /// <summary>
        /// These backing fields start as null, and a status line stays null until its component
        /// first reports SUCCESS or FAILURE (ScanStatusText excepted, since it gets a default).
        /// </summary>
        private string _SideloadStatusText;
        private string _DesktopStatusText;
        /// <summary>
        /// The visibility backing fields default to Visibility.Visible, the enum's zero value.
        /// Initialize does not assign them.
        /// </summary>
        private Visibility _DesktopStatusVisibility;
        private string _DriverStatusText;
        private Visibility _DriverStatusVisibility;
        private string _QueueStatusText;
        private Visibility _QueueStatusVisibility;
        private string _ScanStatusText;
        private Visibility _ScanStatusVisibility;
        /// <summary>
        /// Working reference that Initialize reads from. It holds the same item that Initialize
        /// also stores in _Installation for binding.
        /// </summary>
        private IInstallationItem _installationItem;
        private Visibility _PushScanStatusVisibility;
        private string _PushScanStatusText;
        private IInstallationItem _Installation;

        /// <summary>
        /// Set only by Initialize from WSDAStatus: the version line on SUCCESS, the failed text on
        /// FAILURE.
        /// </summary>
        public string SideloadStatusText
        {
            get { return _SideloadStatusText; }
            set
            {
                if (_SideloadStatusText != value)
                {
                    _SideloadStatusText = value;
                    OnPropertyChanged("SideloadStatusText");
                }
            }
        }

        /// <summary>
        /// Set only by Initialize from DesktopAppStatus. A FAILURE here also gives the
        /// PRINT_DRIVER_ERROR reason in CalculateErrorState.
        /// </summary>
        public string DesktopStatusText
        {
            get { return _DesktopStatusText; }
            set
            {
                if (_DesktopStatusText != value)
                {
                    _DesktopStatusText = value;
                    OnPropertyChanged("DesktopStatusText");
                }
            }
        }

        public Visibility DesktopStatusVisibility
        {
            get { return _DesktopStatusVisibility; }
            set
            {
                if (_DesktopStatusVisibility != value)
                {
                    _DesktopStatusVisibility = value;
                    OnPropertyChanged("DesktopStatusVisibility");
                }
            }
        }

        /// <summary>
        /// Holds the platform and PDL line on SUCCESS, or the failed text on FAILURE.
        /// </summary>
        public string DriverStatusText
        {
            get { return _DriverStatusText; }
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
            get { return _DriverStatusVisibility; }
            set
            {
                if (_DriverStatusVisibility != value)
                {
                    _DriverStatusVisibility = value;
                    OnPropertyChanged("DriverStatusVisibility");
                }
            }
        }

        /// <summary>
        /// On SUCCESS this is the name of the queue that was set up. On FAILURE it is the
        /// not-created text.
        /// </summary>
        public string QueueStatusText
        {
            get { return _QueueStatusText; }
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
            get { return _QueueStatusVisibility; }
            set
            {
                if (_QueueStatusVisibility != value)
                {
                    _QueueStatusVisibility = value;
                    OnPropertyChanged("QueueStatusVisibility");
                }
            }
        }

        /// <summary>
        /// Set twice in Initialize when ScanStatus is SUCCESS or FAILURE, so a change event can
        /// fire twice in one pass.
        /// </summary>
        public string ScanStatusText
        {
            get { return _ScanStatusText; }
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
            get { return _ScanStatusVisibility; }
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
            get { return _PushScanStatusVisibility; }
            set
            {
                if (_PushScanStatusVisibility != value)
                {
                    _PushScanStatusVisibility = value;
                    OnPropertyChanged("PushScanStatusVisibility");
                }
            }
        }

        /// <summary>
        /// Only SUCCESS and FAILURE give it text: completed or not set up.
        /// </summary>
        public string PushScanStatusText
        {
            get { return _PushScanStatusText; }
            set
            {
                if (_PushScanStatusText != value)
                {
                    _PushScanStatusText = value;
                    OnPropertyChanged("PushScanStatusText");
                }
            }
        }

        /// <summary>
        /// Exposes the whole installation item so the view can bind to its members directly. Change
        /// is detected by reference, not by contents.
        /// </summary>
        public IInstallationItem Installation
        {
            get { return _Installation; }
            set
            {
                if (_Installation != value)
                {
                    _Installation = value;
                    OnPropertyChanged("Installation");
                }
            }
        }
    }
}
