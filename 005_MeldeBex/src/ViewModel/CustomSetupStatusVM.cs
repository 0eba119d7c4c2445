using System;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// Status screen of a custom setup: the quick install's steps, run with the choices the user
    /// made, so the installation data is marked as a custom install. Subclasses change where the
    /// sequence ends by overriding GoToNextState.
    /// </summary>
    public class CustomSetupStatusVM : QuickInstallStatusVM
    {
        public CustomSetupStatusVM(IServiceProvider sp, IServices viewModelServices)
            : base(sp, viewModelServices)
        {
        }

        /// <summary>
        /// Keeps the installation item that driver selection filled for this printer; a custom
        /// install started from the install screen has none yet, so one is made for the printer.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            if (_selectedItem == null)
            {
                return;
            }
            if (_svc.StateManager.InstallationItem?.PrinterItem != _selectedItem)
            {
                _svc.StateManager.InstallationItem = _svc.Installation.InitializeInstallationItem(_selectedItem);
            }
            _svc.StateManager.InstallationItem.CurrentInstallationData.CustomInstall = true;
        }
    }
}
