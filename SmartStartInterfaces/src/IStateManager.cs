/*
 * Tracks the current and requested DradatiaState, the current view model, the process and the
 * installation item, and takes listeners that are told of state changes.
 */
namespace SmartStartInterfaces
{
    /// <summary>
    /// Describes the state management system for the view and view model state.
    /// </summary>
    public interface IStateManager
    {
        DradatiaState GetCurrentState();

        DradatiaState GetRequestedState();

        IViewModel GetCurrentViewModel();

        /// <summary>
        /// resetState defaults to true and resetInstance to false, so a call with only a state
        /// passes those values.
        /// </summary>
        void GoToState(DradatiaState state, bool resetState = true, bool resetInstance = false);

        void DetermineStartModeByCmdLineArgs(DradatiaState defaultState);

        void Initialize();

        void Reset();
        
        void RegisterStateChangedListener(IStateChangedListener listener);

        DradatiaProcess CurrentProcess { get; set; }

        bool IsUpdating { get; }

        bool IsTargeted { get; set; }

        IInstallationItem InstallationItem { get; set; }
    }
}
