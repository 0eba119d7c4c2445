using SmartStartInterfaces;
using System;
using System.Windows.Input;
using MeldeBex.TextResources;
using MeldeBex.View;

namespace MeldeBex.ViewModel
{
    public class QuickInstallStatusVM : StatusBaseVM
    {
        public QuickInstallStatusVM(IServiceProvider sp, IServices viewModelServices)
            : base(sp, viewModelServices)
        {

        }

        protected override void Initialize()
        {
            _currentStatusState = StatusState.STATUS_INITIALIZING;
            StatusDisplayString = TextResources.TextResources.IDS_GETTING_SYSTEM_INFO;

            if (_svc.CmdArgs.Mode == DRADATIAMode.NORMAL)
            {
                // open/launch
                SelectedItem = _svc.Printers.GetSelectedPrinter();
            }
            else
            {
                // waiting to 'lock' on
                SelectedItem = _svc.Printers.GetSelectedPrinter();

                // dont have data yet, but should
                if (SelectedItem == null)
                {
                    SelectedItem = _svc.Printers.GetTargetedDeviceForConnectToMe(out _);
                }

                // Neither the selected printer nor the targeted device was found, so the wizard
                // falls back to normal mode and the welcome screen. SetDevice below still runs
                // with whatever SelectedItem holds.
                if (SelectedItem == null)
                {
                    // reset back to start
                    _svc.CmdArgs.Mode = DRADATIAMode.NORMAL;

                    // to restart the auto-open timer as we are resetting to the launch again
                    _svc.Discovery.Reset();

                    _svc.StateManager.GoToState(DradatiaState.Eula, true, false);
                }
            }

            SetDevice(_selectedItem);

            // The install runs on the installation item of the selected printer. Driver selection
            // and the install screen's quick install make it; a custom install, or an install
            // from a queue row, has none yet, so it is made here.
            if (_selectedItem != null && _svc.StateManager.InstallationItem?.PrinterItem != _selectedItem)
            {
                _svc.StateManager.InstallationItem = _svc.Installation.InitializeInstallationItem(_selectedItem);
            }
        }

        /// <summary>
        /// Will be called at a regular interval
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">not used</param>
        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped on every tick and restarted only while _isTaskComplete is true,
            // so one tick advances one status state. A step that sets the flag to false lets the
            // timer lapse until an installation event takes over.
            StopTimer("OnDispatcherTimerTick");

            if (_isTaskComplete)
            {
                StartTimer("OnDispatcherTimerTick");
                // need to move to a new state
                GoToNextStatusState();
            }
        }

        /// <summary>
        /// Go to the next status state to be displayed
        /// </summary>
        private void GoToNextStatusState()
        {
            switch (_currentStatusState)
            {
                case StatusState.STATUS_INITIALIZING:
                    _currentStatusState = StatusState.STATUS_CONFIGURING;
                    StatusDisplayString = TextResources.TextResources.IDS_GETTING_PRINTER_PROFILE;
                    StartTimer("GoToNextStatusState"); // to simulate next task
                    _isTaskComplete = true;
                    break;
                case StatusState.STATUS_CONFIGURING:
                    // Get the printer info and decide
                    // on the next state to move to dependent
                    // upon whether it needs to download files or not
                    if ((!_svc.Env.IsAppRunningAsAdmin && _svc.Printers.GetSelectedPrinter().RecommendedDriverFound) ||
                        (_svc.Env.IsArm64Device() && _svc.Printers.GetSelectedPrinter().RecommendedPlatformVersion == PlatformVersion.V4))
                    {
                        _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                        StartTimer("GoToNextStatusState");

                        InstallPrintDriver();

                        // The flag is false so the next tick stops the timer. Progress then comes
                        // from OnInstallationPropertyChanged and PrinterInstallationComplete.
                        _isTaskComplete = false;
                    }
                    else
                    {
                        _currentStatusState = StatusState.STATUS_DOWNLOADING;
                        StatusDisplayString = TextResources.TextResources.IDS_DOWNLOADING_FILES;
                        StartTimer("GoToNextStatusState"); // to simulate next task
                        _isTaskComplete = true;
                    }
                    break;
                case StatusState.STATUS_DOWNLOADING:
                    _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                    StartTimer("GoToNextStatusState");

                    InstallPrintDriver();

                    _isTaskComplete = false;
                    break;
                case StatusState.STATUS_INSTALLING_PRINT_DRIVER:
                    // If a scan driver install is in progress, the scan status is shown for one
                    // more tick before leaving. Otherwise the step leaves at once.
                    if (_svc.StateManager.InstallationItem.CurrentInstallationData.ScanDriverInstallation == ScanInstallRequestStatus.INSTALL_REQUESTED)
                    {
                        _currentStatusState = StatusState.STATUS_INSTALLING_SCAN_DRIVER;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_SCANNER;
                        StartTimer("GoToNextStatusState");
                        _isTaskComplete = true;
                    }
                    else
                    {
                        GoToNextState();
                    }
                    break;
                case StatusState.STATUS_INSTALLING_SCAN_DRIVER:
                    GoToNextState();
                    break;
                // Desktop states are entered only through installation events, and ticks in them
                // change nothing.
                case StatusState.STATUS_DOWNLOADING_DESKTOP:
                case StatusState.STATUS_INSTALLING_DESKTOP:
                    break;
            }
        }

