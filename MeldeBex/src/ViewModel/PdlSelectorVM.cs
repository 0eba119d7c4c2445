/*
 * Picks the PDL screen. A device without PostScript gets PCL6 or PCL, and otherwise the chosen
 * platform's default PDL decides whether PS or PCL6 is recommended.
 */
using MeldeBex.Model;

namespace MeldeBex.ViewModel
{
    public class PdlSelectorVM : DriverAttributeSelectorBaseVM
    {

        public PdlSelectorVM(IServices viewModelServices) : base(viewModelServices)
        {
            this.SetCurrentScreen();
        }

        protected override void SetCurrentScreen()
        {
            if (!_activeInstallation.DoesDeviceSupportPostscript())
            {
                _currentScreen = AttributeScreen.PDL_PCL6_NO_PS;
            }
            else
            {
                // Overwritten in both branches below, so this starting value is never used.
                PDL defaultPdl = PDL.PS;

                if (_activeInstallation.CurrentInstallationData.PlatformToInstall == PlatformVersion.V3)
                {
                    defaultPdl = _activeInstallation.InstallationCapabilities.V3Data.DefaultPDL;

                }
                else
                {
                    // Any platform other than V3 reads V4Data here.
                    defaultPdl = _activeInstallation.InstallationCapabilities.V4Data.DefaultPDL;

                }

                // Any default other than PS, PCL included, leads to the PCL6 screen.
                if (defaultPdl != PDL.PS)
                {
                    _currentScreen = AttributeScreen.PDL_PCL6;
                }
                else
                {
                    _currentScreen = AttributeScreen.PDL_PS;
                }
            }
        }
    }
}
