/*
 * Looks up local network facts through DNS and the network interface list: an IPv4 address, a host
 * name, a subnet mask, a gateway address and the family of an address text. Each method catches
 * every exception, logs it, and returns an empty string or IPV_NOT_DETECTED instead. The mask and
 * gateway feed the extended network scan when the caller gives neither.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MiviRa.Utils
{
    public static class NetworkHelper
    {
        public static string GetIPAddress(string hostname = "")
        {
            try 
            {
                // Empty means the local host. A null name fails in Dns.GetHostAddresses and ends
                // in the empty result.
                if (hostname == string.Empty) //to get current device IP Address
                {
                    hostname = Dns.GetHostName();
                }
                IPAddress[] localIPs = Dns.GetHostAddresses(hostname);

                // Returns the first IPv4 address in resolver order, passing over IPv6 addresses.
                foreach (IPAddress addr in localIPs)
                {
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return addr.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                MiviRaLogger.DebugLog(e.Message);
            }

            return string.Empty;
        }

        public static string GetHostName(string ipAddress = "")
        {
            string hostname = string.Empty;
            try
            {
                // An address text leads to a reverse lookup, and the entry's HostName is returned.
                hostname = System.Net.Dns.GetHostEntry(ipAddress)?.HostName ?? string.Empty;
            }catch(Exception e)
            {
                MiviRaLogger.DebugLog(e.Message);
                hostname = string.Empty;
            }
            return hostname;
        }

        #region subnetMask/gatewayAddress

        public static string GetSubnetMask()
        {
            try
            {
                // Takes the first IPv4 address of the first adapter that is up, in enumeration
                // order.
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return ip.IPv4Mask.ToString();
                            }
                        }
                    }
                }
            }catch(Exception e)
            {
                MiviRaLogger.DebugLog(e.Message);
            }
            return String.Empty;
        }

        public static string GetGatewayAddress()
        {
            string GatewayAddress = string.Empty;
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only wireless and Ethernet adapters are checked, whatever their status. The
                    // first gateway of the first such adapter that has any gateway is returned.
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        var gateways = adapter.GetIPProperties().GatewayAddresses;
                        if (gateways.Count > 0)
                        {
                            GatewayAddress = gateways[0].Address.ToString();
                            break; //support only support one gateway
                        }
                    }
                }
            }catch(Exception e)
            {
                MiviRaLogger.DebugLog(e.Message);
            }
            return GatewayAddress;
        }

        #endregion subnetMask/gatewayAddress

        #region IPVersionChecker
        /// <summary>
        /// This method parses the IP Address for IP version.
        /// </summary>
        public static IP_Version GetIpAddressFamily(string ipAddress)
        {
            IP_Version ipVersion = IP_Version.IPV_NOT_DETECTED;
            try
            {
                System.Net.IPEndPoint ipEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipAddress), 0);
                if (ipEndPoint.AddressFamily.ToString() == System.Net.Sockets.ProtocolFamily.InterNetwork.ToString())
                {
                    ipVersion = IP_Version.IPV_4;
                }
                else
                {
                    ipVersion = IP_Version.IPV_6;
                }
            }
            catch (Exception e)
            {
                // Null or unparsable text, such as abc, lands here.
                MiviRaLogger.DebugLog(e.Message);
                ipVersion = IP_Version.IPV_NOT_DETECTED;
            }
            return ipVersion;
        }
        #endregion IPVersionChecker
    }
}
