/*
 * Nine ways a printer can be found, from USB to mDNS.
 */
namespace SmartStartInterfaces
{
    public enum DiscoveryTypes
    {
        DT_USB,
        DT_Parallel,
        DT_TekDLP,
        DT_SNMPBroadcast,
        DT_SNMPSweep,
        DT_WSD,
        DT_Walkup,
        DT_Cloud,
        DT_MDNS
    }
}