        /// <summary>
        /// Install the print driver
        /// </summary>
        private void InstallPrintDriver()
        {
            IPrinterItem selectedDevice = _svc.Printers.GetSelectedPrinter();
            IInstallationSvc installService = _svc.Installation;
            // InstallQueue is set on the installation data before the operation starts.
            ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData.InstallQueue = true;

            // The service is shared by every install screen, so the completion handler removes
            // itself and the item's handler when it fires.
            installService.PrinterInstallationComplete += PrinterInstallationComplete;
            ViewUtility.Svcs.StateManager.InstallationItem.PropertyChanged += OnInstallationPropertyChanged;
            // The callback hands over the operation's cancellation source. It is passed to
            // App.SideloadCanceller on the UI thread through EnsureDispatch.
            installService.PerformInstallationOperation(ViewUtility.Svcs.StateManager.InstallationItem, (System.Threading.CancellationTokenSource token) =>
            {
                ViewUtility.Svcs.EnsureDispatch(delegate
                {
                    App.SideloadCanceller(token);
                });
            });

            // The device captured before the operation started is the one added to the discovered
            // printers.
            _svc.Printers.AddDiscoveredPrinter(selectedDevice);
        }

        /// <summary>
        /// Event handler for the property change event of the installation item
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Property change event arguments</param>
        private void OnInstallationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IInstallationItem.InstallationState):
                    switch (_svc.StateManager.InstallationItem.InstallationState)
                    {
                        case InstallationState.Initializing:
                        case InstallationState.Downloaded:
                            StatusDisplayString = TextResources.TextResources.IDS_DOWNLOADING_FILES;
                            break;
                        case InstallationState.InstallingApplication:
                            StatusDisplayString = string.Format(TextResources.TextResources.IDS_INSTALLING_PRINTER, TextResources.TextResources.IDS_OBREFEN_PRINT_EXPERIENCE_APPLICATION);
                            break;
                        case InstallationState.INSTALLING_DESKTOP_APP:
                            _currentStatusState = StatusState.STATUS_INSTALLING_DESKTOP;
                            StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                            break;
                        case InstallationState.DOWNLOADING_DRIVER:
                            _currentStatusState = StatusState.STATUS_DOWNLOADING;
                            break;
                        case InstallationState.INSTALLING_DRIVER:
                            _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                            StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                            // The timer restarts with the flag false, so its next tick just stops
                            // it again.
                            StartTimer("OnInstallationPropertyChanged");
                            _isTaskComplete = false;
                            break;
                        case InstallationState.InstallingPrinterDriverFailDriverDlByEmbSrv:
                            _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                            StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                            break;
                        case InstallationState.INSTALLING_SCANNER:
                            _currentStatusState = StatusState.STATUS_INSTALLING_SCAN_DRIVER;
                            StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_SCANNER;
                            break;
                        // Both finish and cancel mark the task complete. GoToNextState then routes
                        // a cancel to the error exit.
                        case InstallationState.SUCCESSFULLY_COMPLETED:
                        case InstallationState.AddPrinterInstallationCancelled:
                            _isTaskComplete = true;
                            break;
                    }
                    break;
                case nameof(IInstallationItem.SetupScanTo):
                    // Scan-to setup is entered as soon as the installation item asks for it,
                    // without waiting for the install to finish.
                    if (_svc.StateManager.InstallationItem.SetupScanTo)
                    {
                        _svc.StateManager.GoToState(DradatiaState.SetupSmbScanPath, true, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Event handler for the installation complete event of the printer
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">event args - empty</param>
        private void PrinterInstallationComplete(object sender, EventArgs e)
        {
            _svc.Installation.PrinterInstallationComplete -= PrinterInstallationComplete;
            _svc.StateManager.InstallationItem.PropertyChanged -= OnInstallationPropertyChanged;
            // The flag is set before leaving in case a timer tick is still pending.
            _isTaskComplete = true;
            GoToNextState();
        }

        /// <summary>
        /// Refreshes the state
        /// </summary>
        public override void Refresh()
        {
            // Initialize runs before the timer is hooked so SelectedItem and the first status text
            // exist before any tick. Setting _isTaskComplete to true lets the first tick leave
            // STATUS_INITIALIZING.
            Initialize();
            // Without a printer Initialize has gone back to the start, so nothing is installed.
            if (SelectedItem == null)
                return;

            // Create the timer.
            HookTimer(OnDispatcherTimerTick);
            StartTimer("Refresh");

            _isTaskComplete = true;
            // The wait cursor stays until GoToNextState clears it.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Go to the next state
        /// </summary>
        protected virtual void GoToNextState()
        {
            // The cursor is cleared and the timer stopped so no later tick moves the status
            // machine after the step changes.
            Mouse.OverrideCursor = null;
            _dispatcherTimer.Stop();

            // Cancellation is checked first, so a cancelled install never reaches scan or
            // secondary setup.
            if (_svc.StateManager.InstallationItem.InstallationState == InstallationState.AddPrinterInstallationCancelled)
            {
                _svc.StateManager.GoToState(DradatiaState.FailState, true, false);
                return;
            }

            // Scan-to setup follows only for printers that support it and only when the install
            // was not offline. Every other case goes to the secondary step.
            if (_svc.StateManager.InstallationItem.PrinterItem.ScanToSupported && !_svc.StateManager.InstallationItem.CurrentInstallationData.OfflineInstall)
            {
                _svc.StateManager.GoToState(DradatiaState.SetupSmbScanPath, false, false);
            }
            else
            {
                _svc.StateManager.GoToState(DradatiaState.InstallationComplete, true, true);
            }
        }
    }
}
