using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MeldeBex.Model;
using System.Collections.ObjectModel;
using System.Windows;
using MeldeBex.TextResources;
using MeldeBex.View;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// Chooses between type 4, type 3, type 3 with PostScript passthrough, and the generic GPD
    /// driver, based on device capabilities, OS, installed apps and command-line flags.
    /// </summary>
    public class TypeSelectorVM : DriverAttributeSelectorBaseVM
    {
        ObservableCollection<string> _passthroughApps;

        public TypeSelectorVM(IServices viewModelServices) : base(viewModelServices)
        {
            this.SetCurrentScreen();
        }

        public ObservableCollection<string>  Applications
        {
            get => _passthroughApps;
        }

        public void OnMoreInfo()
        {
            _svc.Telemetry.TrackEvent("Pageview", new Dictionary<string, string>() { { "ScreenNameId", "12" } }, null);
            // The list is rebuilt each time the dialog opens, before DataContext is set, since
            // Applications raises no change notification.
            _passthroughApps = new ObservableCollection<string>(_svc.Manifest.GetPassthroughRecommendedAppList());
            PassthroughInfoDialog d = new PassthroughInfoDialog();
            d.Owner = Application.Current.MainWindow;
            d.DataContext = this;
            _svc.OnLaunchDialog();
            d.ShowDialog();
            _svc.OnDismissDialog();
        }

        /// <summary>
        /// The order of checks decides precedence. A GPD-only device wins first, then a missing V4
        /// driver or Windows 7/8 forces type 3. OnlyV4 suppresses the passthrough and recommended
        /// type 3 branches but not the forced type 3 cases.
        /// </summary>
        protected override void SetCurrentScreen()
        {
            if (_activeInstallation.InstallationCapabilities.IsOnlyV3GPD)
            {
                _currentScreen = AttributeScreen.OS_GPD;

            }
            else if (_activeInstallation.InstallationCapabilities.V4Data == null)
            {
                _currentScreen = AttributeScreen.OS_V3;
            }
            else if (_svc.Env.GetCurrentOSType() == OSTypes.Windows7 || _svc.Env.GetCurrentOSType() == OSTypes.Windows8)
            {
                _currentScreen = AttributeScreen.OS_V3;
            }
            else if (_svc.InstalledSoftware.IsPostscriptPassthroughRecommended(_svc.Manifest) &&
                _activeInstallation.InstallationCapabilities.DoesDeviceSupportPS
                && !_svc.CmdArgs.OnlyV4)
            {
                _currentScreen = AttributeScreen.OS_V3_PASSTHROUGH;
            }
            else if(_activeInstallation.PrinterItem.RecommendedPlatformVersion == PlatformVersion.V3 && !_svc.CmdArgs.OnlyV4)
            {
                _currentScreen = AttributeScreen.OS_V3;
            }
            else
            {
                _currentScreen = AttributeScreen.OS_V4;
            }
        }
    }
}
