/*
 * Five states a printer discovery run can be in.
 */
namespace SmartStartInterfaces
{
    public enum DiscoveryState
    {
        ACTIVE,
        INACTIVE,
        COMPLETING,
        COMPLETE,
        NoPrintersFound
    }

}
