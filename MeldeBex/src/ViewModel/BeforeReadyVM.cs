/*
 * View model for the screen shown just before a printer install or update runs. The constructor
 * stores the services and the operation, then Initialize reads the selected printer from the
 * services, picks header, button and glyph text by operation, decides whether the shield icon
 * shows, and copies the printer's model, name, address, queue and image into bindable properties.
 * Refresh repeats that same pass. OnInstallAnotherPrinter moves the state manager back to
 * scanning, and OnDone ends the application.
 */
using SmartStartInterfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using MeldeBex.TextResources;
using MeldeBex.View;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// Properties with change checks raise PropertyChanged only when the value really differs, so
    /// assigning the same value again is silent.
    /// </summary>
    public class BeforeReadyVM : IViewModel, INotifyPropertyChanged
    {
        private string _LargeImageName;
        /// <summary>
        /// Setting this does not raise PropertyChanged by itself; Initialize announces it
        /// explicitly at its end.
        /// </summary>
        public Visibility ShieldIconVisibility { get; set; } = Visibility.Collapsed;
        public bool InfoButtonEnabled { get; set; } = true;
        public bool QuickButtonEnabled { get; set; } = true;

        /// <summary>
        /// Starts at 2 left, 9 top, 0 right, 9 bottom.
        /// </summary>
        private Thickness _ShieldIconMargin = new Thickness(2, 9, 0, 9);
        protected IServices _svc;
        private IPrinterItem _selectedItem;
        protected string _deviceTypeString = "";
        protected string _deviceName = "";
        protected string _queueName = "";

        /// <summary>
        /// Operation must be set before Initialize runs, because Initialize branches on it.
        /// </summary>
        public BeforeReadyVM(IServices viewModelServices, UpdateType operation)
        {
            _svc = viewModelServices;
            Operation = operation;
            Initialize();
        }

        public UpdateType Operation { get; set; }
        public string IpAddress { get; set; }
        public string DeviceTypeString
        {
            get => _deviceTypeString;
            set
            {
                if (_deviceTypeString != value)
                {
                    _deviceTypeString = value;
                    OnPropertyChanged(nameof(DeviceTypeString));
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
                    OnPropertyChanged(nameof(DeviceName));
                }
            }
        }
        public string QueueName
        {
            get => _queueName;
            set
            {
                if (_queueName != value)
                {
                    _queueName = value;
                    OnPropertyChanged(nameof(QueueName));
                }
            }
        }
        /// <summary>
        /// SelectedItem
        /// </summary>
        public IPrinterItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }
        public string LargeImageName
        {
            get => _LargeImageName;
            set
            {
                if (_LargeImageName != value)
                {
                    _LargeImageName = value;
                    OnPropertyChanged(nameof(LargeImageName));
                }
            }
        }
        public void OnInstallAnotherPrinter()
        {
            // Sends the workflow back to device scanning so another printer can be chosen.
            _svc.StateManager.GoToState(DradatiaState.DeviceSelectionScanning, true, false);
        }

        public void OnDone()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs from the constructor and again from Refresh. Nothing is reset first, so a value set
        /// only in one branch keeps its previous value on a later pass.
        /// </summary>
        private void Initialize()
        {
            SelectedItem = _svc.Printers.GetSelectedPrinter();
            if (Operation == UpdateType.INSTALL)
            {
                this.HeaderText = global::MeldeBex.TextResources.TextResources.IDS_READY_TO_INSTALL;
                this.HeaderGlyph = "\uE29E";
                this.ButtonText = global::MeldeBex.TextResources.TextResources.IDS_QUICK_INSTALL;
                this.ButtonGlyph = "\uE30B";
                this.AdvancedText = global::MeldeBex.TextResources.TextResources.IDS_ADVANCED_INSTALL;
                this.InfoButtonVisibility = Visibility.Collapsed;
                // Only non-admin runs decide on the icon. For example, a non-admin install whose
                // model lacks the required drivers gets Visible. Under admin the icon keeps its
                // current value, which is Collapsed on first load.
                if (!App.IsAppRunningAsAdmin)
                {
                    ShieldIconVisibility = _svc.InstalledSoftware.CheckIfRequiredDriversInstalled(SelectedItem.ModelName) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            else if (Operation == UpdateType.UPDATE)
            {
                this.HeaderText = global::MeldeBex.TextResources.TextResources.IDS_READY_TO_UPDATE;
                this.HeaderGlyph = "\uE3C3";
                this.ButtonText = global::MeldeBex.TextResources.TextResources.IDS_UPDATE;
                this.ButtonGlyph = "\uE3C3";
                this.AdvancedText = global::MeldeBex.TextResources.TextResources.IDS_MORE_OPTIONS;
                this.InfoButtonVisibility = Visibility.Visible;
                // For an update, any non-admin run shows the shield without checking drivers.
                if (!App.IsAppRunningAsAdmin)
                {
                    ShieldIconVisibility = Visibility.Visible;
                }
            }
            else
            {
                // An unknown operation is only traced, leaving the header, button and glyph texts
                // unset (null on first load).
                System.Diagnostics.Trace.WriteLine($"Bad Operation={Operation}");
            }
            
            // MoreActionVisibility defaults to Visible (the enum's zero value), so only ARM64
            // devices hide it.
            if (_svc.Env.IsArm64Device())
            {   
                MoreActionVisibility = Visibility.Collapsed;
            }
            DeviceTypeString = _selectedItem.ModelName;
            DeviceName = _selectedItem.DisplayName; 
            IpAddress = _selectedItem.IpAddress;
            // A printer with no queue to install gives a null QueueName instead of an exception.
            QueueName = _selectedItem.QueueToInstall?.Name;
            LargeImageName = SelectedItem?.LargeImageName;
            // Raised by hand because ShieldIconVisibility is a plain auto-property.
            OnPropertyChanged(nameof(ShieldIconVisibility));
        }

        /// <summary>
        /// These auto-properties raise no change events, so bindings see them as they stand when
        /// first read.
        /// </summary>
        public string HeaderText { get; set; }
        public string HeaderGlyph { get; set; }
        public string QuickTitle { get; set; }
        public string AdvancedTitle { get; set; }
        public string ButtonText { get; set; }
        public string ButtonGlyph { get; set; }
        public string AdvancedText { get; set; }
        public Visibility InfoButtonVisibility { get; set; }
        public Visibility MoreActionVisibility { get; set; }
        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public Thickness ShieldIconMargin
        {
            get => _ShieldIconMargin;
            set
            {
                _ShieldIconMargin = value;
                OnPropertyChanged(nameof(this.ShieldIconMargin));
            }
        }
        public virtual void OnClose()
        {
        }

        public virtual void Refresh()
        {
          // Re-reads the selected printer and rebuilds the screen's values from it.
          Initialize();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's property name when none is given. Copying the
        /// delegate to a local first means an unsubscribe between the null check and the call
        /// cannot make the call hit null.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the printer item bound as the clicked element's DataContext as the subject of
            // the info window.
            UpdateChoiceManager.SummonInfoWindow((sender as FrameworkElement).DataContext as IPrinterItem);
        }
    }
}
