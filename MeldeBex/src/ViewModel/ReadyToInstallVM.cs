/*
 * Presents the selected printer's display name, model and queue for the ready-to-install screen.
 * These values are loaded once in the constructor into properties that raise PropertyChanged only
 * when a value differs. OnInstallAnotherPrinter returns the state manager to device scanning,
 * OnDone shuts the application down, and Refresh reloads the values from the printers service.
 * Unlike InstallStoreAppVM it starts no thread, so no flag has to be cleared when leaving.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace MeldeBex.ViewModel
{
    public class ReadyToInstallVM : IViewModel, INotifyPropertyChanged
    {

        #region private fields

        protected IServices _svc;
        private IPrinterItem _selectedItem;
        protected string _deviceTypeString = "";
        protected string _deviceName = "";
        protected string _queueName = "";

        #endregion private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ReadyToInstallVM class.
        /// </summary>
        public ReadyToInstallVM(IServiceProvider sp, IServices viewModelServices)
        {
            // Set first because Initialize reads the selected printer through these services.
            _svc = viewModelServices;
            this.Initialize();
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
                // A reference comparison, since IPrinterItem is an interface; assigning the same
                // object again raises no change.
                if(_selectedItem != value)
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
            this._svc.StateManager.GoToState(DradatiaState.DeviceSelectionScanning);
        }

        public void OnDone()
        {
            // Ends the WPF application directly, with no state transition first.
            Application.Current.Shutdown();
        }

        private void Initialize()
        {
            // Needs a selected printer whose QueueToInstall is set; after the setter,
            // _selectedItem holds the returned item whether or not it changed, so the reads below
            // see it.
            this.SelectedItem = _svc.Printers.GetSelectedPrinter();

            this.DeviceName = _selectedItem.DisplayName;
            this.DeviceTypeString = _selectedItem.ModelName;
            this.QueueName = _selectedItem.QueueToInstall.Name;
        }

        /// <summary>
        /// Left empty, as this class starts no thread or timer that would need stopping.
        /// </summary>
        public virtual void OnClose()
        {
        }

        public virtual void Refresh()
        {
            // Re-reads every value; each setter raises PropertyChanged only where the value
            // differs, so unchanged details cause no UI update.
            Initialize();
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
