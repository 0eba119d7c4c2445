/*
 * Finds printers known to this machine and reports each one through the callback given to the
 * constructor. DiscoverAsync runs up to two parallel tasks. One task reads filtered print queues
 * through PowerShell, turns each queue's port into a host address from a WSD port name or a WMI
 * TCP/IP port lookup, fills in SNMP data when the device answers, and reports the queue. The other
 * task reports USB queues listed by DiscoveryHelper. Both tasks share the cancellation token and
 * can raise the callback at the same time from worker threads; the method awaits both, logs any
 * exception and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MiviRa.Utils;

namespace MiviRa.Discover
{
    internal class LocalMachineDeviceDiscovery
    {
        private event DeviceDiscovererCallbackDelegate DeviceFound;
        public DiscoveryTypes GetDiscoveryType => DiscoveryTypes.DT_LOCAL;

        /// <summary>
        /// Matches WSD port names: "WSD-" followed by hex groups joined by dots or hyphens, so
        /// WSD-1a2b-3c4d.5e matches.
        /// </summary>
        readonly Regex patternWsd = new Regex("^WSD-[0-9A-Fa-f]+([.-][0-9A-Fa-f]+)*$");

        public LocalMachineDeviceDiscovery(DeviceDiscovererCallbackDelegate deviceFoundEvent)
        {
            DeviceFound = deviceFoundEvent;
        }

        /// <summary>
        /// When USBOnly is true, only the USB queue task runs. A cancellation check before each
        /// device ends the running task with OperationCanceledException, which surfaces through
        /// WhenAll.
        /// </summary>
        public async Task DiscoverAsync(CancellationToken ct, bool USBOnly = false)
        {
            try
            {
                List<Task> tasks = new List<Task>();
                if (!USBOnly)
                {
                    var taskPrinter = Task.Run(async () =>
                    {
                        // Keeps only queues on the IPP class driver or a driver whose name
                        // contains Obrefen, and drops queues on USB ports, which the USB scan
                        // reports.
                        string cmd =
                            "Get-Printer | Where-Object {($_.DriverName -like \"Microsoft IPP Class Driver\" -or $_.DriverName -like \"*Obrefen*\") -and $_.portname -notlike \"USB*\"}";
                        Collection<PSObject> results = PowerShellHelper.Instance.GetQueryResults(cmd);
                        foreach (PSObject psObject in results ?? new Collection<PSObject>())
                        {
                            DeviceInfo deviceInfo = new DeviceInfo(DiscoveryTypes.DT_LOCAL);
                            string portName = psObject.Properties["PortName"].Value.ToString();
                            string localName = psObject.Properties["Name"]?.Value?.ToString();
                            string hostAddress = null;
                            ct.ThrowIfCancellationRequested();
                            if (patternWsd.IsMatch(portName))
                            {
                                // A WSD queue without a name gets no host address, so it is not
                                // reported.
                                hostAddress = localName is null ? null : DiscoveryHelper.GetRawIpOrHostName(portName);
                            }
                            else
                            {
                                // Backslashes and single quotes are escaped so the port name fits
                                // inside the quoted WQL LIKE pattern.
                                string wqlPortName = portName.Replace("\\", "\\\\").Replace("'", "\\'");
                                using ManagementObjectSearcher mos = new ManagementObjectSearcher(
                                    "SELECT * FROM Win32_TCPIPPrinterPort where Name LIKE '" + wqlPortName + "'");
                                using ManagementObjectCollection queryCollection = mos.Get();
                                // If several ports match, the host address of the last one is
                                // kept; if none match, hostAddress stays null and the queue is
                                // skipped.
                                foreach (ManagementObject m in queryCollection)
                                {
                                    //HostAddress
                                    hostAddress = m.Properties["HostAddress"].Value.ToString();
                                    m.Dispose();
                                }
                            }

                            ct.ThrowIfCancellationRequested();
                            // Only queues with a resolved host address are reported.
                            if (hostAddress != null)
                            {
                                // The SNMP record replaces the bare one when the device answers;
                                // the queue's own address, driver, queue name and location are
                                // then written over it in either case.
                                DeviceInfo deviceInfoSNMP = await SNMPHelper.GetDeviceBasicInfoAsync(ct, hostAddress);
                                if (deviceInfoSNMP != null)
                                    deviceInfo = deviceInfoSNMP;
                                deviceInfo.IPAddress = hostAddress;
                                deviceInfo.DriverName = psObject.Properties["DriverName"].Value.ToString();
                                deviceInfo.LocalQueueName = localName;
                                deviceInfo.Location = psObject.Properties["Location"]?.Value?.ToString();
                                deviceInfo.DiscoverMethod = DiscoveryTypes.DT_LOCAL;
                                DeviceFound?.Invoke(DiscoveryStatus.LOCAL_MACHINE_DEVICE_FOUND, deviceInfo);
                            }
                        }
                    }, ct);
                    tasks.Add(taskPrinter);
                }

                var taskUSB = Task.Run(() =>
                {
                    // Each tuple supplies the PNP ID, the PID, the model name (also used as the
                    // product name) and the local queue name, in that order.
                    foreach (Tuple<string, string, string, string> info in DiscoveryHelper
                                 .GetLocalMachineUSBQueuesInfos())
                    {
                        ct.ThrowIfCancellationRequested();
                        DeviceInfo deviceInfo = new DeviceInfo(DiscoveryTypes.DT_USB)
                        {
                            PNPID = info.Item1,
                            PID = info.Item2,
                            ModelName = info.Item3,
                            ProductName = info.Item3,
                            LocalQueueName = info.Item4
                        };
                        DeviceFound?.Invoke(DiscoveryStatus.LOCAL_MACHINE_DEVICE_FOUND, deviceInfo);
                    }
                }, ct);
                tasks.Add(taskUSB);
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is logged and rethrown so the caller still sees it.
                MiviRaLogger.DebugLog(ex.Message);
                throw ex;
            }
            catch (Exception ex)
            {
                MiviRaLogger.DebugLog(ex.Message);
                throw ex;
            }
        }
    }
}
