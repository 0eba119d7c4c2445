namespace MeldeBex.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using MeldeBex.TextResources;
    using MeldeBex.View;

    /// <summary>
    /// Status screen for searching a printer by the address typed by the user. It routes to device
    /// options, migration or error screens.
    /// </summary>
    public class ManualSearchStatusVM : StatusBaseVM
    {
        public ManualSearchStatusVM(IServiceProvider sp, IServices viewModelServices) : base(sp, viewModelServices)
        {
        }

        #region private Data

        private bool _isSuccessful = false;

        #endregion

        protected override void Initialize()
        {
            _currentStatusState = StatusState.STATUS_SEARCHING;
            StatusDisplayString = TextResources.IDS_CONNECTING;

            DeviceImageVisibility = Visibility.Collapsed;
            DefaultImageVisibility = Visibility.Visible;
            _isTaskComplete = false;
            // The wait cursor is cleared in GoToNextState.
            Mouse.OverrideCursor = Cursors.Wait;
            HookTimer(OnDispatcherTimerTick);
        }

        #region public methods

        public override void Refresh()
        {
            Initialize();
            DoManualSearch();
        }

        #endregion


        #region private methods

        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            StopTimer();
            if (_isTaskComplete)
            {
                // restart the timer, because we might be awaiting a popup for Manual search.
                StartTimer();
                GoToNextState();
            }
        }

        /// <summary>
        /// DoManualSearch launches a work thread to begin the browse operation.
        /// </summary>
        private void DoManualSearch()
        {
            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += new DoWorkEventHandler(DoManualSearchWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnManualSearchComplete);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// DoManualSearchWork calls the PrintersManager method to do the actual search.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoManualSearchWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. The result is read only after RunWorkerCompleted, which
            // runs back on the UI thread.
            _isSuccessful = _svc.Printers.SearchForSpecificDevice();
        }

        /// <summary>
        /// The RunWorkerCompleted event handler. Called when the DoManualSearchWork method returns.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnManualSearchComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A search that threw has not succeeded, whatever an earlier search left here.
            _isSuccessful = _isSuccessful && e.Error == null;
            _isTaskComplete = true;

            var dict = new Dictionary<string, double>()
            {
                { "DevicesDiscovered", _isSuccessful ? 1.0 : 0.0 },
            };
            _svc.Telemetry.TrackEvent("Pageview",
                new Dictionary<string, string>()
                { { "ScreenNameId", "2" } },
                dict);
            GoToNextState();
        }

        /// <summary>
        /// GoToNextState is called when all tasks have completed.  GoToNextState is responsible for navigating to the
        /// next screen. When not all tasks are complete, GoToNextState is responsible for updating the status text.
        /// </summary>
        private void GoToNextState()
        {
            Mouse.OverrideCursor = null;
            _dispatcherTimer.Stop();


            // The searching and initializing states both return early. Only later states fall
            // through to the migration check below.
            switch (_currentStatusState)
            {
                case StatusState.STATUS_INITIALIZING:
                    _currentStatusState = StatusState.STATUS_CONFIGURING;
                    StatusDisplayString = TextResources.IDS_GETTING_PRINTER_PROFILE;
                    StartTimer();
                    _isTaskComplete = true;
                    return;
                case StatusState.STATUS_SEARCHING:
                    if (_isSuccessful)
                    {
                        var selectedDevice = _svc.Printers.GetSelectedPrinter();
                        if (selectedDevice == null)
                        {
                            log.LogEvent("Manual printer not found despite success", false);
                            _svc.StateManager.GoToState(DradatiaState.PrinterNotFound, false, false);
                            DisplayBadPrinterPopup(false, null);
                        }
                        else
                        {
                            SetDevice(selectedDevice);
                            DeviceImageVisibility = Visibility.Visible;
                            // Found device moves to initializing, and the next tick advances to
                            // configuring, then to the final routing.
                            _currentStatusState = StatusState.STATUS_INITIALIZING;
                            StatusDisplayString = TextResources.IDS_GETTING_SYSTEM_INFO;
                            StartTimer();
                            _isTaskComplete = true;
                        }
                    }
                    else
                    {
                        var deviceType = _svc.Printers.ManualSearchDeviceType;
                        var isUnsupported = !string.IsNullOrEmpty(deviceType);
                        // A non-empty device type means the address answered with a model that is
                        // unsupported, not an absent printer.
                        var msgbox = DisplayBadPrinterPopup(isUnsupported, deviceType);

                        // Check if the machine is of ARM64 architecture
                        if (App.isArm64.Value)
                        {
                            // If OK button is pressed on the Error Pop up, it will take them to the manual search screen
                            if (msgbox.DialogResult == true)
                            {
                                _svc.StateManager.GoToState(DradatiaState.PrinterNotFound, false, false);
                            }
                            else
                            {
                                // exit the app if we can't find the printer because it'll never be found on an ARM 64 machine
                                System.Environment.Exit(0);
                            }
                        }
                        else
                        {
                            // If OK button is pressed on the Error Pop up, it will take them back to the intro screen
                            if (msgbox.DialogResult == true)
                            {
                                _svc.StateManager.GoToState(DradatiaState.DeviceSelectionScanning, false, false);
                            }
                            else
                            {
                                _svc.StateManager.GoToState(DradatiaState.PrinterNotFound, false, false);
                            }
                        }
                    }
                    return;
            }



            if (_isSuccessful)
            {
                IPrinterItem printer = _svc.Printers.GetSelectedPrinter();
                if (printer == null)
                {
                    log.LogEvent("Manual printer not found despite success", false);
                    _svc.StateManager.GoToState(DradatiaState.PrinterNotFound, false, false);
                    return;
                }

                // just to be safe, we don't want to provide a migration screen if the device is already installed in any state
                bool wasInstalled = false;
                // Copied into a list before iterating, so the loop works on a snapshot of the
                // queues.
                var deviceQueues = new List<IQueueItem>(printer.AllQueues);
                foreach (var q in deviceQueues)
                {
                    // Any installed queue, or a V4 driver while the desktop component is not
                    // current, counts as already installed and routes to the update screen.
                    if (q.Status == QueueItemStatus.PREVIOUSLY_INSTALLED || q.Status == QueueItemStatus.JUST_INSTALLED)
                    {
                        wasInstalled = true;
                        break;
                    }
                    else if (_svc.Installation.GetPlatformVersionFromDriverName(q.DriverName) == PlatformVersion.V4 &&
                        _svc.Status.GetComponentStatus(_svc.Manifest.GetDesktopVersion()) != ComponentStatus.INSTALLED)
                    {
                        wasInstalled = true;
                        break;
                    }
                }
                // An installed printer opens the update screen, whose choices offer the newer
                // software; any other opens the install screen, which offers quick and custom
                // install of a printer with no queue chosen yet.
                if (wasInstalled)
                {
                    _svc.StateManager.GoToState(DradatiaState.DriverUpdate, true, true);
                }
                else
                {
                    _svc.StateManager.GoToState(DradatiaState.AlreadyInstalled, true, true);
                }
            }
        }


        /// <summary>
        /// DisplayBadPrinterPopup shows an error dialog on the next status screen if a manual search fails
        /// </summary>
        /// <param name="unsupported">If the search return a model that doesn't exist yet, it may be unsupported</param>
        /// <param name="deviceType">Optional string containing the model type, used for telemetry</param>
        private Window DisplayBadPrinterPopup(bool unsupported, string deviceType)
        {
            var dlg = new PromptDialog(PrintersManager.GetBadPrinterError(unsupported, deviceType))
            {
                Owner = Application.Current.MainWindow,
            };
            if (unsupported)
            {
                // unsupported-product-launch
                _svc.Telemetry.TrackEvent("Pageview",
                    new Dictionary<string, string>()
                    { { "ScreenNameId", "4" }, { "ProductModel", deviceType } }, null);
            }
            else
            {
                // device-not-found-launch
                _svc.Telemetry.TrackEvent("Pageview",
                    new Dictionary<string, string>()
                    { { "ScreenNameId", "3" } }, null);
            }

            // Launch and dismiss notifications surround the modal dialog. The DialogResult is read
            // by the caller after it closes.
            _svc.OnLaunchDialog();
            dlg.ShowDialog();
            _svc.OnDismissDialog();
            return dlg;
        }

        #endregion
    }
}
