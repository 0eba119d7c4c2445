/*
 * Wraps SNMPDiscovery to fetch one device's basic information by address, either on a thread-pool
 * task or synchronously, with no found-device callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiviRa.Discover;

namespace MiviRa.Utils
{
    public static class SNMPHelper
    {
        public static Task<DeviceInfo> GetDeviceBasicInfoAsync(CancellationToken token, string ipAddress, ushort pTimeout = 1000, string pCommunityStr = "public")
        {
            try
            {
                return Task.Run(() =>
                {
                    // The token is checked only before the query starts; GetDeviceBasicInfo itself
                    // does not receive it.
                    token.ThrowIfCancellationRequested();
                    var item = new SNMPDiscovery(null, pTimeout,pCommunityStr);
                    return item.GetDeviceBasicInfo(ipAddress, false);

                }, token);
            }
            catch (OperationCanceledException e1)
            {
                throw e1;
            }
        }

        public static DeviceInfo GetDeviceBasicInfo(string ipAddress, ushort pTimeout = 1000, string pCommunityStr = "public")
        { 
            // Differs from the async form only in passing true instead of false.
            return new SNMPDiscovery(null,pTimeout,pCommunityStr).GetDeviceBasicInfo(ipAddress, true);
        }
    }
}
