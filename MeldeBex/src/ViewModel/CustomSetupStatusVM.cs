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

        protected override void Initialize()
        {
            base.Initialize();
            var installationData = _svc.StateManager.InstallationItem?.CurrentInstallationData;
            if (installationData != null)
            {
                installationData.CustomInstall = true;
            }
        }
    }
}
