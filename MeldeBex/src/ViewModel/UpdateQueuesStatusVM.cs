/*
 * Drives the status screen shown while a printer's queues are updated. Refresh resets the screen
 * and starts a timer, and each tick advances a small state machine through initializing,
 * configuring and downloading. The machine then starts the update through the installation
 * service. From then on, changes on the installation item steer the status text and step, and the
 * service's completion event unhooks both handlers and moves to the fail or completion state. The
 * shared flag _isTaskComplete gates the timer: a tick advances only while it is true, and it is
 * cleared while the driver update runs.
 */
using System;
using System.Windows;

using System.Runtime.CompilerServices;
using MeldeBex.View;
using System.Windows.Input;
using System.Windows.Threading;
using MeldeBex.TextResources;
using System.Windows.Controls;
using System.ComponentModel;

namespace MeldeBex.ViewModel
{
    internal class UpdateQueuesStatusVM : StatusBaseVM
    {
        public UpdateQueuesStatusVM(IServiceProvider sp, IServices viewModelServices) : base(sp, viewModelServices)
        {
        }
        /// <summary>
        /// Puts the screen back at its first step and binds the currently selected printer; Refresh
        /// calls it before starting the timer.
        /// </summary>
        protected override void Initialize()
        {
            _currentStatusState = StatusState.STATUS_INITIALIZING;
            StatusDisplayString = TextResources.TextResources.IDS_GETTING_SYSTEM_INFO;
            SelectedItem = _svc.Printers.GetSelectedPrinter();
            SetDevice(this.SelectedItem);
        }
        /// <summary>
        /// The timer is stopped on every tick and restarted only when the current step is done.
        /// While _isTaskComplete is false, ticks stop until another handler restarts the timer.
        /// </summary>
        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            StopTimer();
            if (_isTaskComplete)
            {
                StartTimer();
                GoToNextStatusState();
            }
        }
        /// <summary>
        /// Each call moves exactly one step. On a device that is not ARM64, or for a printer not
        /// recommended for V4, successive ticks go initializing, configuring, downloading,
        /// installing print driver. On ARM64 with V4 recommended, configuring jumps straight to
        /// installing. In both paths UpdatePrintDrivers starts the work and clears _isTaskComplete.
        /// </summary>
        private void GoToNextStatusState()
        {
            switch (_currentStatusState)
            {
                case StatusState.STATUS_INITIALIZING:
                    _currentStatusState = StatusState.STATUS_CONFIGURING;
                    StatusDisplayString = TextResources.TextResources.IDS_GETTING_PRINTER_PROFILE;
                    StartTimer();
                    _isTaskComplete = true;
                    break;
                case StatusState.STATUS_CONFIGURING:
                    if (_svc.Env.IsArm64Device() && _svc.Printers.GetSelectedPrinter().RecommendedPlatformVersion == PlatformVersion.V4)
                    {
                        _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                        StartTimer();
                        UpdatePrintDrivers();
                        _isTaskComplete = false;
                    }
                    else
                    {
                        _currentStatusState = StatusState.STATUS_DOWNLOADING;
                        StatusDisplayString = TextResources.TextResources.IDS_DOWNLOADING_FILES;
                        StartTimer();
                        _isTaskComplete = true;
                    }

                    break;
                case StatusState.STATUS_DOWNLOADING:
                    _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                    StartTimer();
                    UpdatePrintDrivers();
                    _isTaskComplete = false;
                    break;
                case StatusState.STATUS_INSTALLING_PRINT_DRIVER:
                    // Reached again when the update reports completion. A requested scan driver
                    // adds one more timed step before the screen is left.
                    if (_svc.StateManager.InstallationItem.CurrentInstallationData.ScanDriverInstallation == ScanInstallRequestStatus.INSTALL_REQUESTED)
                    {
                        _currentStatusState = StatusState.STATUS_INSTALLING_SCAN_DRIVER;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_SCANNER;
                        StartTimer();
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
                // The desktop steps are set only by OnUpdatePropertyChanged and are not advanced
                // here.
                case StatusState.STATUS_DOWNLOADING_DESKTOP:
                case StatusState.STATUS_INSTALLING_DESKTOP:
                default:
                    break;
            }
        }
        /// <summary>
        /// Creates the installation item if it is absent and marks the run as non-custom. Both
        /// handlers are subscribed before PerformUpdateOperation so that events raised during the
        /// operation are caught.
        /// </summary>
        private void UpdatePrintDrivers()
        {
            IPrinterItem selectedPrinter = _svc.Printers.GetSelectedPrinter();
            IInstallationSvc installation = _svc.Installation;
            if (ViewUtility.Svcs.StateManager.InstallationItem == null)
            {
                ViewUtility.Svcs.StateManager.InstallationItem = installation.InitializeInstallationItem(selectedPrinter);
            }
            ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData.CustomInstall = false;
            // The service is shared by every install screen, so the completion handler removes
            // itself and the item's handler when it fires.
            installation.PrinterInstallationComplete += PrinterQueuesUpdateComplete;
            ViewUtility.Svcs.StateManager.InstallationItem.PropertyChanged += OnUpdatePropertyChanged;
            installation.PerformUpdateOperation(ViewUtility.Svcs.StateManager.InstallationItem);
        }
        /// <summary>
        /// Ignored once the app is already in the fail state, and only InstallationState changes
        /// are handled. Download and install states update the text and _currentStatusState, so
        /// later processing continues from the matching step.
        /// </summary>
        private void OnUpdatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_svc.StateManager.GetCurrentState() == DradatiaState.FailState)
            {
                return;
            }
            if (e.PropertyName == "InstallationState")
            {
                switch (_svc.StateManager.InstallationItem.InstallationState)
                {
                    case InstallationState.ALREADY_OPENED:
                    case InstallationState.DOWNLOADING_DRIVER:
                        StatusDisplayString = TextResources.TextResources.IDS_DOWNLOADING_FILES;
                        break;
                    case InstallationState.DOWNLOADING_DESKTOP_APP:
                        StatusDisplayString = string.Format(TextResources.TextResources.IDS_INSTALLING_PRINTER, TextResources.TextResources.IDS_OBREFEN_PRINT_EXPERIENCE_APPLICATION);
                        break;

                    case InstallationState.INSTALLING_DESKTOP_APP:
                        _currentStatusState = StatusState.STATUS_INSTALLING_DESKTOP;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                        break;

                    case InstallationState.DOWNLOADING_PRINT_V4_HFPP_DRIVER:
                        _currentStatusState = StatusState.STATUS_DOWNLOADING;
                        break;

                    // The V4 HFPP install restarts the timer with _isTaskComplete false, so ticks
                    // pause until completion sets it back to true.
                    case InstallationState.INSTALLING_PRINT_V4_HFPP_DRIVER:
                        _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                        StartTimer();
                        _isTaskComplete = false;
                        break;
                    case InstallationState.INSTALLING_DRIVER:
                        _currentStatusState = StatusState.STATUS_INSTALLING_PRINT_DRIVER;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_PRINTER_2;
                        break;

                    case InstallationState.INSTALLING_SCANNER:
                        _currentStatusState = StatusState.STATUS_INSTALLING_SCAN_DRIVER;
                        StatusDisplayString = TextResources.TextResources.IDS_INSTALLING_SCANNER;
                        break;


                    // Success and errors both end the step. GoToNextStatusState then runs from the
                    // current step; for example, installing a print driver with no scan request
                    // calls GoToNextState, which picks the fail screen for COMPLETED_WITH_ERRORS.
                    case InstallationState.SUCCESSFULLY_COMPLETED:
                    case InstallationState.COMPLETED_WITH_ERRORS:
                        _isTaskComplete = true;
                        GoToNextStatusState();
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Removing both handlers means the next UpdatePrintDrivers call adds fresh subscriptions
        /// instead of stacking duplicates on the shared service.
        /// </summary>
        private void PrinterQueuesUpdateComplete(object sender, EventArgs e)
        {
            _svc.Installation.PrinterInstallationComplete -= PrinterQueuesUpdateComplete;
            _svc.StateManager.InstallationItem.PropertyChanged -= OnUpdatePropertyChanged;
            _isTaskComplete = true;
            GoToNextState();
        }

        /// <summary>
        /// Clears the wait cursor that Refresh set and stops the timer. It then routes to FailState
        /// only when the item ended with errors, and to InstallationComplete otherwise.
        /// </summary>
        private void GoToNextState()
        {
            Mouse.OverrideCursor = null;
            _dispatcherTimer.Stop();
            if (_svc.StateManager.InstallationItem.InstallationState == InstallationState.COMPLETED_WITH_ERRORS)
            {
                _svc.StateManager.GoToState(DradatiaState.FailState, true, false);
            }
            else
            {
                _svc.StateManager.GoToState(DradatiaState.InstallationComplete, true, false);
            }
        }

        /// <summary>
        /// The order matters here: Initialize resets the step, the tick handler is hooked, the
        /// timer starts, and _isTaskComplete is set true so the first tick advances. The wait
        /// cursor stays until GoToNextState clears it.
        /// </summary>
        public override void Refresh()
        {
            Initialize();
            HookTimer(OnDispatcherTimerTick, default);
            StartTimer();
            _isTaskComplete = true;
            Mouse.OverrideCursor = Cursors.Wait;
        }
    }
}
