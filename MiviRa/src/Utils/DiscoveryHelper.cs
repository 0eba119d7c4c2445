/*
 * Finds printer-related devices on the local machine by building PowerShell queries, running them
 * on the shared PowerShellHelper instance and reading properties from the returned objects. Every
 * value placed in a query passes through EscapePowerShellString, and doubled braces in the format
 * strings become literal script-block braces. USB queues are resolved by listing USB hubs with a
 * fixed vendor filter, then matching each queue's port name against each device's PnP properties.
 * IPP devices are resolved by finding the port name in their properties and then reading a print
 * URL. Failures are logged and become null, or an empty or partial list, never exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;

namespace MiviRa.Utils
{
    public static class DiscoveryHelper
    {

        /// <summary>
        /// Escapes a value so that it stays literal inside a double-quoted PowerShell string.
        /// </summary>
        private static string EscapePowerShellString(string value)
        {
            // Null passes through, and string.Format then renders it as empty text inside the
            // query.
            if (value == null)
            {
                return null;
            }
            // The backtick, PowerShell's escape character, is doubled first so the backticks added
            // before quotes and dollar signs are not doubled again; for example a"$b becomes
            // a`"`$b. The typographic double quotes are escaped too, as PowerShell also accepts
            // them as string delimiters.
            return value.Replace("`", "``").Replace("\"", "`\"").Replace("$", "`$")
                .Replace("\u201C", "`\u201C").Replace("\u201D", "`\u201D").Replace("\u201E", "`\u201E");
        }

        /// <summary>
        /// Returns true only when three checks pass: the device has a property containing the port
        /// name, one carrying the fixed manufacturer text, and one holding an ipp/print URL.
        /// Otherwise the out value stays empty and false is returned.
        /// </summary>
        private static bool GetRawIpOrHostNameByInstanceID(string instanceId, string port, out string ipOrHostname)
        {
            ipOrHostname = string.Empty;
            try
            {
                // A -like pattern with * on both sides is a substring match, so any property whose
                // Data contains the port name counts.
                string strQuery = string.Format("Get-PnpDeviceProperty -InstanceID \"{0}\"| where {{$_.Data -like \"*{1}*\" }}", EscapePowerShellString(instanceId), EscapePowerShellString(port));
                Collection<PSObject> results = PowerShellHelper.Instance.GetQueryResults(strQuery);
                if (results.Count() > 0)
                {
                    // The second query narrows the properties to the print URL and manufacturer
                    // entries and selects only Data, which the checks below read through ToString.
                    strQuery = string.Format("Get-PnpDeviceProperty -InstanceID \"{0}\"| where {{$_.Data -like \"*Ipp/print*\" -or $_.Data -like \"*MFG:Obrefen*\" -or $_.Data -like \"*MANUFACTURER:Obrefen*\"}} | select Data", EscapePowerShellString(instanceId));
                    results = PowerShellHelper.Instance.GetQueryResults(strQuery);

                    if (results != null)
                    {
                        if (results.Where(d => d.ToString().Contains("MFG:Obrefen") || d.ToString().Contains("MANUFACTURER:Obrefen")).Count() > 0)
                        {
                            bool foundCorrectAddress = false;
                            foreach (var result in results)
                            {
                                string resStr = result.ToString();
                                if (resStr.Contains("ipp/print") && !foundCorrectAddress)
                                {
                                    foundCorrectAddress = true;
                                    String[] substrings = resStr?.Split('/');
                                    string hostOrAddress = substrings?[2];
                                    ipOrHostname = hostOrAddress?.Split(':')[0];
                                    // Only the first result holding the URL is used.
                                    return true;
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) { MiviRaLogger.DebugLog(e.Message); }
            return false;
        }

        /// <summary>
        /// Retrieves the raw IP address or hostname associated with the specified port name.
        /// </summary>
        /// <param name="PortName">The port name for which to retrieve the IP address or hostname.</param>
        /// <returns>The raw IP address or hostname associated with the specified port name. Returns null if not found.</returns>
        public static string GetRawIpOrHostName(string PortName)
        {
            try
            {
                // Lists PnP devices whose instance id contains IPP in any case; the check below
                // then keeps only ids with the exact segment \IPP\.
                string strQuery = string.Format("Get-PnpDevice | Where-Object {{$_.instanceid -like \"*IPP*\" }} | select Name,InstanceId");
                Collection<PSObject> results = PowerShellHelper.Instance.GetQueryResults(strQuery);
                if (results != null)
                {
                    foreach (var result in results)
                    {
                        string instanceid = result.Members["InstanceId"].Value.ToString();
                        if (instanceid.Contains(@"\IPP\"))
                        {
                            string resStr;
                            // The first device that resolves wins, and later devices are not
                            // queried.
                            if (GetRawIpOrHostNameByInstanceID(instanceid, PortName, out resStr))
                            { 
                                return resStr;
                            }
                        }
                    }
                }
            } catch(Exception e) { MiviRaLogger.DebugLog(e.Message); }
            // Null when no device resolves, the listing returns nothing, or a step throws.
            return null;
        }

       /// <summary>
       /// Retrieves USB information of the connected model whose device properties contain the given port name.
       /// </summary>
       /// <param name="ConnectedUSBModels">List of connected USB models.</param>
       /// <param name="portname">The port name.</param>
       /// <returns>USB information including PNP ID, PID and friendly name, or null if not found.</returns>
        private static Tuple<string, string, string> GetUSBInfoByPortName(List<Tuple<string, string, string>> ConnectedUSBModels, string portname)
        {
            try
            {
                // Models are tried in list order, one PowerShell query each, and the first whose
                // properties contain the port name is returned.
                foreach (var UsbModelInfo in ConnectedUSBModels)
                {
                    string instanceId = UsbModelInfo.Item1;
                    // A null port name is formatted as empty text, leaving the pattern **, so the
                    // first model with any property result matches.
                    string strQuery = string.Format(@"Get-PnpDeviceProperty -InstanceID ""{0}""| where-object {{$_.Data -like ""*{1}*"" }}", EscapePowerShellString(instanceId), EscapePowerShellString(portname));
                    System.Collections.ObjectModel.Collection<PSObject> results = PowerShellHelper.Instance.GetQueryResults(strQuery);
                    if (results != null && results.Count() > 0)
                    {
                        // The new tuple carries the same three items: PnP id, PID and friendly
                        // name.
                        return new Tuple<string, string, string>(UsbModelInfo.Item1, UsbModelInfo.Item2, UsbModelInfo.Item3);
                    }
                }
            } catch(Exception e) { MiviRaLogger.DebugLog(e.Message); }
            // Null when no model matches or a query throws.
            return null;
        }

        /// <summary>
        /// Gets the list of USB connected device information including PNPDeviceID, PID and Name.
        /// </summary>
        /// <returns>List of tuples containing PNPDeviceID, PID, and Name.</returns>
        public static List<Tuple<string, string, string>> GetUSBConnectedDeviceInfos()
        {
            List<Tuple<string, string, string>> ObrefenUSBConnectedModels = new List<Tuple<string, string, string>>();
            try
            {
                // Keeps USB hub entries whose PnP id contains the fixed vendor id text and does
                // not contain MI_0, and returns only their pnpdeviceid.
                string strQuery = string.Format(@"Get-CimInstance -classname Win32_USBHub | Where-Object {{$_.pnpdeviceid -like ""*VID_0924*"" -and $_.pnpdeviceid -notlike ""*MI_0*"" }} | select-object -property pnpdeviceid");
                var results = PowerShellHelper.Instance.GetQueryResults(strQuery);
                
                if (results != null && results.Count() > 0)
                {
                    foreach (PSObject result in results)
                    {
                        string pnpDeviceId = result.Members["pnpdeviceid"].Value?.ToString();

                        // Reads each device's bus-reported device description property, which
                        // becomes its friendly name.
                        var strQueryPnpDevicePropertyData = string.Format("Get-PnpDeviceProperty -InstanceID \"{0}\"| where-object {{$_.keyname -like \"*device_busreporteddeviceDesc*\"}}", EscapePowerShellString(pnpDeviceId));
                        System.Collections.ObjectModel.Collection<PSObject> friendlyName = PowerShellHelper.Instance.GetQueryResults(strQueryPnpDevicePropertyData);
                        if (friendlyName != null && friendlyName.Count() > 0)
                        {
                            // One tuple is added per returned property, so a device yielding
                            // several results appears several times.
                            foreach (PSObject device in friendlyName)
                            {
                                string fName = device.Members["Data"].Value.ToString();
                                

                                // The PID is the four characters after PID_. In
                                // USB\VID_1234&PID_5678\SN, the index of PID_ plus 4 points at
                                // 5678.
                                int pidIndex = pnpDeviceId.IndexOf(@"PID_") + 4;
                                string PID = pnpDeviceId.Substring(pidIndex, 4);
                                ObrefenUSBConnectedModels.Add(new Tuple<string, string, string>(pnpDeviceId, PID, fName));
                            }
                        }
                    }
                }
            }
            catch (Exception e) { MiviRaLogger.DebugLog(e.Message); }
            // An exception ends the scan; entries added before it are kept and returned.
            return ObrefenUSBConnectedModels;
        }

        /// <summary>
        /// Gets the list of local machine USB queues info, including PNPDeviceId, PID, device name and queue name.
        /// </summary>
        /// <returns>List of tuples containing PNPDeviceId, PID, device name and queue name.</returns>
        public static List<Tuple<string, string, string, string>> GetLocalMachineUSBQueuesInfos()
        {
            List<Tuple<string, string, string, string>> AllQueues = new List<Tuple<string, string, string, string>>();
            try
            {
                // Lists printer queues whose port name starts with USB, keeping only name and
                // portname.
                string strQuery = string.Format("Get-printer | Where-Object {{$_.portname -like \"USB*\" }} | select name,portname");
                System.Collections.ObjectModel.Collection<PSObject> queryResults = PowerShellHelper.Instance.GetQueryResults(strQuery);
                // Connected devices are listed once and reused for every queue. If either list is
                // empty, the result is empty.
                List<Tuple<string, string, string>> USBConnectedDeviceInfos = GetUSBConnectedDeviceInfos();
                if (USBConnectedDeviceInfos != null && USBConnectedDeviceInfos.Count() > 0  && queryResults != null && queryResults.Count() > 0)
                {
                    foreach (PSObject result in queryResults)
                    {
                        string portname = result.Members["portname"].Value?.ToString(); 
                        string name = result.Members["name"].Value?.ToString();                 
                     
                        // Each queue costs one PowerShell query per connected device until one
                        // matches; queues with no matching device are left out.
                        var USBInfo = GetUSBInfoByPortName(USBConnectedDeviceInfos, portname);
                        if (USBInfo != null)
                        {
                            // Items are PnP id, PID, friendly name and queue name; several queues
                            // on one device each give their own entry.
                            AllQueues.Add(new Tuple<string, string, string, string>(USBInfo.Item1, USBInfo.Item2, USBInfo.Item3, name));

                        }
                    }
                }
            } catch (Exception e) { MiviRaLogger.DebugLog(e.Message); }
            return AllQueues;
        }
    }
}
