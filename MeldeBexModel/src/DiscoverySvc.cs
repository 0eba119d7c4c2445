using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CommInterop;
using MiviRa;
using DiscoveryTypes = SmartStartInterfaces.DiscoveryTypes;

namespace MeldeBex.Model
{
    /// <summary>
    /// Finds printers through MiviRa's DeviceDiscoverer; each device the manifest knows becomes a
    /// PrinterItem with its installed queues and is announced through PrinterDiscovered.
    /// </summary>
    public class DiscoverySvc : IDiscoverySvc
    {
        public class PrinterDiscoveredEventArgs : EventArgs, IPrinterDiscoveredEventArgs
        {
            public IPrinterItem PrinterItem { get; set; }
        }

        private readonly IServiceProvider _sp;
        private readonly IServices _svc;
        private readonly ILogEvent log;
        private readonly ConcurrentDictionary<string, IPrinterItem> _found = new ConcurrentDictionary<string, IPrinterItem>();
        private DeviceDiscoverer _discoverer;
        private AutoResetEvent _done;
        private int _completed;

        public event EventHandler<IPrinterDiscoveredEventArgs> PrinterDiscovered;
        public event EventHandler PrinterDiscoveryComplete;

        public DiscoverySvc(IServiceProvider sp, IServices svc)
        {
            _sp = sp;
            _svc = svc;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
        }

        public bool DidDiscoveryTakePlace { get; private set; }
        public bool WasDiscoveryStarted { get; private set; }
        public bool IsActive { get; set; }

        private DeviceDiscoverer Discoverer
        {
            get { return _discoverer ?? (_discoverer = new DeviceDiscoverer(OnDeviceFound)); }
        }

        /// <summary>
        /// Searches the local machine, then the local network, then sweeps again the subnets known
        /// as it starts (none at the first start), whose sweeps a reset stopped. The search is
        /// complete, and autoReset set, when MiviRa reports it so: the network search's calls return
        /// before its broadcast ends.
        /// </summary>
        public bool Initialize(AutoResetEvent autoReset)
        {
            _done = autoReset;
            _completed = 0;
            WasDiscoveryStarted = IsActive = true;
            var discoverer = Discoverer;
            var known = _svc.Queue.GetSubnets();
            Task.Run(async () =>
            {
                try
                {
                    await discoverer.SearchLocalMachineAsync();
                    await discoverer.SearchLocalNetworkAsync();
                    foreach (string subnet in known)
                        ExtendSearch(subnet);
                }
                catch (Exception e)
                {
                    log?.LogEvent("Discovery: " + e.Message);
                }
            });
            return true;
        }

        /// <summary>
        /// Sweeps one more subnet, given as "a.b.c.0".
        /// </summary>
        public void ExtendSearch(string subnet)
        {
            log?.LogEvent("ExtendSearch " + subnet);
            _ = Discoverer.SearchExtendedNetworkAsync("255.255.255.0", subnet);
        }

        private void OnDeviceFound(DiscoveryStatus status, DeviceInfo device)
        {
            if (device == null)
            {
                if (status == DiscoveryStatus.ALL_DISCOVERY_COMPLETE)
                    Complete();
                return;
            }
            AddDevice(device, MapType(status, device));
        }

        private static DiscoveryTypes MapType(DiscoveryStatus status, DeviceInfo device)
        {
            switch (device.DiscoverMethod)
            {
                case MiviRa.DiscoveryTypes.DT_USB:
                    return DiscoveryTypes.DT_USB;
                case MiviRa.DiscoveryTypes.DT_IPP:
                    return DiscoveryTypes.DT_MDNS;
                case MiviRa.DiscoveryTypes.DT_LOCAL:
                    return string.IsNullOrEmpty(device.IPAddress) ? DiscoveryTypes.DT_USB : DiscoveryTypes.DT_MDNS;
                default:
                    return status == DiscoveryStatus.EXTENDED_NETWORK_DEVICE_FOUND ? DiscoveryTypes.DT_SNMPSweep : DiscoveryTypes.DT_SNMPBroadcast;
            }
        }

