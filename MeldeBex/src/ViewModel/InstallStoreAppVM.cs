/*
 * Backs the screen shown while a required store app is still missing. The constructor loads the
 * selected printer's name, model and queue into bindable properties, then starts a thread that
 * calls CheckForApp every five seconds. Once the installation service says the app is no longer
 * needed, the state manager moves to InstallationComplete on the UI thread. Each exit path clears
 * the shared reschedule flag so the loop ends, and Refresh sets it again and restarts polling.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace MeldeBex.ViewModel
{
    public class InstallStoreAppVM : IViewModel, INotifyPropertyChanged
    {

        #region private fields

        protected IServices _svc;
        private IPrinterItem _selectedItem;
        protected string _deviceTypeString = "";
        protected string _deviceName = "";
        protected string _queueName = "";
        /// <summary>
        /// Read by the polling thread and written by UI-side methods; false makes the loop exit at
        /// its next check.
        /// </summary>
        private bool reschedule = true;
        /// <summary>
        /// Kept so StartPolling can tell whether a loop is still alive.
        /// </summary>
        private Thread _poller;

        #endregion private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the InstallStoreAppVM class.
        /// </summary>
        public InstallStoreAppVM(IServiceProvider sp, IServices viewModelServices)
        {
            // Must be set before Initialize, which reads the selected printer through these
            // services.
            _svc = viewModelServices;
            this.Initialize();
            this.StartPolling();
        }

        /// <summary>
        /// Details are loaded before this thread starts. The first check runs at once, and later
        /// ones follow each 5000 ms sleep. The loop ends only once reschedule is false; a loop
        /// that is still running is not started twice.
        /// </summary>
        private void StartPolling()
        {
            if (_poller != null && _poller.IsAlive)
                return;
            _poller = new Thread(() =>
            {
                while (reschedule)
                {
                    this.CheckForApp();
                    Thread.Sleep(5000);
                }
            });
            _poller.Start();
        }

        /// <summary>
        /// Runs on the polling thread. It clears reschedule first so the loop exits after this
        /// sleep instead of navigating again. GoToState goes through the dispatcher so the state
        /// change happens on the UI thread. While the app is still needed nothing changes, and the
        /// next check follows 5000 ms later.
        /// </summary>
        public virtual void CheckForApp()
        {
            if (!this._svc.Installation.NeedToInstallWSDA())
            {
                reschedule = false;
                this._svc.Dispatcher.Invoke(() =>
                {
                this._svc.StateManager.GoToState(DradatiaState.InstallationComplete);
                });
            }
        }

        #endregion Constructor

        #region public properties

        public string DeviceTypeString
        {
            get
            {
                return _deviceTypeString;
            }
            set
            {
                // String != compares by value, so assigning equal text raises no PropertyChanged.
                if (_deviceTypeString != value)
                {
                    _deviceTypeString = value;
                    this.OnPropertyChanged("DeviceTypeString");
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
                    this.OnPropertyChanged("DeviceName");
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
                    this.OnPropertyChanged("QueueName");
                }
            }
        }

        public IPrinterItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // IPrinterItem is an interface, so this compares references; a different object
                // with equal details still raises a change.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                }
            }
        }
        #endregion public properties

        #region public methods

        public void OnInstallAnotherPrinter()
        {
            // Stops the poller so it cannot later move the UI to InstallationComplete after the
            // user has moved on.
            reschedule = false;
            this._svc.StateManager.GoToState(DradatiaState.DeviceSelectionScanning);
        }

        /// <summary>
        /// Computed on each read and never announced through PropertyChanged.
        /// </summary>
        public Visibility ReselectionVisibility
        {
            get
            {
                // Sale Agents don't get the reselect printer button.
                if (this._svc.CmdArgs.Mode == DRADATIAMode.SALE_AGENT)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public void OnDone()
        {
            // The poller is a foreground thread because IsBackground is never set, so clearing the
            // flag lets its loop end after at most one more sleep.
            reschedule = false;
            Application.Current.Shutdown();
        }

        private void Initialize()
        {
            // Needs a selected printer whose QueueToInstall is set; after the setter,
            // _selectedItem holds the returned item whether or not it changed.
            this.SelectedItem = _svc.Printers.GetSelectedPrinter();

            this.DeviceName = _selectedItem.DisplayName;
            this.DeviceTypeString = _selectedItem.ModelName;
            this.QueueName = _selectedItem.QueueToInstall.Name;
        }

        public virtual void OnClose()
        {
            reschedule = false;
        }

        public virtual void OnCheckStatus()
        {
            try
            {
                // Opens the store product page through the ms-windows-store protocol. A
                // Win32Exception is logged with a "known" prefix and any other failure with its
                // message alone, so neither reaches the caller.
                System.Diagnostics.Process.Start("ms-windows-store://pdp/?ProductId=9wzdncrfj1f8");
            }
            catch (System.ComponentModel.Win32Exception exp)
            {
                _svc.OperatingSystem.LogEvent("known Win32Exception " + exp.Message, false);
            }
            catch (Exception exp)
            {
                _svc.OperatingSystem.LogEvent(exp.Message, false);
            }
        }

        public virtual void Refresh()
        {
            // Sets the flag back to true, reloads the printer details and polls again if the loop
            // had ended.
            reschedule = true;
            Initialize();
            StartPolling();
        }
        #endregion public methods

        #region INotifyPropertyChanged members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a listener removed on another thread between the check and the
            // call cannot leave it null.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion INotifyPropertyChanged members
    }
}
