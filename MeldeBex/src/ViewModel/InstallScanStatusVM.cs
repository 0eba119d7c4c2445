namespace MeldeBex.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using MeldeBex.TextResources;
    using MeldeBex.View;

    /// <summary>
    /// Status screen that drives scan driver installation through a timer-based state machine, then
    /// moves to the scan software or print driver screen.
    /// </summary>
    public class InstallScanStatusVM : StatusBaseVM
    {
        public InstallScanStatusVM(IServiceProvider sp, IServices viewModelServices) : base(sp, viewModelServices)
        {
        }


        #region private Data

        private IInstallationItem _watchedInstallationItem;

        #endregion

        protected override void Initialize()
        {
            _currentStatusState = StatusState.STATUS_INITIALIZING;
            StatusDisplayString = TextResources.IDS_GETTING_SYSTEM_INFO;

            SelectedItem = _svc.Printers.GetSelectedPrinter();
            // Replaces the shared installation item with a fresh one for the selected printer
            // before any status steps run.
            ViewUtility.Svcs.StateManager.InstallationItem = _svc.Installation.InitializeInstallationItem(SelectedItem);
            SetDevice(_selectedItem);
        }

        #region public methods

        public override void Refresh()
        {
            Initialize();
            HookTimer(OnDispatcherTimerTick);
            StartTimer("Refresh");
            // Marks the task complete so the first timer tick moves from initializing to the next
            // state.
            _isTaskComplete = true;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        #endregion



        #region private methods

        /// <summary>
        /// Called when the dispatcher timer interval elapses. The app waits until a task is complete before
        /// continuing to the next task.
        /// </summary>
        /// <param name="sender">The dispatcher timer</param>
        /// <param name="e">Empty event args</param>
        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped on every tick and restarted only while no task is pending. This
            // keeps a long install from being re-entered by later ticks.
            StopTimer(nameof(OnDispatcherTimerTick));
            if (_isTaskComplete)
            {
                StartTimer(nameof(OnDispatcherTimerTick));
                GoToNextStatusState();
            }
        }



        /// <summary>
        /// Called when the dispatcher timer interval elapses.  The app waits until a task is complete before
        /// continuing to the next task.
        /// </summary>
        private void GoToNextStatusState()
        {
            switch (_currentStatusState)
            {
                case StatusState.STATUS_INITIALIZING:
                    _currentStatusState = StatusState.STATUS_CONFIGURING;
                    StatusDisplayString = TextResources.IDS_GETTING_PRINTER_PROFILE;
                    StartTimer();
                    // Configuring has no real work, so it is marked complete and the next tick
                    // starts the download.
                    _isTaskComplete = true;
                    break;
                case StatusState.STATUS_CONFIGURING:
                    {
                        _currentStatusState = StatusState.STATUS_DOWNLOADING;
                        StatusDisplayString = TextResources.IDS_DOWNLOADING_FILES;
                        // Ticks stop advancing until the installation events report progress.
                        _isTaskComplete = false;
                        InstallScanDriver(ViewUtility.Svcs.StateManager.InstallationItem);
                    }
                    break;
                case StatusState.STATUS_DOWNLOADING:
                    _currentStatusState = StatusState.STATUS_INSTALLING_SCAN_DRIVER;
                    StatusDisplayString = TextResources.IDS_INSTALLING_SCANNER;
                    StartTimer();
                    _isTaskComplete = false;
                    break;
                case StatusState.STATUS_INSTALLING_SCAN_DRIVER:
                    GoToNextState();
                    break;
                case StatusState.STATUS_DOWNLOADING_DESKTOP:
                case StatusState.STATUS_INSTALLING_DESKTOP:
                case StatusState.STATUS_INSTALLING_PRINT_DRIVER:
                    break;
            }
        }

        /// <summary>
        /// GoToNextState is called when all tasks have completed. 
        /// GoToNextState is responsible for navigating to the next screen.
        /// </summary>
        private void GoToNextState()
        {
            Mouse.OverrideCursor = null;
            StopTimer();

            if (_watchedInstallationItem.InstallationState == InstallationState.ScanComplete)
            {
                // The completion screen reports the item the scan driver was installed on.
                _svc.StateManager.InstallationItem = _watchedInstallationItem;
                _svc.StateManager.GoToState(DradatiaState.InstallationComplete, true, false);
            }
            else
            {
                _svc.StateManager.GoToState(DradatiaState.StatusInstall, true, false);
            }


        }

        /// <summary>
        /// InstallScanDriver.  Calls the installation service to download and install the scan driver.
        /// </summary>
        private void InstallScanDriver(IInstallationItem installationItem)
        {
            // Keeps the current item to watch its progress, then swaps a fresh item into the
            // shared state. Events come from the kept item, not the new one.
            _watchedInstallationItem = _svc.StateManager.InstallationItem;
            ViewUtility.Svcs.StateManager.InstallationItem = _svc.Installation.InitializeInstallationItem(_svc.StateManager.InstallationItem.PrinterItem);
            // The service is shared by every install screen, so the completion handler removes
            // itself and the item's handler when it fires.
            _svc.Installation.ScanInstallationComplete += ScanInstallationComplete;
            _watchedInstallationItem.PropertyChanged += OnInstallationItemPropertyChanged;
            _svc.Installation.InstallScanDriver(installationItem);
        }

        private void OnInstallationItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InstallationState))
            {
                switch (_watchedInstallationItem.InstallationState)
                {
                    case InstallationState.DownloadingFilesComplete:
                        GoToNextStatusState();
                        StatusDisplayString = TextResources.IDS_INSTALLING_SCANNER;
                        break;
                    case InstallationState.DOWNLOADING_SCAN_DRIVER:
                        StatusDisplayString = TextResources.IDS_DOWNLOADING_FILES;
                        break;
                    case InstallationState.ScanComplete:
                        // Jumping straight to this state makes the next step navigate away,
                        // whatever state the timer had reached.
                        _currentStatusState = StatusState.STATUS_INSTALLING_SCAN_DRIVER;
                        GoToNextStatusState();
                        StatusDisplayString = TextResources.IDS_INSTALLING_SCANNER;
                        break;
                }
            }
        }

        /// <summary>
        /// ScanInstallationComplete is the callback from the installation service to indicate that
        /// the scan driver installation has completed.
        /// </summary>
        private void ScanInstallationComplete(object sender, EventArgs e)
        {
            _svc.Installation.ScanInstallationComplete -= ScanInstallationComplete;
            _watchedInstallationItem.PropertyChanged -= OnInstallationItemPropertyChanged;
            _isTaskComplete = true;
            GoToNextState();
        }


        #endregion
    }
}
