namespace MeldeBex.View
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    using MeldeBex.ViewModel;

    /// <summary>
    /// Interaction logic for the user control.
    /// </summary>
    public partial class ModelSelectionUserControl : UserControl, IView
    {
        private ModelSelectionVM _viewModel;
        private IPrintersManager _printerItemsManager;

        private IServices _svc;

        public string TypeTag
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSelectionUserControl"/> class.
        /// </summary>
        public ModelSelectionUserControl(IServices viewModelServices)
        {
            InitializeComponent();
            _svc = viewModelServices;
            _printerItemsManager = viewModelServices.Printers;
            Loaded += this.ModelSelectionUserControl_Loaded;
        }

        private void ModelSelectionUserControl_Loaded (object sender, RoutedEventArgs e)
        {
            // The page-view event is sent from a worker thread so telemetry never delays the
            // Loaded handler; it fires on every load, not once per instance.
            Task.Run(() =>
                {
                    _svc.Telemetry.TrackEvent("Pageview", new Dictionary<string, string>(){{"ScreenNameId","7"}}, null);
                }
            );
        }

        /// <summary>   sets the view model. </summary>
        ///
        /// <param name="vm">    The view model. </param>
        public void SetViewModel(IViewModel vm)
        {
            // The cast throws if a view model of another type is passed; the view and its view
            // model are paired one to one.
            _viewModel = (ModelSelectionVM)vm;
            DataContext = _viewModel;
        }

        /// <summary>   Determines if we view is expanded. </summary>
        ///
        /// <returns>   True if the view is expanded. </returns>
        public bool IsExpandedView()
        {
            return false;
        }

        /// <summary>   Resets the view (window) size. </summary>
        public void ResetViewSize()
        {
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            // Each Button sits in the item template, so its DataContext is the bound model item; a
            // non-model context reaches SelectPrinter as null.
            _viewModel.SelectPrinter((sender as Control).DataContext as IPrinterModel);
        }
    }
}
