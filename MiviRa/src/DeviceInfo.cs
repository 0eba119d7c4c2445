/*
 * Holds what was gathered about one discovered device as settable properties; every string
 * property starts as empty text rather than null.
 */
namespace MiviRa
{
    public class DeviceInfo
    {
        public string Name { get; set; } = "";
        public string ProductName { get;set; } = "";
        public string Location { get; set; } = "";
        public string ModelName { get; set; } = "";
        public string SysObjId { get; set; } = "";
        public string PNPID { get; set; } = "";
        public string VID { get; set; } = "";
        public string PID { get; set; } = "";
        /// <summary>
        /// The discoverer keys a device by this address, and uses PNPID instead only when this is
        /// still the empty default.
        /// </summary>
        public string IPAddress { get; set; } = "";
        public string DNSName { get; set; } = "";
        public string CustomName { get; set; } = "";
        public string LocalQueueName { get; set; } = "";
        public string DriverName { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public DeviceInfo()
        {

        }
        /// <summary>
        /// Sets only DiscoverMethod; the parameterless form leaves it at the enum's default value.
        /// </summary>
        public DeviceInfo(DiscoveryTypes pType)
        {
            DiscoverMethod = pType;
        }
        public DiscoveryTypes DiscoverMethod { get; set; }
        public IP_Version IPAddressFamily { get; set; }
    }
}
