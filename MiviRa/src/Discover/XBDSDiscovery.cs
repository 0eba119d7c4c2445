/*
 * Carries only the discovery type tag that marks XBDS discovery.
 */
namespace MiviRa.Discover
{
    internal class XBDSDiscovery
    {
        public DiscoveryTypes GetDiscoveryType => DiscoveryTypes.DT_XBDS;
    }
}
