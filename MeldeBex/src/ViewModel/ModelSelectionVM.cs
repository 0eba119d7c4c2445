using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// Lists the printer models from the manifest, sorted by name, for manual selection of an
    /// undiscovered printer.
    /// </summary>
    public class ModelSelectionVM : BlankVM, IViewModel, INotifyPropertyChanged
    {
        private IServices _svc;

        public ModelSelectionVM(IServices viewModelServices, bool reset) : base(viewModelServices, reset)
        {
            _svc = viewModelServices;
            Refresh();
        }

        public IEnumerable<IPrinterModel> Models { get; private set; }

        public override void Refresh()
        {
            base.Refresh();
            // CmdArgs.OnlyV4 limits the list as the manifest defines; the query is reassigned on
            // each Refresh without a change notification.
            Models = _svc.Manifest.GetPrinterModels(_svc.CmdArgs.OnlyV4).OrderBy(o => o.Name);
        }

        /// <summary>
        /// Registers the model as an offline printer before moving to driver selection, which reads
        /// the selected printer and its installation item.
        /// </summary>
        public void SelectPrinter(IPrinterModel model)
        {
            _svc.Printers.AddOfflinePrinter(model);
            // Driver selection writes its choices into the installation item of this printer.
            _svc.StateManager.InstallationItem = _svc.Installation.InitializeInstallationItem(_svc.Printers.GetSelectedPrinter());
            _svc.StateManager.GoToState(DradatiaState.DriverSelection, true, true);
        }
    }
}
