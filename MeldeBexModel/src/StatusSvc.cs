/*
 * Works out which installed print queues belong to a printer and what state each of them is in,
 * then stores the results on the printer as queue items ordered by status. AssociateQueues and
 * ResetQueuesForPrinter call AddQueues, which gathers the printer's own queues plus system queues
 * matched by port, address, DNS name or device name and serial. CalculateStatus then picks the
 * driver, checks the scan driver and the desktop component, and passes each queue to
 * CalculateQueueStatus. CountQueues summarises the stored statuses afterwards and relies on
 * DriverToInstall, which CalculateStatus sets. installFunctions is static, so every instance uses
 * the one supplied by the most recent constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldeBex.Model
{
    public class StatusSvc : IStatusSvc
    {
        /// <summary>
        /// Static and overwritten by every constructor call; GetComponentStatus reads it.
        /// </summary>
        private static IInstallFunctions installFunctions;
        private ILogEvent log ;
        private IServices _svc;
        private IOperatingSystem _os;
        public StatusSvc(IServiceProvider sp, IServices viewModelServices, IInstallFunctions functions)
        {
            _svc = viewModelServices;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
            _os = viewModelServices.OperatingSystem;
            installFunctions = functions;
        }
        public void AssociateQueues(IPrinterItem printer, System.Xml.Linq.XElement modelInfo)
        {
            // Sorting happens only when AddQueues reports that the printer ended up with at least
            // one queue.
            if (AddQueues(printer))
            {
                SortQueues(printer);
            }
        }

        /// <summary>
        /// Linear search over the currently installed queues; the first exact, case-sensitive name
        /// match wins, and string.Empty means no queue has that name.
        /// </summary>
        public string GetDriverForQueue(string sQueueName)
        {
            foreach (var queue in _svc.Queue.GetCurrentlyInstalledPrintQueues())
            {
                if (queue.QueueName == sQueueName)
                    return queue.DriverName;
            }
            return string.Empty;


        }
        
        public void ResetQueuesForPrinter(IPrinterItem printer)
        {
            // Clearing first means AddQueues only picks up system-installed queues, because the
            // printer's own list is empty when it runs.
            printer.AllQueues.Clear();
            if (AddQueues(printer))
                 SortQueues(printer);

        }

        /// <summary>
        /// USB printers are never offered scanning. Otherwise either the V3 or the V4 capability
        /// data must exist and report scan support. The installed driver state then decides the
        /// result, and anything other than INSTALLED or IS_CUSTOM counts as an install being
        /// required.
        /// </summary>
        public ScanStatus GetScanStatus(IPrinterItem printer)
        {
            log.LogEvent("Checking scan status for " + printer.DisplayName);
            if (printer.DiscoveryMethod == DiscoveryTypes.DT_USB)
            {
                log.LogEvent("Scan status USB");
                return ScanStatus.UNSUPPORTED;
            }
            bool isScanCapable = false;
            InstallationCapabilitiesData installCapData = new InstallationCapabilitiesData(_svc, printer);
            if (installCapData.V3Data != null && installCapData.IsScanSupported)
                isScanCapable = true;
            if (installCapData.V4Data != null && installCapData.IsScanSupported)
                isScanCapable = true;
            if(!isScanCapable)
            {
                log.LogEvent("Scan status UNSUPPORTED");
                return ScanStatus.UNSUPPORTED;
            }
            var scanDriverStatus = _svc.Installation.GetScanDriverStatus(printer);
            if (scanDriverStatus == ScanDriverStatus.INSTALLED)
            {
                log.LogEvent("Scan status already INSTALLED");
                return ScanStatus.INSTALLED;
            }

            // A custom scan driver gives CUSTOM_NEED_TWAIN, which CalculateStatus does not count
            // as a missing scan driver.
            if (scanDriverStatus == ScanDriverStatus.IS_CUSTOM)
                return ScanStatus.CUSTOM_NEED_TWAIN;
            //scan driver install needed
            log.LogEvent("Scan status INSTALL_REQUIRED");
            return ScanStatus.INSTALL_REQUIRED;
        }

        private bool AddQueues(IPrinterItem printerItem)
        {
            log.LogEvent("AddQueues for " + printerItem?.DisplayName + ": Start");
            var toAdd = new List<IQueueInfo>();
            // Keyed by queue name, so an installed queue that has the same name as one the printer
            // already holds is skipped below. A repeated name within AllQueues simply overwrites
            // the earlier entry.
            Dictionary<string,IQueueItem> already = new Dictionary<string,IQueueItem>();
            foreach (var queue in printerItem.AllQueues)
            {
                already[queue.Name] = queue;
                // Queues already on the printer go straight into the work list without an address,
                // DNS name or device info, so they skip the ownership test.
                toAdd.Add(new QInfo()
                {
                    QueueName = queue.Name,
                    QueuePortName = queue.QueuePortName,
                    PrinterName = printerItem.DisplayName,
                    DriverName = queue.DriverName,
                    PrinterItem = printerItem
                });
            }
            var installedQueues = _svc.Queue.GetCurrentlyInstalledPrintQueues();

            List<QInfo> installedQueuesForPrinter = new List<QInfo>();
            foreach (var queue in installedQueues)
            {
                if (!already.TryGetValue(queue.QueueName, out var any))
                {
                    // Each candidate is built before the ownership test, and QInfo's constructor
                    // resolves the port, maps the network name and makes an SNMP query for every
                    // queue on the system.
                    installedQueuesForPrinter.Add(new QInfo(_svc, queue));
                }
            }
            foreach (var installedQueue in installedQueuesForPrinter)
            {

                // Only installed queues that pass the port, address or serial-number matching are
                // added to the queues the status is calculated for.
                if (DoesQueueBelongToPrinter(printerItem, installedQueue))
                {
                    log.LogEvent("Queue " + installedQueue.QueueName + " sPortIpAddress=" + installedQueue.Address + " installedQueue.QueuePortName=" + installedQueue.QueuePortName + " belongs to=" + printerItem.DisplayName);
                    toAdd.Add(installedQueue);
                }
            }
            log.LogEvent($"AddQueues for {printerItem?.DisplayName} installedQueuesForPrinter.Count:{toAdd.Count}");
            // When nothing is found, CalculateStatus does not run, so DriverToInstall and
            // ScanDriverMissing keep their earlier values.
            if (toAdd.Count == 0)
                return false;
            CalculateStatus(printerItem, toAdd);
            log.LogEvent("AddQueues for " + printerItem?.DisplayName + ":Stop");
            // The result depends on what CalculateQueueStatus actually added, because queues that
            // are current or unsupported are dropped.
            return printerItem.AllQueues.Count > 0;
        }

        private void CalculateStatus(IPrinterItem printerItem, List<IQueueInfo> installedQueuesForPrinter)
        {
            // Must run before CalculateQueueStatus and CountQueues, which both read
            // DriverToInstall.PlatformVersion.
            printerItem.DriverToInstall = _svc.DriverSelection.ChooseDriver(printerItem);
            log.LogEvent("AddQueues for " + printerItem?.DisplayName + " needs driver:" + printerItem?.DriverToInstall?.Name);
            printerItem.ScanDriverMissing = GetScanStatus(printerItem) == ScanStatus.INSTALL_REQUIRED;
            //Now that we know what the driver is (or would be, after installed) look at the driver version
            ComponentStatus desktopStatus = GetComponentStatus(_svc.Manifest.GetDesktopVersion());
            log.LogEvent($"Desktop:{desktopStatus}");

            foreach (var iqInfo in installedQueuesForPrinter)
                CalculateQueueStatus(printerItem, iqInfo, desktopStatus);
        }
        /// <summary>
        /// Adds a QueueItem to the printer unless the queue is already current, or uses an
        /// unsupported driver and is not a listed Obrefen IPP queue.
        /// </summary>
        public void CalculateQueueStatus(IPrinterItem printerItem, IQueueInfo queue, ComponentStatus componentStatus)
        {
            QueueItemStatus addStatus = QueueItemStatus.PREVIOUSLY_INSTALLED;


            string queueName = queue.QueueName;

            //Determine if queue version is up to date
            bool isDriverNameUnsupported = _svc.Queue.IsUnsupportedDriver(queue);
            // Dereferences DriverToInstall, so the caller must have set it first, as
            // CalculateStatus does.
            log.LogEvent($"installedQueuesForPrinter-{printerItem.DriverToInstall.PlatformVersion}-{queueName} has driver {queue?.DriverName}");


            // A queue with an unsupported driver is dropped unless the installed IPP queue
            // properties contain an entry whose Key equals the queue name.
            if (isDriverNameUnsupported && _svc.InstalledSoftware.GetInstalledObrefenIPPPrintQueueProperties().Where(d => d.Key.Equals(queueName)).Count() <= 0)
                return;

            var platformOfExistingQueue = _svc.Installation.GetPlatformVersionFromDriverName(queue.DriverName);
            var recPlatform = printerItem.DriverToInstall.PlatformVersion;
            var driverStatus = _svc.Installation.IsDriverUpToDate(printerItem, queue);

            //if driver is up to date and is the correct platform then we're done, unless the printer's
            //scan driver must be installed; otherwise fall through to one of these other cases
            bool isCurrent = driverStatus == UpToDateStatus.UPTODATE && !isDriverNameUnsupported;
            if (isCurrent && !printerItem.ScanDriverMissing)
                return;
            // Example: a queue on a V3 driver reported OUTOFDATE while the recommended driver is
            // V4 gives NEW_OR_UPDATE_AVAILABLE. The same case with a V4 queue gives
            // UPDATES_AVAILABLE.
            if (driverStatus == UpToDateStatus.OUTOFDATE || driverStatus == UpToDateStatus.NOTINSTALLED)
            {
                if (platformOfExistingQueue != recPlatform)
                    addStatus = QueueItemStatus.NEW_OR_UPDATE_AVAILABLE;
                else
                    addStatus = QueueItemStatus.UPDATES_AVAILABLE;
            }
            else
            {
                // A current queue reaches this point only when the scan driver is missing, hence
                // NO_SCAN_DRIVER. A V3 queue whose desktop component is not INSTALLED is marked
                // MISSING_COMPONENTS instead, replacing either status.
                addStatus = isCurrent ? QueueItemStatus.NO_SCAN_DRIVER : QueueItemStatus.PREVIOUSLY_INSTALLED;
                if (_svc.Installation.GetPlatformVersionFromDriverName(queue.DriverName) == PlatformVersion.V3 && componentStatus != ComponentStatus.INSTALLED)
                {
                    addStatus = QueueItemStatus.MISSING_COMPONENTS;
                }
            }
            // The queue item copies its port and driver from the candidate before being added to
            // the printer.
            var other = new QueueItem(queueName, addStatus, printerItem);
            other.QueuePortName = queue.QueuePortName;
            other.DriverName = queue.DriverName;
            printerItem.AddQueue(other);

        }
        /// <summary>
        /// A null specified version means no desktop component is required. Otherwise both strings
        /// are parsed as System.Version, and the constructor throws if either is not in dotted
        /// form. Example: specified "2.1.0" against installed "2.0.5" gives COMPONENT_OUT_OF_DATE;
        /// against "2.1.0" it gives INSTALLED.
        /// </summary>
        public ComponentStatus GetComponentStatus(string speccedVersion)
        {
            if (speccedVersion == null)
                return ComponentStatus.INSTALLED;

            string installedVersion = installFunctions.GetInstalledDesktopVersion(bUseReg: true);
            if (installedVersion == null)
                return ComponentStatus.COMPONENT_MISSING;
            if (new Version(speccedVersion) > new Version(installedVersion))
                return ComponentStatus.COMPONENT_OUT_OF_DATE;
            return ComponentStatus.INSTALLED;
        }
        private bool DoesQueueBelongToPrinter(IPrinterItem item, QInfo installedQueue)
        {
            // For USB printers, IpAddress is compared with the queue's port name using a
            // case-sensitive string.Compare, and an empty IpAddress never matches.
            if (item.DiscoveryMethod == DiscoveryTypes.DT_USB)
            {
                //match if the physical ports are the same
                string itemIP = item.IpAddress;
                if (itemIP == "")
                    return false;
                return string.Compare(installedQueue.QueuePortName, itemIP) == 0;
            }
            else
            {
                //get queue's ip from port
                string oldQueueIp = _svc.Queue.IpAddressForPortname(installedQueue.QueuePortName);
                if (oldQueueIp != null)
                {
                    //if can translate match dns name and match address directly
                    bool match = installedQueue.DnsName == item.DnsAddress || installedQueue.Address == item.IpAddress;
                    if (!match)
                    {
                        //otherwise match by name and serial number
                        string queueDeviceName = installedQueue.DeviceInfo?.Name;
                        // Last resort: the printer's friendly name must equal the SNMP device name
                        // of the queue, and then serial numbers are compared.
                        if (item.FriendlyName == queueDeviceName)
                        {

                            string serialNumber = "";
                            string queueSerialNumber = "";
                            // Each serial is kept only when that device reports the same product
                            // name as the queue's device info. If neither lookup qualifies, both
                            // serials stay empty and compare equal.
                            var di = MiviRa.Utils.SNMPHelper.GetDeviceBasicInfo(item.IpAddress, 1000, "public");
                            if (di != null && di.ProductName == installedQueue.DeviceInfo?.ProductName)
                                serialNumber = di.SerialNumber;
                            di = MiviRa.Utils.SNMPHelper.GetDeviceBasicInfo(installedQueue.Address, 1000, "public");
                            if (di != null && di.ProductName == installedQueue.DeviceInfo?.ProductName)
                                queueSerialNumber = di.SerialNumber;
                            match = queueSerialNumber == serialNumber;
                        }
                    }
                    return match;
                }
                else
                {
                    //if port never translated try directly matching ip address
                    oldQueueIp = _svc.Queue.IpAddressForPortname(installedQueue.QueuePortName);
                    if (oldQueueIp != null)
                        return item.IpAddress == oldQueueIp;
                }
            }
            return false;
        }
        /// <summary>
        /// All outputs are reset first, so each early return on a null printer, queue list or
        /// DriverToInstall leaves them at zero or false.
        /// </summary>
        public void CountQueues(IPrinterItem printer, out int updateCount, out int replaceCount, out int choiceCount, out int installedCount, out bool recommendedInstalled, out bool componentUpdateNeeded)
        {
            updateCount = 0;
            replaceCount = 0;
            choiceCount = 0;
            installedCount = 0;
            componentUpdateNeeded = false;
            recommendedInstalled = false;
            if (printer == null)
            {
                log.LogEvent("!CountQueues null printer");
                return;
            }
            if (printer.AllQueues == null)
            {
                log.LogEvent("!CountQueues null AllQueues " + printer.IpAddress);
                return;
            }
            if (printer.DriverToInstall == null)
            {
                log.LogEvent("!CountQueues null DriverToInstall " + printer.IpAddress);
                return;
            }

            // ToArray takes a snapshot, so the loop works over the queues as they were when it
            // started. Statuses not listed below, such as NO_SCAN_DRIVER, add to no count.
            foreach (var queue in printer.AllQueues.ToArray())
            {
                if (queue.Status == QueueItemStatus.UPDATES_AVAILABLE)
                {
                    updateCount++;
                }

                else if (queue.Status == QueueItemStatus.MISSING_COMPONENTS)
                {
                    componentUpdateNeeded = true;
                }
                else if (queue.Status == QueueItemStatus.NOT_RECOMMENDED)
                {
                    replaceCount++;
                }
                else if (queue.Status == QueueItemStatus.NEW_OR_UPDATE_AVAILABLE)
                {
                    choiceCount++;
                }
                else if (queue.Status == QueueItemStatus.PREVIOUSLY_INSTALLED)
                {
                    installedCount++;
                    // Once one previously installed queue uses the recommended platform, the
                    // platform lookup is skipped for the remaining queues.
                    if (!recommendedInstalled)
                    {
                        var recommendedPlatform = printer.DriverToInstall.PlatformVersion;
                        var queuePlatform = _svc.Installation.GetPlatformVersionFromDriverName(queue.DriverName);
                        if (recommendedPlatform == queuePlatform)
                            recommendedInstalled = true;

                    }
                }
            }
        }
        /// <summary>
        /// The sorted copy is written back into the same AllQueues object, so anything already
        /// holding that collection sees the new order.
        /// </summary>
        private void SortQueues(IPrinterItem pi)
        {
            List<IQueueItem> asList = new List<IQueueItem>(pi.AllQueues);
            asList.Sort(QueueSort);
            pi.AllQueues.Clear();
            foreach (var i in asList)
            {
                log.LogEvent("SortQueue:" + i.Name);
                pi.AllQueues.Add(i);
            }
        }

        /// <summary>
        /// Orders queues by the numeric value of their status enum, lowest first. List.Sort is not
        /// stable, so queues with equal statuses may change their relative order.
        /// </summary>
        private int QueueSort(IQueueItem x, IQueueItem y)
        {
            if (x.Status > y.Status)
                return 1;
            if (x.Status < y.Status)
                return -1;
            return 0;
        }
        /// <summary>
        /// A mutable value type describing one queue candidate, with its network address, DNS name
        /// and device info looked up when it is built from another IQueueInfo.
        /// </summary>
        public struct QInfo : IQueueInfo
        {
            public string DriverName { get; set; }

            public string QueueName { get; set; }
            public string QueuePortName { get; set; }
            public IPrinterItem PrinterItem { get; set; }
            public string PrinterName { get; set; }
            public MiviRa.DeviceInfo DeviceInfo { get; set; }

            public string Address { get; set; }
            public string DnsName { get; set; }

            /// <summary>
            /// The call to this() gives all auto-property backing fields their defaults, so the
            /// properties can be assigned inside a struct constructor.
            /// </summary>
            public QInfo(IServices svc, IQueueInfo i) : this()
            {
                DriverName = i.DriverName;
                QueueName = i.QueueName;
                QueuePortName = i.QueuePortName;
                PrinterItem = i.PrinterItem;
                PrinterName = i.PrinterName;
                // The port name is resolved to an IPv4 address, which is then mapped to a DNS name
                // and address. DnsName falls back to the address when no name comes back, and the
                // address is also used for the SNMP device query.
                string queueIP4 = svc.Queue.IpAddressForPortname(QueuePortName);
                svc.Network.MapNetworkName(queueIP4, out string dns, out string ip4, false);
                Address = ip4;
                DnsName = dns ?? ip4;
                DeviceInfo = MiviRa.Utils.SNMPHelper.GetDeviceBasicInfo(ip4, 1000, "public");
            }
        }
    }
}
