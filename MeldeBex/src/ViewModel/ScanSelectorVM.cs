/*
 * Always shows the scan screen, whose answer records the scan driver request and then ends the
 * attribute selection.
 */
using MeldeBex.Model;

namespace MeldeBex.ViewModel
{
    public class ScanSelectorVM : DriverAttributeSelectorBaseVM
    {

        public ScanSelectorVM(IServices viewModelServices) : base(viewModelServices)
        {
            this.SetCurrentScreen();
        }

        protected override void SetCurrentScreen()
        {           
           _currentScreen = AttributeScreen.SCAN;
        }
    }
}
