/*
 * Status screen whose next-state step clears the wait cursor, stops its timer and asks the state
 * manager for the queue-update screen when an update is in progress, or the install-status screen
 * otherwise.
 */
using System;
using System.Windows;

using System.Runtime.CompilerServices;
using MeldeBex.View;
using System.Windows.Input;
using System.Security.Policy;

using Microsoft.Win32;
using System.Dynamic;
using System.Security;
using System.Net.Http;
using System.Windows.Threading;
using MeldeBex.TextResources;
using System.CodeDom;

namespace MeldeBex.ViewModel
{
    public class TargetedSetupStatusVM : CustomSetupStatusVM
    {
        public TargetedSetupStatusVM(IServiceProvider sp, IServices viewModelServices) : base(sp, viewModelServices)
        {
        }
        protected override void GoToNextState()
        {
            // Clearing the override cursor first returns the normal pointer before the next screen
            // takes over.
            Mouse.OverrideCursor = null;
            StopTimer();
            if (_svc.StateManager.IsUpdating)
            {
                _svc.StateManager.GoToState(DradatiaState.UpdateQueues, true, true);
            }
            else
            {
                _svc.StateManager.GoToState(DradatiaState.StatusInstall, true, true);
            }
        }
    }
}
