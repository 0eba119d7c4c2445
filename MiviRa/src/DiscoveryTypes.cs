/*
 * Tells which discovery method produced a device record.
 */
namespace MiviRa
{
    public enum DiscoveryTypes
    {
        DT_USB = 0,
        DT_SNMP = 1,
        DT_IPP = 2,
        DT_XBDS = 3,
        DT_LOCAL = 4
    }
}
