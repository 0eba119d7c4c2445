/*
 * Code-behind that binds this control to an InstallStoreAppVM and forwards its three click
 * handlers (another printer, done, check status) to matching view model methods. It holds no state
 * beyond that view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace MeldeBex.View
{
    public partial class WaitingForStoreApp : UserControl, IView
    {
        private ViewModel.InstallStoreAppVM _viewModel;

        public string TypeTag
        {
            get { return this.GetType().Name; }
        }

        public WaitingForStoreApp()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WaitingForStoreApp_Loaded);
        }

        public void SetViewModel(IViewModel vm)
        {
            // Any other view model type makes the cast throw, and the handlers below rely on this
            // field being set first.
            _viewModel = (ViewModel.InstallStoreAppVM)vm;
            this.DataContext = _viewModel;
        }


        private void WaitingForStoreApp_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the header each time the control loads.
            Keyboard.Focus(HeaderText);
        }

        private void OnInstallAnotherPrinter(object sender, RoutedEventArgs e)
        {
            _viewModel.OnInstallAnotherPrinter();
        }

        private void OnDone(object sender, RoutedEventArgs e)
        {
            _viewModel.OnDone();
        }

        private void CheckStatus(object sender, RoutedEventArgs e)
        {
            _viewModel.OnCheckStatus();
        }

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
            
        }
    }
}
