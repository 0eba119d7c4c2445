/*
 * Shows one wizard page for a driver choice: platform type, page description language or scan
 * software. A subclass picks the screen in SetCurrentScreen. Refresh then reloads the selected
 * printer's name and model, asks the subclass again and fills WizardData with that screen's
 * header, body and button texts. Both button handlers call OnValueSelected, which writes the
 * choice into the active installation's data and asks the state manager for the next page.
 * _currentScreen links all three steps, so SetCurrentScreen must run before the texts are built or
 * a choice is handled.
 */
using System.ComponentModel;
using MeldeBex.Model;
using MeldeBex.TextResources;
using System.Windows;

namespace MeldeBex.ViewModel
{
    using TextResources = MeldeBex.TextResources.TextResources;

    public abstract class DriverAttributeSelectorBaseVM : BlankVM, IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only through SelectedItem in Initialize, which reads DisplayName and ModelName from
        /// it at once, so GetSelectedPrinter must return a printer there.
        /// </summary>
        protected IPrinterItem _selectedPrintItem;

        protected IServices _svc;

        /// <summary>
        /// Starts as INIT, the enum's first member. INIT and DONE have no case in
        /// UpdateWizardUIData or in the storing switch, so they change no text and store nothing.
        /// In the navigation switch they take the default branch.
        /// </summary>
        protected AttributeScreen _currentScreen;

        /// <summary>
        /// Created once and never replaced: UpdateWizardUIData changes its properties in place, so
        /// views bound to WizardData keep the same object.
        /// </summary>
        private WizardViewData _wizardViewData = new WizardViewData();
        /// <summary>
        /// Both names start empty, so bound text shows nothing until Refresh copies the printer's
        /// values in.
        /// </summary>
        protected string _deviceTypeString = "";
        protected string _deviceName = "";

        /// <summary>
        /// Read in the constructor and again in Initialize, so a Refresh picks up whatever
        /// installation item the state manager holds at that moment.
        /// </summary>
        protected IInstallationItem _activeInstallation;

        /// <summary>
        /// Must set _currentScreen. Initialize calls it before UpdateWizardUIData, which depends on
        /// its result.
        /// </summary>
        protected abstract void SetCurrentScreen();

        public DriverAttributeSelectorBaseVM(IServices viewModelServices) : base(viewModelServices, false)
        {
            _svc = viewModelServices;
            _activeInstallation = _svc.StateManager.InstallationItem;
        }

        public WizardViewData WizardData
        {
            get => _wizardViewData;
        }

        /// <summary>
        /// A plain auto-property with no change notification, and nothing in this class reads it.
        /// </summary>
        public string IpAddress { get; set; }

