/*
 * Backs the printer-not-found screen, offering a fresh discovery or a search for a typed address;
 * each action sets shared state first, then asks the state manager to move to the next screen.
 */
namespace MeldeBex.ViewModel
{
    using System.ComponentModel;

    public class PrinterNotFoundVM : BlankVM, IViewModel, INotifyPropertyChanged
    {
        #region private data

        private IServices _svc;

        #endregion

        #region public methods

        public PrinterNotFoundVM(IServices viewModelServices) : base(viewModelServices, false)
        {
            _svc = viewModelServices;
            Initialize();
        }

        public string IPAddress { get; set; }


        /// <summary>
        /// SearchAgain is called when user clicks Search Again.
        /// </summary>
        public void OnSearchAgain()
        {
            // trying to exclude some select state changes during a discovery.
            EUWManager.InDiscovery = true;
            Model.PrinterItem.ResetCapability();
            _svc.Network.ClearCache();
            _svc.StateManager.GoToState(DradatiaState.DeviceSelectionScanning, true, true);
        }

        public void OnManualSearch(string ip)
        {
            // The typed string is stored before the state change so it is in place when the next
            // screen starts.
            _svc.Printers.ManualSearchString = ip;
            _svc.StateManager.GoToState(DradatiaState.ManualSearchStatus, true, true);
        }

        #endregion
        private void Initialize()
        {
            // Refresh clears the address field; the auto property raises no notification, so it is
            // raised here to push the empty value to the view.
            IPAddress = "";
            OnPropertyChanged("IPAddress");
        }

        public override void Refresh()
        {
            base.Refresh();
            Initialize();
        }
    }
}
