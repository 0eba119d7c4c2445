/*
 * Receives the new DradatiaState when registered with IStateManager.
 */
namespace SmartStartInterfaces
{
    public interface IStateChangedListener
    {
        void OnStateChanged(DradatiaState newState);
    }
}
