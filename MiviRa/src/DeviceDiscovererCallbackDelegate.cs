/*
 * Defines the callback signature that discoverers use to report a status together with a found
 * device.
 */
namespace MiviRa
{
    public delegate void DeviceDiscovererCallbackDelegate(DiscoveryStatus eType, DeviceInfo pDeviceFound);
}
