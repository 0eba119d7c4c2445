using System;
using System.Threading;
using System.Threading.Tasks;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// View model of the sideload screens: shows whether Windows developer mode, which sideloading
    /// needs, is on, and switches it.
    /// </summary>
    public class SideloadVM : BlankVM
    {
        private IServices _svc;
        private IInstallFunctions _installFunctions;
        private CancellationTokenSource _token;
        private bool _developerMode;

        public SideloadVM(IServiceProvider sp, IServices viewModelServices) : base(viewModelServices, false)
        {
            _svc = viewModelServices;
            _installFunctions = sp.GetService(typeof(IInstallFunctions)) as IInstallFunctions;
        }

        public bool DeveloperMode
        {
            get => _developerMode;
            private set
            {
                _developerMode = value;
                OnPropertyChanged(nameof(DeveloperMode));
            }
        }

        public override void Refresh()
        {
            DeveloperMode = _installFunctions.GetDeveloperMode();
        }

        /// <summary>
        /// Asks for the other developer mode value. The change waits for the user in the system
        /// settings, so it runs on a worker thread; a cancelled change (null) leaves the value.
        /// </summary>
        public void HandleDevmodeClick()
        {
            Reset();
            var token = _token = new CancellationTokenSource();
            bool wanted = !DeveloperMode;
            Task.Run(() =>
            {
                bool? result = _installFunctions.SetDeveloperMode(wanted, token);
                if (result != null)
                {
                    _svc.EnsureDispatch(() => DeveloperMode = result.Value);
                }
            });
        }

        /// <summary>
        /// Cancels a developer mode change that is still waiting.
        /// </summary>
        public void Reset()
        {
            _token?.Cancel();
        }

        public override void OnClose()
        {
            Reset();
        }
    }
}