        /// <summary>
        /// Devices of the native discovery engine take the same path as MiviRa's.
        /// </summary>
        public void DiscoveryCallback(DeviceDiscoveryClr.DiscoveryCallbackTypeClr eType, PrintingDeviceClr oDeviceFound, IntPtr pVoid)
        {
            if (eType == DeviceDiscoveryClr.DiscoveryCallbackTypeClr.DISCOVERY_COMPLETE || oDeviceFound == null)
            {
                Complete();
                return;
            }
            var device = new DeviceInfo
            {
                Name = oDeviceFound.GetName(),
                CustomName = oDeviceFound.GetCustomName(),
                ProductName = oDeviceFound.GetProduct(),
                Location = oDeviceFound.GetLocation(),
                SysObjId = oDeviceFound.GetSysObjId(),
                IPAddress = oDeviceFound.GetIPAddress(),
                DNSName = oDeviceFound.GetDNSName(),
                PNPID = oDeviceFound.GetUsbPnpId(),
                VID = oDeviceFound.GetUsbVendorId(),
                PID = oDeviceFound.GetUsbProductId()
            };
            AddDevice(device, (DiscoveryTypes)oDeviceFound.GetMethodOfDiscovery());
        }

        /// <summary>
        /// Builds the PrinterItem as QueueSvc does for an installed queue; devices the manifest does not know are skipped.
        /// </summary>
        internal IPrinterItem CreatePrinterItem(DeviceInfo device, DiscoveryTypes type)
        {
            XElement model = _svc.Manifest.GetPrinterDefinitionForModel(device.SysObjId, NonEmpty(device.ModelName, device.ProductName));
            if (model == null && !string.IsNullOrEmpty(device.PNPID))
                model = _svc.Manifest.GetModelDefinitionByUsbPnpId(device.PNPID);
            if (model == null)
            {
                log?.LogEvent("Discovery: no model for " + device.IPAddress + " " + device.SysObjId);
                return null;
            }
            var printer = new PrinterItem(_sp, _svc, type, device.IPAddress, device.SerialNumber, device.SysObjId)
            {
                FriendlyName = device.Name,
                DisplayName = NonEmpty(device.CustomName, device.Name),
                DnsAddress = NonEmpty(device.DNSName, device.IPAddress),
                Location = device.Location
            };
            printer.SetModelInfo(model);
            return printer;
        }

        private void AddDevice(DeviceInfo device, DiscoveryTypes type)
        {
            string key = NonEmpty(device.SerialNumber, device.IPAddress) ?? device.PNPID ?? "";
            if (_found.ContainsKey(key))
                return;
            var printer = CreatePrinterItem(device, type);
            if (printer == null || !_found.TryAdd(key, printer))
                return;
            DidDiscoveryTakePlace = true;
            _svc.Status?.AssociateQueues(printer, printer.PrinterModelInfoFromManifest);
            PrinterDiscovered?.Invoke(this, new PrinterDiscoveredEventArgs { PrinterItem = printer });
        }

        private static string NonEmpty(string first, string second)
        {
            return string.IsNullOrEmpty(first) ? (string.IsNullOrEmpty(second) ? null : second) : first;
        }

        private void Complete()
        {
            if (Interlocked.Exchange(ref _completed, 1) == 1)
                return;
            IsActive = false;
            PrinterDiscoveryComplete?.Invoke(this, EventArgs.Empty);
            _done?.Set();
        }

        /// <summary>
        /// Looks for one printer by address or host name, with its installed queues as AddDevice
        /// gives them; null when none answers or the manifest lacks its model, and then
        /// errorMessage holds that model's name.
        /// </summary>
        public IPrinterItem GetManual(string searchString, out string errorMessage)
        {
            errorMessage = null;
            if (!_svc.Network.MapNetworkName(searchString, out string host, out string ip, true))
                return null;
            var device = MiviRa.Utils.SNMPHelper.GetDeviceBasicInfo(ip, 1000, "public");
            if (device == null)
                return null;
            device.IPAddress = ip;
            device.DNSName = NonEmpty(device.DNSName, host);
            var printer = CreatePrinterItem(device, DiscoveryTypes.DT_SNMPSweep);
            if (printer == null)
                errorMessage = NonEmpty(device.ModelName, device.ProductName);
            else
            {
                printer.ManualAddress = searchString;
                _svc.Status?.AssociateQueues(printer, printer.PrinterModelInfoFromManifest);
            }
            return printer;
        }

        public void Reset()
        {
            Cancel();
            _found.Clear();
            WasDiscoveryStarted = DidDiscoveryTakePlace = false;
            _completed = 0;
        }

        public void Cancel()
        {
            _discoverer?.StopSearchingLocalAndNetworkDevices();
            IsActive = false;
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
