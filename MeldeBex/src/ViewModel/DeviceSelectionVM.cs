using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// Shows discovered printers and starts or resumes discovery.
    /// </summary>
    public class DeviceSelectionVM : BlankVM, IViewModel, INotifyPropertyChanged
    {
        private IServices _svc;

        /// <summary>
        /// Static, so only the first Refresh of the process skips the update; the constructor's
        /// task already updates discovery then.
        /// </summary>
        public static bool IsFirstTime { get; set; } = true;
        public DeviceSelectionVM(IServices viewModelServices, bool reset) : base(viewModelServices, reset)
        {
            _svc = viewModelServices;
            DiscoveredPrinters = _svc.Printers.GetPrinters();
            // since we cant await UpdateDiscoveryState (because it needs to happen after ctor is finished), wrap Reset inside a Task
            Task t = new Task(() =>
            {
                if (reset)
                {
                    _svc.EnsureDispatch(() =>
                    {
                        _svc.Printers.ClearAllPrinters();
                    });
                    _svc.Queue.Initialize();
                    _svc.Discovery.Reset();
                    // Reset stops and clears discovery; it is started again for the new list.
                    _svc.StartDiscovery();
                }
                else if (_svc.Discovery.WasDiscoveryStarted == false)
                {
                    _svc.Discovery.Reset();
                    _svc.StartDiscovery();
                }
                _svc.GetContentContainer().UpdateDiscoveryState();
            });
            t.Start();
            // if we want to restart it, do it before this statement
            // Only the newest instance listens, so one click requests the state once.
            _svc.GetContentContainer().MoreOptionsEvent -= moreOptionsHandler;
            moreOptionsHandler = OnMoreOptions;
            _svc.GetContentContainer().MoreOptionsEvent += moreOptionsHandler;
        }

        private static EventHandler moreOptionsHandler;

        public ObservableCollection<IPrinterItem> DiscoveredPrinters { get; private set; }

        private string _SearchString;
        public string SearchString
        {
            get
            {
                return _SearchString;
            }
            set
            {
                if (_SearchString != value)
                {
                    _SearchString = value;
                    OnPropertyChanged(nameof(SearchString));
                }
            }
        }

        private void OnMoreOptions(object sender, EventArgs e)
        {
            _svc.StateManager.GoToState(DradatiaState.PrinterNotFound);
        }

        /// <summary>
        /// A printer picked from the list becomes the selection, with no queue chosen yet, and its
        /// install screen opens, which offers quick and custom install.
        /// </summary>
        public void OnInstall(IPrinterItem printer)
        {
            _svc.Printers.AddSelectedPrinter(printer, null);
            _svc.StateManager.GoToState(DradatiaState.AlreadyInstalled, true, true);
        }

        /// <summary>
        /// Later visits re-query discovery and driver state and drop any in-progress installation
        /// item.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (IsFirstTime)
            {
                IsFirstTime = false;
                return;
            }
            _svc.GetContentContainer().UpdateDiscoveryState();
            _svc.Printers.RefreshDiscoveredPrinterDriverState();
            _svc.StateManager.InstallationItem = null;
        }

    }

    /// <summary>
    /// Licence screen; it never requests a reset.
    /// </summary>
    public class EulaVM : BlankVM, IViewModel
    {
        private IServices _svc;

        public EulaVM(IServices viewModelServices) : base(viewModelServices, false)
        {
            _svc = viewModelServices;
        }
    }
}
