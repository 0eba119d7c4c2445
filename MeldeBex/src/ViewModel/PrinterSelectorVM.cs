/*
 * Declares an empty view model that has only a parameterless constructor.
 */
using System.Windows;
using MeldeBex.Model;

namespace MeldeBex.ViewModel
{
    public class PrinterSelectorVM
    { 
        public PrinterSelectorVM()
        {
        }
    }
}
