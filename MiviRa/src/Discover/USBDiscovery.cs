/*
 * Reports USB-connected devices listed by DiscoveryHelper through the constructor's callback, on a
 * worker task. Each device is sent as LOCAL_MACHINE_DEVICE_FOUND with VID fixed at 0924 and with
 * the PNP ID, PID and name taken from the tuple.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiviRa.Discover;
using MiviRa.Utils;

namespace MiviRa.Discover
{
    internal class USBDiscovery
    {
        private event DeviceDiscovererCallbackDelegate DeviceFound;
        public DiscoveryTypes GetDiscoveryType => DiscoveryTypes.DT_USB;

        public USBDiscovery(DeviceDiscovererCallbackDelegate deviceFoundEvent)
        {
            DeviceFound = deviceFoundEvent;
        }

        public Task StartDiscoverAsync(CancellationToken ct)
        {
            // The token only keeps the task from starting; the loop itself does not check for
            // cancellation.
            return Task.Run(() =>
            {
                foreach (Tuple<string, string, string> info in DiscoveryHelper.GetUSBConnectedDeviceInfos())
                {
                    DeviceInfo deviceInfo = new DeviceInfo(DiscoveryTypes.DT_USB);
                    deviceInfo.VID = "0924";
                    deviceInfo.PNPID = info.Item1;
                    deviceInfo.PID = info.Item2;
                    // Item3 fills both the model name and the product name.
                    deviceInfo.ModelName = info.Item3;
                    deviceInfo.ProductName = info.Item3;
                    DeviceFound?.Invoke(DiscoveryStatus.LOCAL_MACHINE_DEVICE_FOUND, deviceInfo);
                }

            }, ct);
        }
    }
}
