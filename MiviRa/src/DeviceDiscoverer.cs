using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiviRa.Discover;
using MiviRa.Utils;

namespace MiviRa
{
    /// <summary>
    /// Finds devices in three separate searches (local machine, local network, subnet range), each
    /// keeping its own dictionary keyed by IP address so a device is reported once per search.
    /// </summary>
    public class DeviceDiscoverer
    {
        private const int DISCOVERY_TASK_COUNT = 255;
        private const ushort SNMP_TIMEOUT = 1000;
        private static MiviRa.Utils.ILogger log = new FileLogger();
        private CancellationTokenSource _cts;
        private CancellationToken cancelToken;
        private int _timeout;
        private System.Timers.Timer _discoveryTimer;
        private static readonly object _lock = new object();
        private event MiviRa.DeviceDiscovererCallbackDelegate _eventDiscovererClientNotification;
        private ConcurrentDictionary<string, DeviceInfo> _localDevicesDictionary = new ConcurrentDictionary<string, DeviceInfo>();
        private ConcurrentDictionary<string, DeviceInfo> _networkDevicesDictionary = new ConcurrentDictionary<string, DeviceInfo>();
        private ConcurrentDictionary<string, DeviceInfo> _extendedNetworkDevicesDictionary = new ConcurrentDictionary<string, DeviceInfo>();
        /// <summary>
        /// The timeout serves both the cancellation source and the discovery timer, so a search
        /// stops and reports completion after this many milliseconds.
        /// </summary>
        public DeviceDiscoverer(MiviRa.DeviceDiscovererCallbackDelegate oDelegate, int timeout = 30000)
        {
            _timeout = timeout;
            _cts = new CancellationTokenSource(timeout);
            cancelToken = _cts.Token;
            // The token source is created before this check, so a null callback still throws after
            // the fields are set.
            if (oDelegate == null)
            {
                throw new ArgumentException("Invalid input argument to " + System.Reflection.MethodBase.GetCurrentMethod()?.Name + ".");
            }
            _eventDiscovererClientNotification += oDelegate;
        }

        /// <summary>
        /// This method asynchronously searches the local machine for devices.
        /// It updates the local devices dictionary with the found devices.
        /// After the search is complete, it updates the discoverer client event with the completion status.
        /// </summary>
        public async Task SearchLocalMachineAsync(bool USBOnly = false)
        {
            try
            {
                // Each search starts with a fresh token, so a cancel from an earlier search or
                // timer does not stop this one at once.
                ResetCancelToken();
                _localDevicesDictionary.Clear();
                LocalMachineDeviceDiscovery localMachineDeviceDiscovery = new LocalMachineDeviceDiscovery(DeviceFoundInDiscoverProcess);
                if (localMachineDeviceDiscovery != null)
                {
                    this.ThrowIfCancelRequested();
                    StartDiscoveryTimer();
                    await localMachineDeviceDiscovery.DiscoverAsync(cancelToken, USBOnly);
                }
                // Completion is reported whether the search ends normally, is cancelled or fails,
                // so the caller always gets exactly one end event.
                UpdateDiscovererClientEvent(DiscoveryStatus.LOCAL_MACHINE_DEVICE_COMPLETE, null);
            }
            catch (OperationCanceledException e1)
            {
                MiviRaLogger.DebugLog(e1.Message);
                UpdateDiscovererClientEvent(DiscoveryStatus.LOCAL_MACHINE_DEVICE_COMPLETE, null);
            }
            catch (Exception e2)
            {
                MiviRaLogger.DebugLog(e2.Message);
                UpdateDiscovererClientEvent(DiscoveryStatus.LOCAL_MACHINE_DEVICE_COMPLETE, null);
            }
        }

        /// <summary>
        /// This method asynchronously searches the local network for devices.
        /// It updates the network devices dictionary with the found devices.
        /// If the search fails or is cancelled, it updates the discoverer client event with the completion status.
        /// </summary>
        public async Task SearchLocalNetworkAsync(bool USBOnly = false)
        {
            try
            {
                ResetCancelToken();
                _networkDevicesDictionary.Clear();
                StartDiscoveryTimer();
                if (!USBOnly)
                {
                    SNMPDiscovery snmpDiscovery = new SNMPDiscovery(DeviceFoundInDiscoverProcess, _timeout, "public");
                    if (snmpDiscovery != null)
                    {
                        snmpDiscovery.Discover(cancelToken);
                        await snmpDiscovery.StartDiscoverAsync();
                    }
                }
                // The USB pass runs even when USBOnly is false, after the network pass.
                USBDiscovery usbDiscovery = new USBDiscovery(DeviceFoundInDiscoverProcess);
                if (usbDiscovery != null)
                {
                    await usbDiscovery.StartDiscoverAsync(cancelToken);
                }
            }
            catch (OperationCanceledException e1)
            {
                MiviRaLogger.DebugLog(e1.Message);
                // This method sends its completion event only on cancellation or failure; on
                // normal completion none is sent here.
                UpdateDiscovererClientEvent(DiscoveryStatus.LOCAL_NETWORK_DISCOVERY_COMPLETE, null);
            }
            catch (Exception e2)
            {
                MiviRaLogger.DebugLog(e2.Message);
                UpdateDiscovererClientEvent(DiscoveryStatus.LOCAL_NETWORK_DISCOVERY_COMPLETE, null);
            }
        }