        public string DeviceTypeString 
        {
            get => _deviceTypeString;
            set
            {
                // String inequality compares values, so assigning the same text again raises no
                // PropertyChanged.
                if (_deviceTypeString != value)
                {
                    _deviceTypeString = value;
                    OnPropertyChanged("DeviceTypeString");
                }
            } 
        
        }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                if (_deviceName != value)
                {
                    _deviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }

        }

        public IPrinterItem SelectedItem
        {
            get => _selectedPrintItem;
            set
            {
                // IPrinterItem is an interface, so != compares references: a different object with
                // the same data still raises the notification.
                if (_selectedPrintItem != value)
                {
                    _selectedPrintItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        private void Initialize()
        {
            // Refreshed first because the subclasses' SetCurrentScreen reads _activeInstallation
            // and its capabilities.
            _activeInstallation = _svc.StateManager.InstallationItem;
            SelectedItem = _svc.Printers.GetSelectedPrinter();
            DeviceName = _selectedPrintItem.DisplayName; 
            DeviceTypeString = _selectedPrintItem.ModelName;
         
            // Called again although the subclass constructors already call it, so the screen
            // reflects state at Refresh time. For example, the PDL page then follows the platform
            // chosen on the type page.
            SetCurrentScreen();
            this.UpdateWizardUIData();
        }

        private void UpdateWizardUIData()
        {
            // Screens that collapse the alternative button leave ChangedValueButtonText unchanged,
            // so it keeps the text of an earlier screen.
            switch (_currentScreen)
            {
                case AttributeScreen.OS_V4:
                    WizardData.HeaderText = TextResources.IDS_OPERATING_SYSTEM;
                    // GetOSString fills the format's placeholder. On Windows 11 this format gets
                    // the literal "Windows 11", and on an unknown OS it gets an empty string.
                    WizardData.BodyText = string.Format(TextResources.IDS_DETECTED_WINDOWS_10_FORMAT, GetOSString());
                    WizardData.MoreInfoButtonVisibility = Visibility.Visible;
                    WizardData.RecommendedButtonText =  TextResources.IDS_CONTINUE_WITH_TYPE_4_B;
                    WizardData.ChangedButtonVisibility = Visibility.Visible;
                    WizardData.ChangedValueButtonText = TextResources.IDS_SWITCH_TO_TYPE_3_2;
                    break;
                case AttributeScreen.OS_V3:
                    WizardData.HeaderText = TextResources.IDS_OPERATING_SYSTEM;
                    WizardData.BodyText = string.Format(TextResources.IDS_DETECTED_WINDOWS_7_FORMAT, GetOSString());
                    WizardData.MoreInfoButtonVisibility = Visibility.Collapsed;
                    WizardData.RecommendedButtonText =  TextResources.IDS_CONTINUE_WITH_TYPE_3;
                    WizardData.ChangedButtonVisibility = Visibility.Collapsed;
                    break;
                case AttributeScreen.OS_V3_PASSTHROUGH:
                    WizardData.HeaderText = TextResources.IDS_OPERATING_SYSTEM;
                    WizardData.BodyText = string.Format(TextResources.IDS_WIN10_AND_PS_PASSTHROUGH_FORMAT, GetOSString());
                    WizardData.MoreInfoButtonVisibility = Visibility.Visible;
                    WizardData.RecommendedButtonText = TextResources.IDS_CONTINUE_WITH_TYPE_3;
                    WizardData.ChangedButtonVisibility = Visibility.Visible;
                    WizardData.ChangedValueButtonText = TextResources.IDS_SWITCH_TO_TYPE_4_2;
                    break;
                case AttributeScreen.OS_GPD:
                    WizardData.HeaderText = TextResources.IDS_OPERATING_SYSTEM;
                    WizardData.BodyText = TextResources.IDS_NO_PRODUCT_SPECIFIC_DRIVER;
                    WizardData.MoreInfoButtonVisibility = Visibility.Collapsed;
                    WizardData.RecommendedButtonText = TextResources.IDS_CONTINUE_WITH_GPD;
                    WizardData.ChangedButtonVisibility = Visibility.Collapsed;
                    break;
                case AttributeScreen.PDL_PCL6:
                    WizardData.HeaderText =  TextResources.IDS_PDL_PAGE_DESCRIPTION_LANGUAGE;
                    WizardData.BodyText = TextResources.IDS_RECOMMEND_PCL_BODY;
                    WizardData.MoreInfoButtonVisibility = Visibility.Collapsed;
                    WizardData.RecommendedButtonText =  TextResources.IDS_CONTINUE_WITH_PCL_6;
                    WizardData.ChangedButtonVisibility = Visibility.Visible;
                    WizardData.ChangedValueButtonText = TextResources.IDS_SWITCH_TO_PS;
                    break;
                case AttributeScreen.PDL_PCL6_NO_PS:
                    WizardData.HeaderText = TextResources.IDS_PDL_PAGE_DESCRIPTION_LANGUAGE;
                    WizardData.BodyText = TextResources.IDS_RECOMMEND_PCL6_TEXT;
                    WizardData.MoreInfoButtonVisibility = Visibility.Collapsed;
                    WizardData.RecommendedButtonText = TextResources.IDS_CONTINUE_WITH_PCL_6;
                    WizardData.ChangedButtonVisibility = Visibility.Visible;
                    WizardData.ChangedValueButtonText = TextResources.IDS_SWITCH_TO_PCL5;
                    break;
                case AttributeScreen.PDL_PS:
                    WizardData.HeaderText = TextResources.IDS_PDL_PAGE_DESCRIPTION_LANGUAGE;
                    WizardData.BodyText = TextResources.IDS_RECOMMEND_PS_BODY;
                    WizardData.MoreInfoButtonVisibility = Visibility.Collapsed;
                    WizardData.RecommendedButtonText = TextResources.IDS_CONTINUE_WITH_POSTSCRIPT_2;
                    WizardData.ChangedButtonVisibility = Visibility.Visible;
                    WizardData.ChangedValueButtonText = TextResources.IDS_SWITCH_TO_PCL_6;
                    break;
                case AttributeScreen.SCAN:
                    WizardData.HeaderText = TextResources.IDS_SCAN_SOFTWARE;
                    WizardData.BodyText = TextResources.IDS_RECOMMEND_SCAN_BODY;
                    WizardData.MoreInfoButtonVisibility = Visibility.Collapsed;
                    WizardData.RecommendedButtonText =TextResources.IDS_INSTALL_SCAN_DRIVERS;
                    WizardData.ChangedButtonVisibility = Visibility.Visible;
                    WizardData.ChangedValueButtonText = TextResources.IDS_DO_NOT_INSTALL_SCAN_DRIVERS;
                    break;
            }
        }

        private string GetOSString()
        {
            // Windows 11 returns a fixed English literal instead of a text resource. Any OS type
            // not listed gives an empty string.
            switch (_svc.Env.GetCurrentOSType())
            {
                case OSTypes.Windows11:
                    return "Windows 11";
                case OSTypes.Windows10:
                    return TextResources.IDS_WINDOWS_10;
                case OSTypes.Windows7:
                        return TextResources.IDS_WINDOWS_7;
                case OSTypes.Windows8:
                    return TextResources.IDS_WINDOWS_8;
                case OSTypes.Windows81:
                    return TextResources.IDS_WINDOWS_8_DOT_1;
                default:
                    return "";
            }
        }

        /// <summary>
        /// The queue name is cleared before showing the printer and its queue ready to install. The
        /// two flags on GoToState keep their meaning as defined by the state manager.
        /// </summary>
        protected void OnAttributeSelectionCompleted()
        {
            // Runs before GoToState, so the ReadyToInstall page starts with no queue name set.
            _activeInstallation.UpdateQueueName(null);
            _svc.StateManager.GoToState(DradatiaState.ReadyToInstall, true, false);
        }

        /// <summary>
        /// The recommended button: stores the value this screen recommends, then moves on.
        /// </summary>
        public void OnAcceptRecommendedValue()
        {
            OnValueSelected(true);
        }

        /// <summary>
        /// The alternative button: stores the other value this screen offers, then moves on.
        /// </summary>
        public void OnChangeValue()
        {
            OnValueSelected(false);
        }

        /// <summary>
        /// Writes the choice into the installation data, then goes to the next page: type, PDL,
        /// scan (only when the device can scan), and then the end of the selection.
        /// </summary>
        private void OnValueSelected(bool recommended)
        {
            // The first switch stores the choice and the second picks the next page. The two must
            // stay in step for every screen.
            IInstallationData data = _activeInstallation.CurrentInstallationData;
            switch (_currentScreen)
            {
                case AttributeScreen.OS_V4:
                    data.PlatformToInstall = recommended ? PlatformVersion.V4 : PlatformVersion.V3;
                    break;
                case AttributeScreen.OS_V3:
                // OS_V3 and OS_GPD store V3 whichever button was pressed, because those screens
                // collapse the alternative button.
                case AttributeScreen.OS_GPD:
                    data.PlatformToInstall = PlatformVersion.V3;
                    break;
                case AttributeScreen.OS_V3_PASSTHROUGH:
                    data.PlatformToInstall = recommended ? PlatformVersion.V3 : PlatformVersion.V4;
                    break;
                case AttributeScreen.PDL_PCL6:
                    data.PDLToInstall = recommended ? PDL.PCL6 : PDL.PS;
                    break;
                case AttributeScreen.PDL_PCL6_NO_PS:
                    data.PDLToInstall = recommended ? PDL.PCL6 : PDL.PCL;
                    break;
                case AttributeScreen.PDL_PS:
                    data.PDLToInstall = recommended ? PDL.PS : PDL.PCL6;
                    break;
                case AttributeScreen.SCAN:
                    data.ScanDriverInstallation = recommended ? ScanInstallRequestStatus.INSTALL_REQUESTED : ScanInstallRequestStatus.NO_INSTALL_REQUESTED;
                    break;
            }

            switch (_currentScreen)
            {
                case AttributeScreen.OS_V4:
                case AttributeScreen.OS_V3:
                case AttributeScreen.OS_GPD:
                case AttributeScreen.OS_V3_PASSTHROUGH:
                    // Every type screen leads to the PDL page, with both GoToState flags true as
                    // on the scan step.
                    _svc.StateManager.GoToState(DradatiaState.DriverSelectionPdl, true, true);
                    break;
                case AttributeScreen.SCAN:
                    OnAttributeSelectionCompleted();
                    break;
                // Reached from the three PDL screens, and also from INIT or DONE. For example,
                // choosing PDL_PS's recommended button stores PS, then goes to the scan page if
                // the device scans, otherwise it completes the selection.
                default:
                    if (_activeInstallation.InstallationCapabilities.IsScanSupported)
                        _svc.StateManager.GoToState(DradatiaState.DriverSelectionScan, true, true);
                    else
                        OnAttributeSelectionCompleted();
                    break;
            }
        }

        public override void Refresh()
        {
            // The only caller of Initialize, so the printer and texts are loaded only when Refresh
            // runs, not by the constructor.
            Initialize();
        }

        /// <summary>
        /// Marks which question the page shows. The OS_ values belong to the type page, PDL_ to the
        /// PDL page and SCAN to the scan page.
        /// </summary>
        public enum AttributeScreen
        {
            INIT,
            OS_V4,
            OS_V3,
            OS_V3_PASSTHROUGH,
            OS_GPD,
            PDL_PS,
            PDL_PCL6,
            PDL_PCL6_NO_PS,
            SCAN,
            DONE,
        }
    }
}
