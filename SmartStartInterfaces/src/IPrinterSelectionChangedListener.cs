/*
 * Registered with IPrintersManager; receives the collection of selected printer items.
 */
using System.Collections.ObjectModel;

namespace SmartStartInterfaces
{
    public interface IPrinterSelectionChangedListener
    {
        void OnPrinterSelectionChanged(ObservableCollection<IPrinterItem> selectedPrinterItems);
    }
}
