/*
 * Hosts the installation-complete screen. SetViewModel stores an InstallationCompleteVM, makes it
 * the DataContext and initializes it, and each button handler forwards to the matching view-model
 * method. When the control loads, keyboard focus moves to the header text. SetViewModel must run
 * before any button is clicked, because the handlers use the stored view model.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    public partial class InstallationCompleteUserControl : UserControl, IView
    {
        private InstallationCompleteVM _viewModel;

        public string TypeTag => GetType().Name;

        public InstallationCompleteUserControl()
        {
            this.InitializeComponent();
            Loaded += InstallationCompleteUserControl_Loaded;
        }

        /// <summary>
        /// The unchecked cast accepts only an InstallationCompleteVM, and DataContext is set before
        /// Initialize runs.
        /// </summary>
        public void SetViewModel(IViewModel vm)
        {
            _viewModel = (InstallationCompleteVM)vm;
            DataContext = _viewModel;
            _viewModel.Initialize();
        }

        public InstallationStatus PushScanStatus => InstallationStatus.SUCCESS;

        private void InstallationCompleteUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Keyboard.Focus(HeaderText);
        }

        private void OnInstallAnotherPrinter(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.OnInstallAnotherPrinter();
        }

        private void OnDone(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shows a wait cursor for the whole application before OnDone runs; nothing here
            // resets it.
            Mouse.OverrideCursor = Cursors.Wait;

            _viewModel.OnDone();
        }

        /// <summary>
        /// Always reports a compact view, so ResetViewSize has nothing to undo.
        /// </summary>
        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
        }

        private void OnSetupPushScan(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.OnSetupPushScan();
        }

        private void Register(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.Register();
        }

        private void PrintTestPage(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.PrintTestPage();
        }

        /// <summary>
        /// The explicit interface member maps IView.DataContext onto the control's own DataContext.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

    }
}