        /// <summary>
        /// This method asynchronously searches the extended network for devices.
        /// It queries every address of the given subnet in the background
        /// and updates the extended network devices dictionary with the found devices.
        /// </summary>
        public async Task SearchExtendedNetworkAsync(string sSubnet = "", string sGateway = "")
        {
            ResetCancelToken();
            var lookupTasks = new List<Task<string>>();

            bool filterUsable = true;
            //Check 255.255.255.255 (or /32) special address
            if (sSubnet.Equals("255.255.255.255") || sSubnet.Equals("32"))
            {
                filterUsable = false;
            }
            else if (sSubnet.Trim().Length == 0)
            {
                // Mask and gateway are looked up in parallel only when the caller left them blank.
                lookupTasks.Add(Task.Run(() =>
                {
                    return NetworkHelper.GetSubnetMask();
                }, cancelToken));
            }
            if (sGateway.Trim().Length == 0)
            {
                lookupTasks.Add(Task.Run(() =>
                {
                    return NetworkHelper.GetGatewayAddress();
                }, cancelToken));
            }
            await Task.WhenAll(lookupTasks);
            if (sSubnet.Trim().Length == 0)
            {
                // The mask task, when added, is always first and the gateway task always last, so
                // indexes 0 and Count-1 pick them even when only one task exists.
                sSubnet = lookupTasks[0]?.Result;
            }
            if (sGateway.Trim().Length == 0)
            {
                sGateway = lookupTasks[lookupTasks.Count - 1]?.Result;
            }

            ConcurrentQueue<string> IPAddressList = IPHelper.GetIPV4AddressRangeAsStringList(sGateway, sSubnet, filterUsable);
            if (IPAddressList != null && IPAddressList.Count > 0)
            {
                _extendedNetworkDevicesDictionary.Clear();
                StartDiscoveryTimer();
                // The scan is started in the background and not awaited, so this method returns
                // before any address is queried; results arrive only through the callback.
                _ = Task.Run(async () =>
                {
                    
                    // Each query waits for a slot of the semaphore before it starts, so at most
                    // DISCOVERY_TASK_COUNT run at once; it is disposed when every query has ended.
                    using (SemaphoreSlim concurrencySemaphore = new SemaphoreSlim(DISCOVERY_TASK_COUNT))
                    {
                        // ToArray starts every async lambda; each then waits for its slot.
                        await Task.WhenAll(IPAddressList.Select(async (ipAddress) =>
                        {
                            await concurrencySemaphore.WaitAsync();
                            try
                            {
                                
                                DeviceInfo DeviceInformation = await SNMPHelper.GetDeviceBasicInfoAsync(cancelToken, ipAddress, SNMP_TIMEOUT,"public");
                                if (DeviceInformation != null)
                                {
                                    DeviceFoundInDiscoverProcess(DiscoveryStatus.EXTENDED_NETWORK_DEVICE_FOUND, DeviceInformation);
                                }
                            }
                            catch (OperationCanceledException e1)
                            {
                                MiviRaLogger.DebugLog(DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + " OperationCancelException captured : " + e1.Message);
                            }
                            catch (Exception e2)
                            {
                                MiviRaLogger.DebugLog(DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString() + " Exception captured : " + e2.Message);
                            }
                            finally
                            {
                                concurrencySemaphore.Release();
                            }
                        }).ToArray());
                    }
                }, cancelToken);
                
            }
        }

        /// <summary>
        /// This method stops searching the local and network devices.
        /// If the cancel token has not been requested, it updates the discoverer client event with the all discovery complete status,
        /// cancels the cancel token source, and stops and closes the discovery timer.
        /// </summary>
        public void StopSearchingLocalAndNetworkDevices()
        {
            // Stopping sends the final event only once; a second call finds the token already
            // cancelled and does nothing.
            if (!cancelToken.IsCancellationRequested)
            {
                UpdateDiscovererClientEvent(DiscoveryStatus.ALL_DISCOVERY_COMPLETE, null);
                // The token is cancelled after the event is raised, so the callback still sees the
                // search as running.
                _cts.Cancel();
                if (_discoveryTimer != null)
                {
                    _discoveryTimer.Stop();
                    _discoveryTimer.Close();
                }
            }
        }

