/*
 * Status codes sent with each discovery callback, marking either a found device or a finished
 * discovery phase.
 */
namespace MiviRa
{
    public enum DiscoveryStatus
    {
        LOCAL_MACHINE_DEVICE_FOUND = 0,
        LOCAL_NETWORK_DEVICE_FOUND = 1,
        EXTENDED_NETWORK_DEVICE_FOUND = 2,
        LOCAL_MACHINE_DEVICE_COMPLETE = 3,
        LOCAL_NETWORK_DISCOVERY_COMPLETE = 4,
        EXTENDED_NETWORK_DISCOVERY_COMPLETE = 5,
        ALL_DISCOVERY_COMPLETE = 6
    }
}
