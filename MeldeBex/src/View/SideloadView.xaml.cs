/*
 * Shows a view bound to SideloadVM and forwards its two buttons to that view model's reset and
 * developer-mode handlers.
 */
using System.Windows;
using System.Windows.Controls;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    public partial class SideloadView : UserControl, IView
    {
        public string TypeTag => this.GetType().Name;
        SideloadVM _viewModel;


        public SideloadView()
        {
            InitializeComponent();
        }

        public void SetViewModel(IViewModel vm)
        {
            // This cast must succeed before either click handler runs. Both handlers use the
            // stored view model.
            this._viewModel = (SideloadVM)vm;

            // Connect the UserControl to the viewmodel.
            this.DataContext = this._viewModel;
        }

        public bool IsExpandedView() { return false; }
        public void ResetViewSize() { }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Reset();
        }

        private void Devmode_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.HandleDevmodeClick();
        }
    }
}
