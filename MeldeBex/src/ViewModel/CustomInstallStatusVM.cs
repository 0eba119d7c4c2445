using System;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// Status screen of the manual install: the same steps as the custom setup.
    /// </summary>
    public class CustomInstallStatusVM : CustomSetupStatusVM
    {
        public CustomInstallStatusVM(IServiceProvider sp, IServices viewModelServices)
            : base(sp, viewModelServices)
        {
        }
    }
}
