/*
 * Code-behind for a fail-state view used through IView. SetViewModel casts the given view model to
 * FailStateVM and makes it the data context. The three routed-event handlers forward to that view
 * model's OnInstallAnotherPrinter, OnMoreInfo and OnDone. On load, keyboard focus moves to the
 * header element. The view never reports itself as expanded, and resetting its size does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    public partial class FailStateUserControl : UserControl, IView
    {
        private FailStateVM _viewModel;

        public string TypeTag
        {
            get { return this.GetType().Name; }
        }

        public FailStateUserControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FailStateUserControl_Loaded);
        }

        public void SetViewModel(IViewModel vm)
        {
            // The cast throws InvalidCastException for any other view model type. This must run
            // before any handler below, since each of them dereferences _viewModel.
            this._viewModel = (FailStateVM)vm;
            this.DataContext = this._viewModel;
        }

        void FailStateUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus does not appear until something happens with mouse AND keyboard
            // but we want the keyboard support to be immediate.
            Keyboard.Focus(this.HeaderText);
        }

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
            return;
        }

        private void OnInstallAnotherPrinter(object sender, RoutedEventArgs e)
        {
            _viewModel.OnInstallAnotherPrinter();
        }

        private void OnMoreInfo(object sender, RoutedEventArgs e)
        {
            _viewModel.OnMoreInfo();
        }

        private void OnDone(object sender, RoutedEventArgs e)
        {
            _viewModel.OnDone();
        }

        /// <summary>
        /// The explicit interface implementation lets IView callers reach the inherited
        /// FrameworkElement.DataContext, so both paths read and write the same value.
        /// </summary>
        object IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}
