using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Network and address services used for discovery, lookups and downloads.
    /// </summary>
    public interface INetworkSvc
    {
        /// <summary>
        /// Sends a message to the device at ip and returns its reply.
        /// </summary>
        string GetResponse(string ip, string message);

        /// <summary>
        /// Queries the address and returns its name, sysObjectId and serial number through out parameters.
        /// </summary>
        void IdentifyAddress(string address, out string friendlyName, out string sysobjectid, out string serialNumber);

        /// <summary>
        /// Reads the printer address configured for a queue through the bidi schema.
        /// </summary>
        string GetIpOrHostNameFromBidiSchemaQuery(string queueName);

        /// <summary>
        /// Loads the file from the manifest - uncompresses if needed
        /// </summary>
        bool LoadFileFromUri(string path, string target, EventHandler<DownloadProgressChangedEventArgs> handler = null);

        /// <summary>
        /// Printer address behind the port of the given queue.
        /// </summary>
        string AddressFromQueue(string queue);
        /// <summary>
        /// Removes all the files in the local download directory
        /// </summary>
        void ClearDownloadDirectory();

        /// <summary>
        /// Removes downloaded files and temporary state left over from installation.
        /// </summary>
        void CleanUpAfterInstallation();

        /// <summary>
        /// True when the internet is reachable; downloads rely on it.
        /// </summary>
        bool CanUserAccessInternet();

        /// <summary>
        /// Resolves a host name or address to an IP address string.
        /// </summary>
        string GetIpAddress(string address);

        /// <summary>
        /// Determines if an address is ipv6
        /// </summary>
        /// <param name="address">ip address</param>
        bool IsV6(string address);

        /// <summary>
        /// Converts and ip address to a canonical form suitable to pass
        /// to other components in the smartstart system.
        /// </summary>
        string Canonical(string address);

        /// <summary>
        /// Converts a network name into an address (optional hostname and ipv6 supported) (throws away port information)
        /// </summary>
        /// <param name="input">network dns name or ip address</param>
        /// <param name="ipv4only">True if the resulting address must be ipv4</param>
        /// <param name="address">The resulting IP address (if not IPV4Only, if it is an IPV6 address, it will be wrapped in brackets [2001:123::]</param>
        bool MapNetworkName(string input, out string hostname, out string address, bool ipv4only = false);

        /// <summary>
        /// Splits resolved addresses into IPv4 and other addresses; an overload of the one above
        /// with arrays.
        /// </summary>
        bool MapNetworkName(string input, out string hostname, out string[] ipv4address, out string[] otherAddress);

        /// <summary>
        /// Serial number read from the device on the given port.
        /// </summary>
        string GetSerialNumber(string port);

        string GetProduct(string port);

        /// <summary>
        /// Clears cached network lookups so later queries hit the network again.
        /// </summary>
        void ClearCache();
    }
}
