/*
 * Placeholder view for a BlankVM: the constructor builds the XAML tree and keeps the services,
 * SetViewModel binds the model as DataContext, and the size hooks do nothing and always report an
 * unexpanded view.
 */
using SmartStartInterfaces;
using System.Windows.Controls;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for BlankUserControl.xaml
    /// </summary>
    public partial class BlankUserControl : UserControl, IView
    {
        public string TypeTag { get { return GetType().Name; } }
        private BlankVM _viewModel;
        private IServices _svc;

        public BlankUserControl(IServices viewModelServices)
        {
            InitializeComponent();
            _svc = viewModelServices;
        }

        public void SetViewModel(IViewModel vm)
        {
            // The cast throws InvalidCastException for any model other than a BlankVM.
            _viewModel = (BlankVM)vm;
            DataContext = _viewModel;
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
