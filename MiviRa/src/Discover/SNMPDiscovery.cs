/*
 * Finds printers over SNMP v1, either by broadcasting to UDP port 161 or by querying one address,
 * and keeps only devices whose sysObjectID falls under the SNMP_IS_TALRIRA_PRINTER prefix.
 * Discover must be called first: it creates the Discoverer, hooks its agent-found event and stores
 * the token. StartDiscover or StartDiscoverAsync then sends the broadcast with the stored
 * community string and timeout. Each agent that responds is handled on a worker task, which calls
 * GetDeviceBasicInfo and raises LOCAL_NETWORK_DEVICE_FOUND when that call returns a record.
 * GetDeviceBasicInfo also works on its own for a single host, using Get for the ping OID and
 * GetList for name, product, location and serial number.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using MiviRa.Utils;

namespace MiviRa.Discover
{
    internal class SNMPDiscovery
    {
        private event DeviceDiscovererCallbackDelegate DeviceFound;
        public DiscoveryTypes GetDiscoveryType => DiscoveryTypes.DT_SNMP;

        /// <summary>
        /// Short ping timeout that GetDeviceBasicInfo uses by default, so hosts that stay silent
        /// are dropped quickly.
        /// </summary>
        int SNMP_GET_PING_TIMEOUT = 100; // millisec
        /// <summary>
        /// Timeout for the broadcast and for GetList's multi-OID request; it is 6000 ms unless the
        /// constructor is given another value.
        /// </summary>
        private int m_Timeout;
        private string m_CommunityString;
        private Discoverer discoverer;
        /// <summary>
        /// Token stored by Discover and passed to each Task.Run; it only keeps tasks from starting
        /// and does not stop work already running.
        /// </summary>
        private CancellationToken m_ct;

        /// <summary>
        /// Longer ping timeout, used when a caller sets useDefaultTimeout.
        /// </summary>
        private const int SNMP_GET_TIMEOUT = 1000; // millisec

        // MIVIRA_BROADCAST, when set, replaces the broadcast address (loopback for runs and tests).
        private static IPAddress BroadcastAddress => IPAddress.Parse(Environment.GetEnvironmentVariable("MIVIRA_BROADCAST") ?? IPAddress.Broadcast.ToString());

        /// <summary>
        /// A null callback leaves the event unset, so found devices are dropped without notice.
        /// </summary>
        public SNMPDiscovery(DeviceDiscovererCallbackDelegate pDeviceFoundEvent, int pTimeout = 6000,
            string pCommunityStr = "public")
        {
            if (pDeviceFoundEvent != null)
            {
                DeviceFound = pDeviceFoundEvent;
            }

            m_Timeout = pTimeout;
            m_CommunityString = pCommunityStr;
        }

        /// <summary>
        /// Must run before StartDiscover or StartDiscoverAsync, which use the Discoverer created
        /// here; calling it again creates a new Discoverer.
        /// </summary>
        public void Discover(CancellationToken ct)
        {
            discoverer = new Discoverer();
            discoverer.AgentFound += DiscovererAgentFound;
            m_ct = ct;
        }

        public void StartDiscover()
        {
            //https://stackoverflow.com/questions/2066037/when-should-i-use-ipaddress-any-versus-ipaddress-loopback/2071126#2071126
            discoverer.Discover(VersionCode.V1, new IPEndPoint(BroadcastAddress, 161),
                new OctetString(m_CommunityString), m_Timeout);
        }

        /// <summary>
        /// Starts the broadcast on a thread-pool task that carries the token stored by Discover.
        /// </summary>
        public Task StartDiscoverAsync()
        {
            return Task.Run(() =>
            {
                discoverer.DiscoverAsync(VersionCode.V1, new IPEndPoint(BroadcastAddress, 161),
                    new OctetString(m_CommunityString), m_Timeout);
            }, m_ct);
        }

        /// <summary>
        /// Called once for each responding agent; the SNMP lookup runs on its own task, so the
        /// handler returns without waiting for the queries.
        /// </summary>
        private void DiscovererAgentFound(object sender, AgentFoundEventArgs e)
        {
            Task.Run(() =>
            {
                DeviceInfo deviceInfo = GetDeviceBasicInfo(e.Agent.Address.ToString());
                if (deviceInfo != null)
                {
                    DeviceFound?.Invoke(DiscoveryStatus.LOCAL_NETWORK_DEVICE_FOUND, deviceInfo);
                }
            }, m_ct);
        }

        /// <summary>
        /// Returns null for empty input, a name that does not resolve, a device that is silent or
        /// does not match the prefix, or fewer than four field answers.
        /// </summary>
        public DeviceInfo GetDeviceBasicInfo(string ipAddrOrHostName, bool useDefaultTimeout = false)
        {
            if (ipAddrOrHostName == string.Empty)
            {
                return null;
            }

            string resolvedIp = string.Empty;
            string deviceIp = ipAddrOrHostName;

            IP_Version ipFamily = NetworkHelper.GetIpAddressFamily(ipAddrOrHostName);

            // Input that is not an IP literal is treated as a host name and resolved, and the
            // result is then recorded as IPv4.
            if (ipFamily == IP_Version.IPV_NOT_DETECTED)
            {
                resolvedIp = NetworkHelper.GetIPAddress(ipAddrOrHostName);

                if (resolvedIp == string.Empty)
                {
                    return null;
                }

                ipFamily = IP_Version.IPV_4;
                deviceIp = resolvedIp;
            }

            IPEndPoint printerIPEndPoint = new IPEndPoint(IPAddress.Parse(deviceIp), 161);
            // useDefaultTimeout selects SNMP_GET_TIMEOUT; otherwise the 100 ms ping timeout
            // applies.
            string sysObjectId = Get(SnmpConstants.SNMP_PING_OID, ref printerIPEndPoint, useDefaultTimeout ? SNMP_GET_TIMEOUT : SNMP_GET_PING_TIMEOUT);

            // The trailing dot makes the prefix match whole arcs only: 1.3.6.1.4.1.253.8 passes,
            // while 1.3.6.1.4.1.2530.1 fails.
            if (sysObjectId == string.Empty || !sysObjectId.StartsWith(SnmpConstants.SNMP_IS_TALRIRA_PRINTER + "."))
            {
                return null;
            }

            DeviceInfo deviceInfo = new DeviceInfo(DiscoveryTypes.DT_SNMP);
            deviceInfo.SysObjId = sysObjectId;
            deviceInfo.IPAddress = deviceIp;

            // Order matters, because the answers are read back by index 0 to 3 below.
            List<string> oidList = new List<string>();
            oidList.Add(SnmpConstants.SNMP_DEVICE_NAME);//DeviceName   -> device.name  -> Obrefen WorkCenter 7345
            oidList.Add(SnmpConstants.SNMP_PRODUCT_NAME);//Device Description   -> Obrefen WorkCenter 7835
            oidList.Add(SnmpConstants.SNMP_LOCATION);//Device Location  ->
            oidList.Add(SnmpConstants.SNMP_SERIAL_NO);//device.serialnumber -> NEW1234556

            List<string> result = GetList(oidList, ref printerIPEndPoint);
            // GetList skips NoSuchInstance and NoSuchObject values and returns an empty list on
            // error, so a single missing field makes the count drop below four and rejects the
            // device.
            if (result == null || result.Count < oidList.Count)
            {
                return null;
            }

            deviceInfo.Name = result[0].ToString();
            deviceInfo.ProductName = result[1].ToString();
            deviceInfo.Location = result[2].ToString();
            deviceInfo.SerialNumber = result[3].ToString();

            deviceInfo.ModelName = deviceInfo.Name;

            // An empty resolvedIp means the input was an IP literal, so DNSName comes from a
            // reverse lookup; for host name input, the given name is kept.
            if (resolvedIp == string.Empty)
            {
                deviceInfo.DNSName = NetworkHelper.GetHostName(ipAddrOrHostName);
            }
            else
            {
                deviceInfo.DNSName = ipAddrOrHostName; // leave value provided for reuse later
            }

            deviceInfo.IPAddressFamily = ipFamily;
            return deviceInfo;
        }

        /// <summary>
        /// Returns the value as text, or an empty string when the agent returns no variables or
        /// reports that the OID does not exist; every exception is logged and not thrown.
        /// </summary>
        private string Get(string oid, ref IPEndPoint printerIPEndPoint, int timeout = SNMP_GET_TIMEOUT)
        {
            string ret = "";

            try
            {
                IList<Variable> result = Messenger.Get(VersionCode.V1, printerIPEndPoint, new OctetString(m_CommunityString),
                    new List<Variable> { new Variable(new ObjectIdentifier(oid)) }, timeout);
                if (result.Count >= 1)
                {
                    string value = result[0].Data.ToString();
                    if (value != "NoSuchInstance" && value != "NoSuchObject")
                    {
                        ret = value;
                    }
                }
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::Get() - IP={0}, OID={1}, TimeoutException={2}",
                    printerIPEndPoint.Address, oid, ex.Message));
            }
            catch (Lextm.SharpSnmpLib.Messaging.ErrorException ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::Get() - IP={0}, OID={1}, ErrorException={2}", printerIPEndPoint.Address, oid, ex.Message));
            }
            catch (Lextm.SharpSnmpLib.SnmpException ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::Get() - IP={0}, OID={1}, SnmpException={2}", printerIPEndPoint.Address, oid, ex.Message));
            }
            catch (SocketException ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::Get() - IP={0}, OID={1} SocketException={2}", printerIPEndPoint.Address, oid, ex.Message));
            }
            catch (Exception ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::Get() - IP={0}, OID={1} Exception={2}", printerIPEndPoint.Address, oid, ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// Obtain list of SNMP OIDs
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="printerIPEndPoint"></param>
        /// <returns></returns>
        private List<string> GetList(List<string> oid, ref IPEndPoint printerIPEndPoint)
        {
            // Puts every OID into one request sent with m_Timeout; answers keep the request order,
            // but skipped missing values shift later answers down one place.
            List<Variable> lstOidAndData = new List<Variable>();
            for (int i = 0; i < oid.Count; i++)
            {
                lstOidAndData.Add(new Variable(new ObjectIdentifier(oid[i])));
            }

            List<string> list = new List<string>();
            try
            {
                IList<Variable> result = Messenger.Get(VersionCode.V1, printerIPEndPoint, new OctetString(m_CommunityString),
                    lstOidAndData, m_Timeout);
                for (int i = 0; i < result.Count; i++)
                {
                    string strValue = result[i].Data.ToString();
                    if (strValue != "NoSuchInstance" && strValue != "NoSuchObject")
                    {
                        list.Add(strValue);
                    }
                }
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::GetList() - IP={0}, TimeoutException={1}", printerIPEndPoint.Address, ex.Message));
            }
            catch (Lextm.SharpSnmpLib.Messaging.ErrorException ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::GetList() - IP={0}, ErrorException={1}", printerIPEndPoint.Address, ex.Message));
            }
            catch (Lextm.SharpSnmpLib.SnmpException ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::GetList() - IP={0}, SnmpException={1}", printerIPEndPoint.Address, ex.Message));
            }
            catch (Exception ex)
            {
                MiviRaLogger.DebugLog(string.Format("SNMP::GetList() - IP={0}, Exception={1}", printerIPEndPoint.Address, ex.Message));
            }
            // After an exception the list comes back empty, and the error is only logged.
            return list;
        }
    }
}