        /// <summary>
        /// This method updates the discoverer client event with the given status and device.
        /// If the event delegate is not null and the cancel token has not been requested or no device is given,
        /// it invokes the event delegate with the given status and device.
        /// </summary>
        private void UpdateDiscovererClientEvent(DiscoveryStatus eType, DeviceInfo pDeviceFound)
        {
            if (_eventDiscovererClientNotification != null)
            {
                // Once cancelled, found devices are dropped but status events with no device still
                // go through.
                if (!cancelToken.IsCancellationRequested || pDeviceFound == null)
                {
                    _eventDiscovererClientNotification?.Invoke(eType, pDeviceFound);
                }
            }
        }

        /// <summary>
        /// This method is called when the discovery timer ticks.
        /// It logs a message indicating that the discovery timeout has occurred.
        /// It then updates the discoverer client event with the all discovery complete status,
        /// stops the discovery timer, and closes the discovery timer.
        /// </summary>
        private void OnDiscoveryTimerElapsed(object source, EventArgs e)
        {
            MiviRaLogger.DebugLog("Discovery timeout Occurred OnDiscoveryTimerElapsed");
            UpdateDiscovererClientEvent(DiscoveryStatus.ALL_DISCOVERY_COMPLETE, null);
            _discoveryTimer.Stop();
            _discoveryTimer.Close();
        }

        /// <summary>
        ///  This method starts the discovery timer.
        ///  If the discovery timer is not null, it stops and closes the timer.
        /// </summary>
        private void StartDiscoveryTimer()
        {
            // Any earlier timer is closed first, so only one timeout is pending at a time.
            if (_discoveryTimer != null)
            {
                _discoveryTimer.Stop();
                _discoveryTimer.Close();
            }
            _discoveryTimer = new System.Timers.Timer(_timeout);
            _discoveryTimer.Elapsed += OnDiscoveryTimerElapsed;
            _discoveryTimer.Start();
        }

        /// <summary>
        /// This method resets the cancel token.
        /// It creates a new cancellation token source with the same timeout as the original cancel token source,
        /// and then sets the cancel token to be the token of the new cancellation token source.
        /// </summary>
        private void ResetCancelToken()
        {
            // The old source is replaced but not disposed.
            _cts = new CancellationTokenSource(_timeout);
            cancelToken = _cts.Token;
        }
        /// <summary>
        /// This method is called when a device is found during the discovery process.
        /// It updates the appropriate dictionary based on the discovery status and device found.
        /// If the device is under the specific status it will add the device in relevant discovered devices list , if that device is new to the list.
        /// If the device was sucessfully added in discovered list, the UpdateDiscovererClientEvent method is called to update the client with the new device.
        /// </summary>
        private void DeviceFoundInDiscoverProcess(DiscoveryStatus pStatus, DeviceInfo pDeviceFound)
        {
            lock (_lock)
            { 
                // Devices are keyed by IP address, or by PnP id when they have none (USB).
                string key = pDeviceFound?.IPAddress == "" ? pDeviceFound.PNPID : pDeviceFound?.IPAddress;
                if (key != null)
                {
                    bool isValueUpdated = false;
                    switch (pStatus)
                    {
                        case DiscoveryStatus.LOCAL_MACHINE_DEVICE_FOUND:
                            isValueUpdated = _localDevicesDictionary.TryAdd(key, pDeviceFound);
                            break;
                        case DiscoveryStatus.EXTENDED_NETWORK_DEVICE_FOUND:
                            isValueUpdated = _extendedNetworkDevicesDictionary.TryAdd(key, pDeviceFound);
                            break;
                        // Any status other than the two named ones lands in the network
                        // dictionary.
                        default:
                            isValueUpdated = _networkDevicesDictionary.TryAdd(key, pDeviceFound);
                            break;
                    }
                    if (isValueUpdated)
                    {
                        UpdateDiscovererClientEvent(pStatus, pDeviceFound);
                    }
                }
            }
        }
        /// <summary>
        /// This method checks if the cancel token has been requested and, if it has, waits briefly
        /// and then throws an OperationCanceledException.
        /// </summary>
        private void ThrowIfCancelRequested()
        {
            try
            {
                if (cancelToken.IsCancellationRequested)
                {
                    // Waits 500 ms before throwing when already cancelled, which blocks the
                    // calling thread.
                    Task.Delay(TimeSpan.FromMilliseconds(500)).Wait();
                    cancelToken.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException e1)
            {
                throw e1;
            }
        }
    }
}
