using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiviRa.Utils;

/// <summary>
/// Provides helper methods for working with IP addresses.
/// </summary>
namespace MiviRa
{
    public class IPHelper
    {
        /// <summary>
        /// Validate IPv4 or IPv6 address.
        /// </summary>
        /// <param name="ipAddress">The IP address to be validated.</param>
        /// <returns>True if the IP address is valid, otherwise false.</returns>
        public static bool isValidIP(string ipAddress)
        {
            try
            {
                string IPV4Pattern = "([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])";
                Regex patternV4 = new Regex("^(" + IPV4Pattern + @"\.){3}" + IPV4Pattern + "$",RegexOptions.IgnoreCase);

                string IPV6Pattern = @"([0-9a-fA-F]{1,4})";
                Regex patternV6 = new Regex("^(" + IPV6Pattern + @"\:){7}" + IPV6Pattern + "$", RegexOptions.IgnoreCase);

                if (patternV4.IsMatch(ipAddress))
                {
                    return true;
                }
                if (patternV6.IsMatch(ipAddress))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MiviRaLogger.DebugLog(e.Message);
                return false;
            }
        }

        /// <summary> 
        /// Convert a uint type IP address to string.
        /// </summary>
        /// <param name="ipUInt">The IP address to be converted.</param>
        /// <returns>An IP address in string.</returns>
        public static string GetIP4AddressAsString(uint ipUInt)
        {
            if (ipUInt == 0)
            {
                return "";
            }
            // BitConverter gives little-endian bytes on x86; reversing them puts the high octet
            // first, so 0xC0A80101 becomes 192.168.1.1.
            byte[] inBytes = BitConverter.GetBytes(ipUInt);
            Array.Reverse(inBytes);
            string ip = new IPAddress(inBytes).ToString();
            if(isValidIP(ip))
            {
                return ip;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Convert a string IP address to a uint address.
        /// </summary>
        /// <param name="ipAddress">The IP address to be converted.</param>
        /// <returns>An IP address in UInt.</returns>
        public static uint GetIP4AddressAsUInt(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress) || !isValidIP(ipAddress))
            {
                return 0;
            }

            if (IPAddress.TryParse(ipAddress, out IPAddress ip4))
            {
                byte[] addrBytes = ip4.GetAddressBytes();
                Array.Reverse(addrBytes);
                return BitConverter.ToUInt32(addrBytes, 0);
            }
            return 0;
        }

        /// <summary> 
        /// Get all IP-V4 addresses of a range as strings.
        /// </summary>
        /// <param name="ipv4">An IP-V4 address within the range.</param>
        /// <param name="mask">The mask to be applied to the IP address.</param>
        /// <param name="filterUsable">Whether to leave out the network and broadcast addresses.</param>
        /// <returns>A queue of the IP addresses in the range.</returns>
        public static ConcurrentQueue<string> GetIPV4AddressRangeAsStringList(string ipv4, string mask,bool filterUsable)
        {
            uint[] ipRange = GetIP4AddressRange(ipv4, mask, filterUsable);
            ConcurrentQueue<string> IPAddressList = new ConcurrentQueue<string>();
            Parallel.For((int)ipRange[0], (int)(++ipRange[1]), (i, state) =>
            {
                IPAddressList.Enqueue(GetIP4AddressAsString((uint)i));
            });
            return IPAddressList;
        }

        /// <summary> 
        /// Get the IP address range.
        /// </summary>
        /// <param name="ipv4">The IP-V4 address to be converted.</param>
        /// <param name="mask">The mask to be applied to the IP address.</param>
        /// <returns>An array of two UInt values representing the IP address range.</returns>
        public static uint[] GetIP4AddressRange(string ipv4, string mask, bool filterUsable)
        {
            // Initialize subnetMask and cidr 
            uint subnetMask = 0;

            // Check the mask type for CIDR notation
            if (mask.Contains("."))
            {
                // A dotted mask is parsed as an address; anything else is read as a prefix length.
                subnetMask = GetIP4AddressAsUInt(mask);
            }
            else
            {
                // A prefix of 24 shifts 0xFFFFFFFF right by 24 to 0x000000FF, inverted to
                // 0xFFFFFF00; the shift is done on 64 bits, as C# masks a 32-bit shift of 32 to 0,
                // so prefix 32 gives the full mask.
                subnetMask = ~(uint)((ulong)UInt32.MaxValue >> Convert.ToInt32(mask));
            }

            // Convert the IP address and subnet mask to UInt values
            uint ip = GetIP4AddressAsUInt(ipv4) & subnetMask;
            uint lastAddress = ip | ((UInt32.MaxValue) & (~subnetMask));
            
            // Get the first and last usable address of the range
            if (filterUsable)
            {
                ip++;
                lastAddress--;
            }
            return new uint[] { ip, lastAddress };
        }
    }
}
