/*
 * Maps printer addresses to host names and IP addresses, identifies devices over SNMP and
 * downloads text or files over HTTP. Addresses may come with a port or IPv6 brackets, and
 * StripPort removes these before any lookup or SNMP query. Resolve is the single path to DNS and
 * reverse lookups for both MapNetworkName overloads and GetIpAddress. Its results are cached in
 * _names until ClearCache is called. Logging goes through an optional ILogEvent, so every log call
 * tolerates its absence.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MiviRa.Utils;

namespace MeldeBex.Model
{
    /// <summary>
    /// Address mapping, device identification and downloads; SNMP and the IPP lookup are handed on to MiviRa.
    /// </summary>
    public partial class NetworkSvc : INetworkSvc
    {
        public static readonly Regex Ipv4Pattern = new Regex(@"^\d{1,3}(\.\d{1,3}){3}$");

        private readonly IOperatingSystem _os;
        /// <summary>
        /// Null when the service provider has no ILogEvent; every use goes through log?.
        /// </summary>
        private readonly ILogEvent log;
        /// <summary>
        /// Keyed by the port-stripped input exactly as given, so "Printer" and "printer" are cached
        /// apart; the value is the host name and all addresses, and failed lookups are stored too,
        /// as a null name with an empty array.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<string, IPAddress[]>> _names = new ConcurrentDictionary<string, Tuple<string, IPAddress[]>>();

        public NetworkSvc(IServiceProvider sp, IOperatingSystem os)
        {
            _os = os;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
        }

        public void CleanUpAfterInstallation()
        {
        }

        /// <summary>
        /// With no ip the message is a URL whose text is returned; else it is a path on the device's web server.
        /// </summary>
        public string GetResponse(string ip, string message)
        {
            string url = string.IsNullOrEmpty(ip) ? message : "http://" + ip + "/" + message.TrimStart('/');
            using (var client = new WebClient())
                return client.DownloadString(url);
        }

        public void IdentifyAddress(string address, out string friendlyName, out string sysobjectid, out string serialNumber)
        {
            // SNMP query with a 1000 timeout and community "public"; when it returns null, all
            // three outputs are null.
            var info = SNMPHelper.GetDeviceBasicInfo(StripPort(address), 1000, "public");
            friendlyName = info?.Name;
            sysobjectid = info?.SysObjId;
            serialNumber = info?.SerialNumber;
        }

        public string GetIpOrHostNameFromBidiSchemaQuery(string queueName)
        {
            return DiscoveryHelper.GetRawIpOrHostName(queueName);
        }

        public bool LoadFileFromUri(string path, string target, EventHandler<DownloadProgressChangedEventArgs> handler = null)
        {
            try
            {
                // The target folder must exist before WebClient writes the file.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var client = new WebClient())
                {
                    if (handler != null)
                        client.DownloadProgressChanged += (s, e) => handler(s, e);
                    // Wait blocks until the download ends and wraps any failure in an
                    // AggregateException, which is why the catch logs the inner exception's
                    // message.
                    client.DownloadFileTaskAsync(new Uri(path), target).Wait();
                }
                return true;
            }
            catch (Exception e)
            {
                log?.LogEvent("LoadFileFromUri " + path + ": " + (e.InnerException ?? e).Message);
                return false;
            }
        }

        public string AddressFromQueue(string queue)
        {
            return GetIpOrHostNameFromBidiSchemaQuery(queue);
        }

        public void ClearDownloadDirectory()
        {
            // Only files at the top level are deleted; subfolders and their contents stay.
            if (Directory.Exists(_os.DownloadDirectory))
                foreach (var file in Directory.GetFiles(_os.DownloadDirectory))
                    File.Delete(file);
        }

        public bool CanUserAccessInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public string GetIpAddress(string address)
        {
            return MapNetworkName(address, out _, out string ip) ? ip : null;
        }

        public bool IsV6(string address)
        {
            return IPAddress.TryParse(StripPort(address), out var ip) && ip.AddressFamily == AddressFamily.InterNetworkV6;
        }

        public string Canonical(string address)
        {
            string bare = StripPort(address);
            return IPAddress.TryParse(bare, out var ip) ? ip.ToString() : bare?.ToLowerInvariant();
        }

        public bool MapNetworkName(string input, out string hostname, out string address, bool ipv4only = false)
        {
            address = null;
            if (!Resolve(input, out hostname, out var all))
                return false;
            // IPv4 wins even when it is not first; with none, the first other address is returned
            // in brackets, e.g. "[fe80::1]", so it can be joined to a port or URL.
            var v4 = all.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            if (v4 != null)
                address = v4.ToString();
            else if (!ipv4only && all.Length > 0)
                address = "[" + all[0] + "]";
            return address != null;
        }

        public bool MapNetworkName(string input, out string hostname, out string[] ipv4address, out string[] otherAddress)
        {
            bool found = Resolve(input, out hostname, out var all);
            // Resolve sets all to an empty array on failure, so both arrays are empty rather than
            // null when nothing is found.
            ipv4address = all.Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray();
            otherAddress = all.Where(a => a.AddressFamily != AddressFamily.InterNetwork).Select(a => a.ToString()).ToArray();
            return found && all.Length > 0;
        }

        public string GetSerialNumber(string port)
        {
            return SNMPHelper.GetDeviceBasicInfo(StripPort(port), 1000, "public")?.SerialNumber;
        }

        public string GetProduct(string port)
        {
            return SNMPHelper.GetDeviceBasicInfo(StripPort(port), 1000, "public")?.ProductName;
        }

        public void ClearCache()
        {
            // Also drops cached failures, so the next call retries DNS for names that failed
            // before.
            _names.Clear();
        }

        /// <summary>
        /// Host name and addresses of an address or name; lookups are kept until ClearCache.
        /// </summary>
        private bool Resolve(string input, out string hostname, out IPAddress[] all)
        {
            hostname = null;
            all = new IPAddress[0];
            string bare = StripPort(input);
            if (string.IsNullOrEmpty(bare))
                return false;
            // ConcurrentDictionary.GetOrAdd may run this factory more than once for the same key
            // under concurrent calls, but only one result is stored.
            var entry = _names.GetOrAdd(bare, name =>
            {
                try
                {
                    if (IPAddress.TryParse(name, out var ip))
                    {
                        // An IP literal gets a reverse lookup for its name, but its address list
                        // is only the literal itself; an empty name becomes null.
                        string host = NetworkHelper.GetHostName(name);
                        return Tuple.Create(string.IsNullOrEmpty(host) ? null : host, new[] { ip });
                    }
                    // For a name, the input itself is reported as the host name and DNS supplies
                    // the addresses.
                    return Tuple.Create(name, Dns.GetHostAddresses(name));
                }
                catch (Exception e)
                {
                    log?.LogEvent("MapNetworkName " + name + ": " + e.Message);
                    return Tuple.Create<string, IPAddress[]>(null, new IPAddress[0]);
                }
            });
            hostname = entry.Item1;
            all = entry.Item2;
            return all.Length > 0;
        }

        /// <summary>
        /// Drops brackets and port: "[fe80::1]:631" gives "fe80::1", "10.0.0.5:9100" gives "10.0.0.5".
        /// </summary>
        private static string StripPort(string address)
        {
            if (string.IsNullOrEmpty(address))
                return address;
            address = address.Trim();
            if (address.StartsWith("["))
                return address.Substring(1, Math.Max(0, address.IndexOf(']') - 1));
            // Exactly one colon marks host:port, e.g. "printer:9100" gives "printer"; a bare IPv6
            // address has several colons and is left whole.
            return address.Count(c => c == ':') == 1 ? address.Substring(0, address.IndexOf(':')) : address;
        }
    }
}
