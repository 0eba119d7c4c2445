/*
 * Finds the print queues installed on Windows that this program supports, and builds a printer
 * item and queue record for each one. UpdateInstalledPrintQueues starts a background task that
 * goes through the static qsvc field. That task clears the state from the previous run, reads
 * TCP/IP printer ports from WMI, and starts one task per port to resolve its address and register
 * its subnet for network discovery. It then enumerates Win32_Printer queues, filters them with
 * ValidateQueue and builds entries with ProcessQueue. Queues whose port was not yet resolved are
 * set aside and finished once the port tasks have run. At the end it sets the completion flags and
 * the wait handle, then raises QueueDiscoveryComplete; the unique-name helpers depend on the queue
 * names collected during that run.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Win32;
using MeldeBex.Model;


namespace MeldeBex.Model
{
	public class QueueSvc : IQueue
	{
        private const string WmiScope = "root\\CIMV2"; // Use this to scan all queues.
        /// <summary>
        /// Static, so it is shared by all instances; it makes the check-then-add on subnets in
        /// InternSubnetOf atomic while several map tasks call it at once.
        /// </summary>
        private static Mutex subnetGuard = new Mutex();

        private IServices _svc;

        private IOperatingSystem _os;
        private IManifestSvc _manifest;
        private IInstallationSvc _install;
        /// <summary>
        /// Static and overwritten by each constructor, because the static worker method logs
        /// through it.
        /// </summary>
        private static ILogEvent log;
        private static IServiceProvider serviceProvider;

        /// <summary>
        /// Holds every queue name seen in the OS, including queues that ValidateQueue skips, plus
        /// names added by AddNewlyInstalledPrintQueue; the unique-name check reads it.
        /// </summary>
        List<string> _namesOfAllPrintQueuesInOs = new List<string>();

        /// <summary>
        /// Only supported queues are kept here; it is cleared at the start of each discovery run
        /// and refilled by ProcessQueue.
        /// </summary>
        private ObservableCollection<IQueueInfo> _installedSupportedPrinterQueues;
        /// <summary>
        /// Keyed by port name, so all queues on one port share the first PrinterItem built for it.
        /// </summary>
        private ConcurrentDictionary<string,IPrinterItem> _prediscoveredPrinters = new ConcurrentDictionary<string, IPrinterItem>();
        /// <summary>
        /// Raw HostAddress per TCP/IP port from WMI; the worker does not clear it, so ports from
        /// earlier runs stay and are mapped again.
        /// </summary>
        private ConcurrentDictionary<string, string> addressByPortName = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Resolved address per port, written by the map tasks, ProcessQueue and
        /// AddNewlyInstalledPrintQueue; addressError marks a port whose mapping threw.
        /// </summary>
        private ConcurrentDictionary<string, string> ipByPortName = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, PrinterItem> printerByKey = new ConcurrentDictionary<string, PrinterItem>();


        // We have two states established at startup and maintained thereafter:
        public ManualResetEvent QueueDiscoveryCompletedEvent { get; set; } = new ManualResetEvent(false);

        public bool QueueDiscoveryInProgress { get; set; }  // True is queue discovery (local services) has been initiated
        public bool QueueDiscoveryCompleted { get; set; }   // True if queue discovery (local services) is complete.

        // Sending events:
        public event EventHandler QueueDiscoveryComplete;
        /// <summary>
        /// Raised on the background thread, once for each queue that ProcessQueue gets through,
        /// even if the queue was already listed.
        /// </summary>
        public event EventHandler<IPrinterDiscoveredEventArgs> QueueDiscovered;

        static readonly Regex ipv4SubnetPattern = new Regex(@"^([0-9]*\.[0-9]*\.[0-9]*\.)[0-9]*$");

        /// <summary>
        /// ValidateQueue accepts one of these only as a whole word in the driver name.
        /// </summary>
        private string[] supportedPdls = new string[] { "PS", "PCL6", "PCLm" };

        public QueueSvc(IServiceProvider sp, IServices svc)
        {
            _svc = svc;
            serviceProvider = sp;
            // Resolved with an "as" cast, so log is null if the provider has no ILogEvent.
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
            _os = svc.OperatingSystem;
            _install = svc.Installation;
            _manifest = svc.Manifest;

            _installedSupportedPrinterQueues = new ObservableCollection<IQueueInfo>();

        }

        /// <summary>
        /// Replaces the queue collection and starts discovery; the catch only sees errors raised
        /// while starting the task, because the work itself runs on another thread, and the method
        /// always returns true.
        /// </summary>
        public bool Initialize()
        {
            _installedSupportedPrinterQueues = new ObservableCollection<IQueueInfo>();

            try
            {
                UpdateInstalledPrintQueues();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return (true);
        }

        /// <summary>
        /// Returns null for a port not yet resolved, and may return addressError for a port whose
        /// mapping failed.
        /// </summary>
        public string IpAddressForPortname(string portname)
        {
            string ip;
            ipByPortName.TryGetValue(portname, out ip);
            return ip;
        }
        private bool InternSubnetOf(string ip)
        {
            if (string.IsNullOrEmpty(ip)) { return false; }
            Match m = ipv4SubnetPattern.Match(ip);
            if (!m.Success) { return false; }
            string subnet = m.Groups[1].Value + "0";
            subnetGuard.WaitOne();
            if (subnets.Contains(subnet)) { 
                subnetGuard.ReleaseMutex();
                return false; }
            log.LogEvent("InternSubnetOf-Add subnet to scan:" + subnet);
            _svc.Discovery.ExtendSearch(subnet);
            subnets.Add(subnet);
            subnetGuard.ReleaseMutex();
            return true;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the list of subnets already searched.
        /// </summary>
        public string[] GetSubnets()
        {
            return subnets.ToArray();
        }

        /// <summary>
        /// Records a queue installed after discovery; note the subnet comes from the printer item's
        /// IpAddress, while the port map takes the passed address.
        /// </summary>
        public void AddNewlyInstalledPrintQueue(IQueueInfo q, string address)
        {
            _installedSupportedPrinterQueues.Add(q);
            ipByPortName[q.QueuePortName] = NormalizeIp(address);
            InternSubnetOf(q.PrinterItem.IpAddress);
            _namesOfAllPrintQueuesInOs.Add(q.QueueName);
        }

        /// <summary>
        /// Points the static fields at this instance, then returns at once; callers wait through
        /// WaitForQueueDiscoveryToFinish or the QueueDiscoveryComplete event.
        /// </summary>
        public void UpdateInstalledPrintQueues()
        {
            qsvc = this;
            osvc = _os;
            queueTask = Task.Factory.StartNew(() => UpdateInstalledPrintQueuesWork());
        }

        /// <summary>
        /// Drops the queues still waiting for an address and stops tracking the map tasks, so the
        /// running discovery ends; true when one was running.
        /// </summary>
        public bool Cancel()
        {
            // The map tasks themselves keep running and may still write ipByPortName; emptying the
            // collections only lets the wait loop in EnumerateQueues exit.
            while (queuesWithUnmatchedIps.TryDequeue(out _)) { }
            mapTasks.Clear();
            return QueueDiscoveryInProgress;
        }

        /// <summary>
        /// Blocks with no timeout until the current or next run sets the event; always returns
        /// true.
        /// </summary>
        public bool WaitForQueueDiscoveryToFinish()
        {
            QueueDiscoveryCompletedEvent.WaitOne();
            return true;
        }

        /// <summary>
        /// The static worker reaches instance state only through qsvc, so the instance that last
        /// called UpdateInstalledPrintQueues is the one that is filled.
        /// </summary>
        static QueueSvc qsvc = null;
        static IOperatingSystem osvc = null;
        private Task queueTask;

        /// <summary>
        /// The order is needed: ports must be read before MapNetworkAddresses has anything to
        /// resolve, and mapping starts before the queues so that many lookups in ProcessQueue
        /// already hit; EnumerateQueues returns only after its wait loop ends.
        /// </summary>
        static private int UpdateInstalledPrintQueuesWork()
        {
            // This is run on another thread.
            qsvc.QueueDiscoveryInProgress = true;
            qsvc.QueueDiscoveryCompleted = false;
            // Reset before the collections are cleared, so a waiter cannot wake on the previous
            // run's signal and read half-built state.
            qsvc.QueueDiscoveryCompletedEvent.Reset();
            log.LogEvent("UpdateInstalledPrintQueues:Start");
            qsvc._installedSupportedPrinterQueues.Clear();
            qsvc._namesOfAllPrintQueuesInOs.Clear();
            qsvc.ipByPortName.Clear();


            ConcurrentDictionary<string, ManagementObject> queueByQueueName = new ConcurrentDictionary<string, ManagementObject>();
            qsvc._prediscoveredPrinters.Clear();
            string mgmtScope = WmiScope;
            qsvc.EnumeratePrinterTcpipPorts(mgmtScope);
            qsvc.MapNetworkAddresses();
            qsvc.EnumerateQueues(queueByQueueName, mgmtScope);
   
            qsvc.QueueDiscoveryInProgress = false;
            qsvc.QueueDiscoveryCompleted = true;
            // The handle is set before handlers run, so a thread waiting on it may resume while
            // QueueDiscoveryComplete handlers are still running.
            qsvc.QueueDiscoveryCompletedEvent.Set();

            // WaitHandle propogate change
            qsvc.QueueDiscoveryComplete?.Invoke(qsvc, null);
            log.LogEvent("UpdateInstalledPrintQueues:Stop");
            return 0;
        }
        public IEnumerable<IQueueInfo> GetCurrentlyInstalledPrintQueues()
        {
            return new List<IQueueInfo>(_installedSupportedPrinterQueues);  // Safety - copy before returning
        }

        /// <summary>
        /// Writes one log entry with a line per supported queue, built through StatusSvc.QInfo.
        /// </summary>
        private void DebugQueueDisplay()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Queue Summary:");
            foreach (var i in GetCurrentlyInstalledPrintQueues().Select(qinfo => new StatusSvc.QInfo(_svc, qinfo))) {
                sb.AppendLine("Port=" + i.QueuePortName + " Driver=" + i.DriverName + " DNS=" + i.DnsName + " Add=" + i.Address);
            }
            log.LogEvent(sb.ToString());
        }

        /// <summary>
        /// Reads every Win32_TCPIPPrinterPort; an exception is logged and swallowed, leaving
        /// whatever ports were read before it.
        /// </summary>
        private void EnumeratePrinterTcpipPorts(string mgmtScope)
        {
            log.LogEvent("EnumeratePrinterTcpipPorts");
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(mgmtScope, "SELECT * FROM Win32_TCPIPPrinterPort");
                using ManagementObjectCollection ports = searcher.Get();

                foreach (ManagementObject queue in ports)
                {
                    string portname = queue["Name"].ToString();
                    // A port without a host address is left out, so its queues are dropped as unmatchable.
                    string address = queue["HostAddress"]?.ToString();
                    if (address == null) { continue; }
                    addressByPortName[portname] = address;
                    log.LogEvent("EnumeratePrinterTcpipPorts:" + portname + " add=" + address);
                }
            }
            catch (Exception exc)
            {
                log.LogEvent("EnumeratePrinterTcpipPorts:" + exc.Message);
            }
        }

        /// <summary>
        /// Starts one task per known port; each task removes its own entry from mapTasks when it
        /// ends, which is what EnumerateQueues waits for.
        /// </summary>
        private void MapNetworkAddresses()
        {
            // Leftover tasks from an earlier run are forgotten but not stopped, and may still
            // write ipByPortName.
            if (mapTasks.Count > 0)
            {
                log.LogEvent($"!Discarding tasks-{mapTasks.Count}");
                mapTasks.Clear();
            }
            foreach (var item in addressByPortName)
            {
                Task mapThis = new Task(() =>
                {
                    try
                    {
                        string ip = item.Value;
                        string portname = item.Key;
                        InternSubnetOf(ip);
                        string dns;
                        string[] ipv4Addresses, otherAddresses;
                        if (_svc.Network.MapNetworkName(ip, out dns, out ipv4Addresses, out otherAddresses))
                        {
                            foreach (string ipv4 in ipv4Addresses)
                            {
                                InternSubnetOf(ipv4);
                                ipByPortName[item.Key] = NormalizeIp(ipv4);
                                log.LogEvent("MapNetworkAddresses:Port tcp/ip port:" + portname + " at " + ipv4 + "=" + dns);
                            }
                        }
                        else
                        {
                            InternSubnetOf(ip);

                            // The raw host address is stored after normalizing, so queues on this
                            // port can still be matched.
                            ipByPortName[portname] = NormalizeIp(ip); // It's better than nothing
                            log.LogEvent("MapNetworkAddresses:Port tcp/ip port:" + portname + " at " + ip + " - unable to DNS address");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error marker makes ProcessQueue reject this port instead of leaving
                        // its queues waiting as unmatched.
                        ipByPortName[item.Key] = addressError;
                        log.LogEvent("MapNetworkAddresses:" + ex.Message);
                    }
                    // Task.CurrentId inside the task is this task's Id, the same key used when it
                    // was stored below.
                    int taskActiveId = Task.CurrentId ?? -1;
                    mapTasks.TryRemove(taskActiveId, out _);
                });

                // Stored before Start, so the task cannot finish and try to remove itself before
                // its entry exists.
                mapTasks[mapThis.Id] = mapThis;
                mapThis.Start();
            }
        }

        /// <summary>
        /// Trims the text and strips IPv6 brackets: " [fe80::1] " gives "fe80::1", and "[fe80::1"
        /// loses only the "["; a null address throws.
        /// </summary>
        private string NormalizeIp(string address)
        {
            address = address.Trim();
            if (address.StartsWith("["))
            {
                address = address.Substring(1);
                if (address.EndsWith("]"))
                    address = address.Substring(0, (address.Length - 1));
            }
            return address;
        }

        /// <summary>
        /// The first pass processes every queue that is valid and resolved now; the loop after it
        /// finishes the queues whose port was still unresolved.
        /// </summary>
        private void EnumerateQueues(ConcurrentDictionary<string, ManagementObject> queueByQueueName, string mgmtScope)
        {
            try
            {
                // Enumerate queues
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(mgmtScope, "SELECT * FROM Win32_Printer");
                using ManagementObjectCollection printers = searcher.Get();
                foreach (ManagementObject queue in printers)
                {
                    // A queue that fails is logged and skipped, so the queues after it are still read.
                    try
                    {
                        if (ValidateQueue(queueByQueueName, queue) == false)
                        { continue; }
                        ProcessQueue(queueByQueueName, queue);
                    }
                    catch (Exception exc)
                    {
                        log.LogEvent("EnumerateQueues:" + exc.Message);
                    }
                }
                log.LogEvent("Waiting for ips to be matched");
                // The loop runs until no unmatched queue and no map task is left; with only tasks
                // left it polls once a second, and a dequeued queue is either processed or
                // dropped, never queued again.
                while (!queuesWithUnmatchedIps.IsEmpty || !mapTasks.IsEmpty)
                {
                    if (queuesWithUnmatchedIps.IsEmpty)
                    {
                        log.LogEvent($"Sleeping for Tasks:{mapTasks.Count()}");
                        Thread.Sleep(1000);
                        continue;
                    }

                    log.LogEvent($"queuesWithUnmatchedIps at:{queuesWithUnmatchedIps.Count()}");
                    if (queuesWithUnmatchedIps.TryDequeue(out ManagementObject queue))
                    {
                        string sQueueName = queue["Name"].ToString();
                        string portname = queue["PortName"].ToString();
                        log.LogEvent($"queuesWithUnmatchedIps dequeue {sQueueName} port {portname}");
                        if (ipByPortName.ContainsKey(portname))
                        {
                            ProcessQueue(queueByQueueName, queue);
                            continue;
                        }
                        // A port with no WMI host address can never be resolved, so its queue is
                        // dropped.
                        if (!addressByPortName.ContainsKey(portname))
                        {
                            log.LogEvent("Unmatchable port: " + portname); 
                            continue;
                        }
                        string address = addressByPortName[portname];
                        string hostname, mappedAddress;
                        // Resolves the port here instead of waiting for its map task; when no
                        // address comes back, the raw host address is used.
                        _svc.Network.MapNetworkName(address, out hostname, out mappedAddress);
                        ipByPortName[portname] = NormalizeIp(mappedAddress ?? address);
                        ProcessQueue(queueByQueueName, queue);
                    }
                }
            }
            catch (Exception exc)
            {
                log.LogEvent("EnumerateQueues:" + exc.Message);
            }
        }

        /// <summary>
        /// Returns true when the queue should be processed. Every queue's name is recorded in the
        /// name list first, so CreateUniqueQueueName never picks a name a skipped queue holds.
        /// </summary>
        private bool ValidateQueue(ConcurrentDictionary<string, ManagementObject> queueByQueueName, ManagementObject queue)
        {
            string sQueueName = queue["Name"].ToString();
            string portname = queue["PortName"].ToString();
            _namesOfAllPrintQueuesInOs.Add(sQueueName);

            // Ports containing "/" or "\" are rejected along with FILE: and PORTPROMPT:, before
            // the queue is recorded for processing.
            if (portname.StartsWith("FILE:") || portname.StartsWith("PORTPROMPT:") || portname.Contains("/") || portname.Contains("\\"))
            {
                // This a printer file or prompt - not physical printer
                log.LogEvent("Not doing FILE: or PORTPROMPT: printers, " + sQueueName + " -> " + portname);
                return false;
            }

            // A WSD queue on the IPP class driver is accepted only if InstalledSoftware lists it;
            // it returns before every driver check below, while WSD queues on other drivers fall
            // through to them.
            if (patWsd.IsMatch(portname) && queue["DriverName"].Equals("Microsoft IPP Class Driver"))
            {
                return _svc.InstalledSoftware.GetInstalledObrefenIPPPrintQueueProperties().Where(d => d.Key.Equals(sQueueName)).Count() > 0;
            }

            queueByQueueName[sQueueName] = queue;

            string sDriverName = queue["DriverName"].ToString();
            log.LogEvent("ValidateQueue on Driver (" + sDriverName + ") on port " + portname);

            XElement driverElement;
            // A driver named in the manifest is accepted straight away and skips the PDL, V4,
            // name, unsupported-driver and Local checks.
            if (_svc.Manifest.TryGetDriver(sDriverName, out driverElement))
            {
                // It is in our list of support drivers
                return true;
            }

            // The PDL must be a whole trailing or inner word, e.g. "Obrefen X PCL6" passes but
            // "Obrefen X PCL6x" does not.
            if (!supportedPdls.Any((s) => sDriverName.EndsWith(" " + s) || sDriverName.Contains(" " + s + " ")))
            {
                // Require one of our supported pdls
                log.LogEvent("Not supported PDL, skipped");
                return false;
            }

            if (_svc.CmdArgs.OnlyV4 && !_svc.Installation.IsV4Driver(sDriverName))
            {
                log.LogEvent("Not V4 driver, skipped");
                return false;
            }

            // The prefix check is case-insensitive, because the name is lowered first.
            if (!sDriverName.ToLower().StartsWith("obrefen "))
            {
                log.LogEvent("Not Obrefen driver, skipped");
                return false;
            }

            // Drivers named as unsupported are still accepted when the queue is on a USB port.
            if (IsUnsupportedDriver(sDriverName) && !CheckUsbDriver(sQueueName, portname))
            {
                log.LogEvent("Unsupported Driver, skipped");
                return false;
            }

            // A missing Local property counts as not local.
            if ((queue["Local"]?.ToString() ?? "") != "True")
            { 
                log.LogEvent("Not Local driver, skipped");
                return false; }
            


            return true;
        }

        /// <summary>
        /// Accepts any port name starting with "USB", such as "USB_X", which IsPortUsb would
        /// reject.
        /// </summary>
        private bool CheckUsbDriver(string sQueueName, string portname)
        {
            if (!portname.StartsWith("USB")) { return false; }
            return true;
        }

        private void ProcessQueue(ConcurrentDictionary<string, ManagementObject> queueByQueueName, ManagementObject queue)
        {
            string sQueueName = queue["Name"].ToString();
            string sQueuePortname = queue["PortName"].ToString();
            log.LogEvent("ProcessQueue " + sQueueName + " on port " + sQueuePortname);
            string sDriverName = queue["DriverName"].ToString();
            string address = null;
            string dns = null;
            string ip = null;
            string sysObjId;
            XElement printerDefinitionEntry;
            string modelName = null;
            string serialNum = null;
            string friendlyName = "";
            bool offline = false;

            // A USB queue has no network address, so its port name is used as both ip and dns, and
            // the model comes from the registry PnP ID.
            if (sQueuePortname.StartsWith("USB"))
            {
                ip = sQueuePortname;
                dns = sQueuePortname;
                string pnpId = GetUsbPnpIdByQueueName(sQueueName);

                printerDefinitionEntry = _manifest.GetModelDefinitionByUsbPnpId(pnpId);
                log.LogEvent($"USB pnpID={pnpId} model found = {(printerDefinitionEntry != null)}");
                // With no model match the queue is neither listed nor reported.
                if (printerDefinitionEntry == null)
                { return; }

                modelName = _manifest.GetNameFromModelDefinition(printerDefinitionEntry);

                sysObjId = _manifest.GetSysObjectIdsFromModelDefinition(printerDefinitionEntry);
            }
            else
            {
                // Only if match
                if (patWsd.IsMatch(sQueuePortname))
                {
                    KeyValuePair<string, Tuple<string, string>> ippQueue = _svc.InstalledSoftware.GetInstalledObrefenIPPPrintQueueProperties().Where(d => d.Key.Equals(sQueueName)).FirstOrDefault();
                    // FirstOrDefault on a missing key gives a default pair whose Value is null, as for
                    // a WSD queue with a driver other than the IPP class driver; its address then
                    // comes from the bidi query.
                    if (ippQueue.Value != null && ippQueue.Value.Item1 != string.Empty)
                    {
                        address = ippQueue.Value.Item1;
                    }
                    else
                    {
                        address = _svc.Network.GetIpOrHostNameFromBidiSchemaQuery(sQueueName);
                    }
                }
                else
                {
                    // Queued for the wait loop in EnumerateQueues, which processes it once its
                    // port is resolved.
                    if (!ipByPortName.TryGetValue(sQueuePortname, out address))
                    {
                        log.LogEvent("sQueuePortName lookup of " + sQueuePortname + " failed");
                        queuesWithUnmatchedIps.Enqueue(queue);
                        return;
                    }
                }
                log.LogEvent("sQueuePortName lookup of " + sQueuePortname + " -> " + address);
                // An empty address or the error marker from a failed mapping drops the queue.
                if (string.IsNullOrEmpty(address) || address == addressError)
                {
                    log.LogEvent("No IP address found for " + sQueuePortname + ":" + address);
                    return;
                }

                // Only an IPv4 result is interned as a subnet; the stored port address is the
                // address from before mapping, normalized.
                _svc.Network.MapNetworkName(address, out dns, out ip);
                if (ip != null && NetworkSvc.Ipv4Pattern.IsMatch(ip)) { InternSubnetOf(ip); }
                ipByPortName[sQueuePortname] = NormalizeIp(address);

                _svc.Network.IdentifyAddress(address, out friendlyName, out sysObjId, out serialNum);

                // No system object ID means the printer did not answer, so the model is looked up
                // by queue name and then by driver name.
                if (string.IsNullOrEmpty(sysObjId))
                {
                    offline = true;    // The printer is offline - it could not be identified using the address
                    printerDefinitionEntry = _svc.Manifest.GetModelDefinitionByQueueName(sQueueName);
                    if (printerDefinitionEntry == null) { printerDefinitionEntry = _svc.Manifest.GetModelDefinitionByDriverName(sDriverName); }
                    if (printerDefinitionEntry == null) { log.LogEvent("unable to identify model:" + sDriverName); return; }
                    // Falls back to the serial number when the definition has no name.
                    modelName = (_manifest.GetNameFromModelDefinition(printerDefinitionEntry) ?? serialNum);
                    sysObjId = _manifest.GetSysObjectIdsFromModelDefinition(printerDefinitionEntry);
                }
                else
                {
                    printerDefinitionEntry = _svc.Manifest.GetPrinterDefinitionForModel(sysObjId, null);
                }

                if (printerDefinitionEntry == null)
                {
                    log.LogEvent("unable to identify sysobjectid=" + sysObjId); return;
                }
            }

            IPrinterItem printerItem = null;
            // The first queue on a port builds the item; later queues on that port reuse it, with
            // that first queue's names.
            if (!_prediscoveredPrinters.TryGetValue(sQueuePortname, out printerItem))
            {
                if (string.IsNullOrEmpty(friendlyName)) { friendlyName = modelName; }
                log.LogEvent("Prediscovered Printer " + friendlyName + " with Driver (" + sDriverName + ") on port " + sQueuePortname + ": queue (" + sQueueName + ")");
                // Every non-USB queue, WSD included, is tagged as mDNS.
                DiscoveryTypes discoveryType = (sQueuePortname.StartsWith("USB"))
                                                ? DiscoveryTypes.DT_USB : DiscoveryTypes.DT_MDNS;
                printerItem = new PrinterItem(serviceProvider, _svc, discoveryType, ip ?? address, serialNum, sysObjId)
                {
                    FriendlyName = sQueueName,
                    DisplayName = friendlyName,
                    DnsAddress = dns ?? address,
                    Offline = offline
                };
                printerItem.SetModelInfo(printerDefinitionEntry);
                _prediscoveredPrinters[sQueuePortname] = printerItem;
            }

            // Create a queue info for this device
            if (_installedSupportedPrinterQueues.Count(q => q.QueueName == sQueueName) == 0)
            {
                log.LogEvent("ProcessQueue AddNewPrinterDriver:" + sQueueName + " on " + sQueuePortname);
                // The driver is registered as version 4 or 3, depending on IsV4Driver.
                _svc.Installation.AddNewPrinterDriver(sDriverName, (uint)(_install.IsV4Driver(sDriverName) ? 4 : 3));

                QueueInfo qinfo = new QueueInfo
                {
                    QueuePortName = sQueuePortname,
                    QueueName = sQueueName,
                    DriverName = sDriverName,
                    PrinterItem = printerItem
                };
                _installedSupportedPrinterQueues.Add(qinfo);
                ComponentStatus desktopStatus = _svc.Status.GetComponentStatus(_svc.Manifest.GetDesktopVersion());
                _svc.Status.CalculateQueueStatus(printerItem, qinfo, desktopStatus);

            }
            if (printerItem != null)
                QueueDiscovered?.Invoke(this,
                        new DiscoverySvc.PrinterDiscoveredEventArgs() { PrinterItem = printerItem });
        }


        /// <summary>
        /// Lookup and return the hardware IDs for the printer queue identified by queueName currently installed on this system.
        /// </summary>
        /// <param name="queueName"></param>
        /// <returns></returns>
        public string[] GetHardwareIdsByQueueName(string queueName)
        {
            // Escapes for a WQL string literal: a name like "Lab's \ printer" becomes "Lab\'s \\
            // printer"; a null name searches for "".
            string escapedName = (queueName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            string query = "SELECT * FROM Win32_PnPEntity where PNPClass='Printer' and Name='" + escapedName + "'";

            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiScope, query);
                using ManagementObjectCollection entities = searcher.Get();
                foreach (ManagementBaseObject queue in entities)
                {
                    // Returns the first match; the "as" cast gives null if HardwareId is not a
                    // string array, and no match gives an empty array.
                    return (queue["HardwareId"] as string[]); // should be only one result
                }
            }
            catch (Exception e)
            {
                log.LogEvent("GetHardwareIdsByQueueName(" + queueName + ") exception " + e.Message + " query:" + query);
                return new string[0];
            }
            return new string[0];
        }

        public string GetUsbPnpIdByQueueName(string queueName)
        {
            //PnPData key was not being populated so doing a registry hack to retrieve the USB Pnp ID of the queue.
            /*
SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\Obrefen EC8036 PCL6\PnPData

HardwareId
USBPRINT\XEROXPH3020_8000E01F13904E9400\7&3376a31d&0&15
             */
            RegistryKey registry;
            // Opens the 64-bit view on 64-bit and ARM64 systems, so a 32-bit process reads the
            // native printer keys rather than redirected ones.
            if (_svc.OperatingSystem.Is64BitOS() || _svc.Env.IsArm64Device())
            {
                registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }
            using RegistryKey pnpData = registry.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Print\\Printers\\" + queueName + "\\PnpData");
            // A queue with no PnP data returns null, which ProcessQueue treats as an unknown
            // model.
            if (pnpData == null)
            {
                log.LogEvent("No PnpData for " + queueName);
                return null;
            }
            object hardwareId = pnpData.GetValue("HardwareID");
            if (hardwareId == null)
            {
                log.LogEvent("No PnpData/HardwareID for " + queueName);
                return null;
            }
            // Keeps the last backslash-separated part, lowered: "USBPRINT\MODELX\ID&1" gives
            // "id&1".
            return hardwareId.ToString().Split('\\').Last()?.ToLower();
        }

        /// <summary>
        /// Keyed by Task.Id; each map task removes its own entry when done, and EnumerateQueues
        /// waits until it is empty.
        /// </summary>
        private ConcurrentDictionary<int, Task> mapTasks = new ConcurrentDictionary<int, Task>();
        private ConcurrentQueue<ManagementObject> possibleWmi = new ConcurrentQueue<ManagementObject>();
        /// <summary>
        /// Holds queues whose port had no resolved address when they were first processed.
        /// </summary>
        private ConcurrentQueue<System.Management.ManagementObject> queuesWithUnmatchedIps = new ConcurrentQueue<ManagementObject>();

        /// <summary>
        /// Subnets already passed to ExtendSearch; never cleared, so each subnet extends the search
        /// once for the life of this instance.
        /// </summary>
        private List<String> subnets = new List<String>();
        /// <summary>
        /// Matches "WSD-" followed by hex groups split by dots or dashes: "WSD-1a2b.0003" matches,
        /// "WSD-xyz" does not.
        /// </summary>
        private Regex patWsd = new Regex("^WSD-[0-9A-Fa-f]+([.-][0-9A-Fa-f]+)*$");
        /// <summary>
        /// Stored in ipByPortName when a map task throws; ProcessQueue compares against it and
        /// drops the queue.
        /// </summary>
        private const string addressError = "<:ERROR:>";

        /// <summary>
        /// Only knows names gathered by the last discovery run and by AddNewlyInstalledPrintQueue.
        /// </summary>
        public bool IsQueueNameAlreadyUsed(string queueName)
        {
            return IsQueueNameUsedInOS(queueName);
        }

        //--------------------------------------------------------------------------
        // Create a unique queueName from a given friendlyName and PDL.
        // - If friendlyName is null or empty replace it with the given model.
        // - Then append -PDL to the Name.
        // - If the Name is already taken, append a numeric 2,3,... until we find one that's unused.
        public string CreateUniqueQueueName(string discoveredName, string printerModel, PDL pdlType)
        {
            // An empty discovered name with model "Obrefen X" and PCL6 gives "Obrefen X PCL6"; if
            // that is taken, "Obrefen X PCL6-2", then "-3", compared case-insensitively.
            string queueName = (string.IsNullOrEmpty(discoveredName)) ? printerModel : discoveredName;
            queueName = queueName + GetPDLString(pdlType);
            string initialQueueName = queueName;
            int i = 2;

            // Now make sure none of the printer queues already installed
            // on this PC are using this name
            // If one is, append -PDL# to the name
            while (IsQueueNameAlreadyUsed(queueName))
            {
                queueName = $"{initialQueueName}-{i++}";
            }
            return queueName;
        }

        //--------------------------------------------------------------------------
        public IQueueItem CreateQueueItem(string name, string model, PDL pdl, QueueItemStatus status, IPrinterItem printer)
        {
            return CreateQueueItem(CreateUniqueQueueName(name, model, pdl), status, printer);
        }
        //--------------------------------------------------------------------------
        public IQueueItem CreateQueueItem(string name,  QueueItemStatus status, IPrinterItem printer)
        {
            return new QueueItem(name, status, printer);
        }

        //--------------------------------------------------------------------------
        private static string GetPDLString(PDL ePDL)
        {
            // Each suffix has a leading space so it separates from the name; PDL.PCL maps to "
            // PCL5", and Unknown or any other value adds nothing.
            switch (ePDL)
            {
                case PDL.PS:
                    return (" PS");
                case PDL.PCL:
                    return (" PCL5");
                case PDL.PCL6:
                    return (" PCL6");
                case PDL.PDF:
                    return (" PDF");
                case PDL.PCLm:
                    return (" PCLm");
                case PDL.Unknown:
                    return "";
                default:
                    return "";
            }
        }


        /// <summary>
        /// Only "USB" plus digits: "USB001" matches, "USBPRINT" does not.
        /// </summary>
        private static System.Text.RegularExpressions.Regex usbPortpattern = new System.Text.RegularExpressions.Regex(@"^USB\d*$");
        public bool IsPortUsb(string sQueuePortName)
        {
            return usbPortpattern.IsMatch(sQueuePortName);
        }
        /// <summary>
        /// A linear, case-insensitive scan, so "office PS" counts as used when "Office PS" is
        /// listed.
        /// </summary>
        private bool IsQueueNameUsedInOS(string queueName)
        {
            bool isQueueNameUsed = false;
            foreach (string usedName in _namesOfAllPrintQueuesInOs)
            {
                if (string.Equals(queueName, usedName, StringComparison.OrdinalIgnoreCase))
                {
                    isQueueNameUsed = true;
                    break;
                }
            }
            return isQueueNameUsed;
        }


        public bool IsUnsupportedDriver(IQueueInfo queue)
        {
            return IsUnsupportedDriver(queue.DriverName);
        }

        // Class driver, pull print, mobile, etc. aren't supported.
        public bool IsUnsupportedDriver(string name)
        {
            name = name.ToUpperInvariant();

            return ((name.Contains("CLASS DRIVER")) || (name.Contains("PULL PRINT"))
                        || (name.Contains("PULLPRN")) || (name.Contains("MOBILE EXPRESS")));
        }

        /// <summary>
        /// A plain data record; ProcessQueue fills the name, port, driver and printer item, but
        /// leaves PrinterName unset.
        /// </summary>
        public class QueueInfo : IQueueInfo
        {
            public string QueueName { get; set; }
            public string QueuePortName { get; set; }
            public string DriverName { get; set; }

            public IPrinterItem PrinterItem { get; set; }
            public string PrinterName { get; set; }

            public QueueInfo() { }
        }
    }

}
