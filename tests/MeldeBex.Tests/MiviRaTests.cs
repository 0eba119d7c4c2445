/*
 * Exercises MiviRa's SNMP reads and device searches against a local SnmpResponder at 127.0.0.1.
 * Recorder gathers the callback's status and device pairs under a lock and signals once
 * ALL_DISCOVERY_COMPLETE arrives. The tests wait on that signal, then keep the addresses reported
 * before it. The network search reads the MIVIRA_BROADCAST environment variable, which is cleared
 * in finally so later tests see it unset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MiviRa;
using MiviRa.Utils;
using Xunit;

namespace MeldeBex.Tests
{
    /// <summary>The tests here bind 127.0.0.1:161, so they share one collection and run one at a time.</summary>
    [Collection("Snmp port 161")]
    public class MiviRaTests
    {
        /// <summary>
        /// This is the sysObjectID the responder reports. A responder reporting a different one
        /// yields no device.
        /// </summary>
        private const string Enterprise = "1.3.6.1.4.1.253.8.62.1.2";

        private sealed class Recorder
        {
            /// <summary>
            /// Callbacks can come from search threads while the test reads, so every access takes a
            /// lock on this list.
            /// </summary>
            public readonly List<Tuple<DiscoveryStatus, DeviceInfo>> Events = new List<Tuple<DiscoveryStatus, DeviceInfo>>();
            public readonly ManualResetEventSlim Complete = new ManualResetEventSlim();

            public void On(DiscoveryStatus status, DeviceInfo device)
            {
                lock (Events)
                {
                    Events.Add(Tuple.Create(status, device));
                }
                // The signal is set after the event is recorded, so a waiter always finds the
                // completion in the list.
                if (status == DiscoveryStatus.ALL_DISCOVERY_COMPLETE)
                {
                    Complete.Set();
                }
            }

            /// <summary>Waits for the end of the search and returns the addresses reported with the
            /// status before it.</summary>
            public string[] FoundBeforeComplete(DiscoveryStatus status)
            {
                Assert.True(Complete.Wait(10000));
                lock (Events)
                {
                    // TakeWhile stops at the first completion, so anything reported after it is
                    // left out.
                    return Events.TakeWhile(e => e.Item1 != DiscoveryStatus.ALL_DISCOVERY_COMPLETE)
                        .Where(e => e.Item1 == status).Select(e => e.Item2.IPAddress).ToArray();
                }
            }
        }

        [Fact]
        public void BasicInfoReadsTheDevicesNameProductLocationAndSerial()
        {
            using (new SnmpResponder("127.0.0.1", Enterprise))
            {
                DeviceInfo device = SNMPHelper.GetDeviceBasicInfo("127.0.0.1");
                Assert.NotNull(device);
                // The expected values are the responder's fixed answers, plus the queried address
                // and the enterprise id.
                Assert.Equal(new[] { "Printer-7", "Model 9000", "Room 12", "SN-4711", Enterprise, "127.0.0.1" },
                    new[] { device.Name, device.ProductName, device.Location, device.SerialNumber, device.SysObjId, device.IPAddress });
                Assert.Equal(DiscoveryTypes.DT_SNMP, device.DiscoverMethod);
            }
        }

        [Fact]
        public void BasicInfoGivesNoDeviceWhenNothingAnswersTheMakerDiffersOrAValueIsMissing()
        {
            // With no agent listening, the call must give null within 3 seconds, which bounds its
            // wait.
            var watch = Stopwatch.StartNew();
            Assert.Null(SNMPHelper.GetDeviceBasicInfo("127.0.0.1"));
            Assert.InRange(watch.ElapsedMilliseconds, 0, 3000);
            // An agent with another enterprise id is rejected even though it answers.
            using (new SnmpResponder("127.0.0.1", "1.3.6.1.4.1.11.2.3.9.1"))
            {
                Assert.Null(SNMPHelper.GetDeviceBasicInfo("127.0.0.1"));
            }
            // A v1 agent answers noSuchName for the missing serial number.
            using (new SnmpResponder("127.0.0.1", Enterprise, withSerial: false))
            {
                Assert.Null(SNMPHelper.GetDeviceBasicInfo("127.0.0.1"));
            }
        }

        [Fact]
        public async Task NetworkSearchReportsTheDeviceThenCompletes()
        {
            // Network search broadcasts to this address, so it reaches the loopback responder.
            Environment.SetEnvironmentVariable("MIVIRA_BROADCAST", "127.0.0.1");
            try
            {
                using (new SnmpResponder("127.0.0.1", Enterprise))
                {
                    var recorder = new Recorder();
                    await new DeviceDiscoverer(recorder.On, 3000).SearchLocalNetworkAsync();
                    Assert.Equal(new[] { "127.0.0.1" }, recorder.FoundBeforeComplete(DiscoveryStatus.LOCAL_NETWORK_DEVICE_FOUND));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIVIRA_BROADCAST", null);
            }
        }

        [Theory]
        [InlineData("30")]
        [InlineData("32")]
        public async Task SweepOverALoopbackRangeReportsTheDeviceThenCompletes(string prefix)
        {
            using (new SnmpResponder("127.0.0.1", Enterprise))
            {
                var recorder = new Recorder();
                await new DeviceDiscoverer(recorder.On, 3000).SearchExtendedNetworkAsync(prefix, "127.0.0.1");
                Assert.Equal(new[] { "127.0.0.1" }, recorder.FoundBeforeComplete(DiscoveryStatus.EXTENDED_NETWORK_DEVICE_FOUND));
            }
        }

        [Fact]
        public async Task DevicesThatAnswerAfterStopAreNotReported()
        {
            // The network search and the sweep each find the device, so two answers come late.
            Environment.SetEnvironmentVariable("MIVIRA_BROADCAST", "127.0.0.1");
            try
            {
                // Answers are delayed by 600 ms, so both are still pending when the search is
                // stopped.
                using (var responder = new SnmpResponder("127.0.0.1", Enterprise, listDelayMs: 600))
                {
                    var recorder = new Recorder();
                    var discoverer = new DeviceDiscoverer(recorder.On, 3000);
                    await discoverer.SearchLocalNetworkAsync();
                    await discoverer.SearchExtendedNetworkAsync("255.255.255.255", "127.0.0.1");
                    // The two waits expect one request from each search before the stop.
                    Assert.True(responder.ListRequests.Wait(3000) && responder.ListRequests.Wait(3000));
                    discoverer.StopSearchingLocalAndNetworkDevices();
                    // One second outlasts the 600 ms delay, so any late answer would have been
                    // reported by then.
                    Thread.Sleep(1000);
                    lock (recorder.Events)
                    {
                        Assert.Contains(recorder.Events, e => e.Item1 == DiscoveryStatus.ALL_DISCOVERY_COMPLETE);
                        // The completion event carries no device, so any non-null device here
                        // means a late answer got through.
                        Assert.DoesNotContain(recorder.Events, e => e.Item2 != null);
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIVIRA_BROADCAST", null);
            }
        }

        [Fact]
        public void EachSearchReportsADeviceOncePerAddressAndUsbDevicesByTheirPnpId()
        {
            var recorder = new Recorder();
            var discoverer = new DeviceDiscoverer(recorder.On);
            // The private callback is fetched by reflection so devices can be fed in directly,
            // with no network.
            MethodInfo found = typeof(DeviceDiscoverer).GetMethod("DeviceFoundInDiscoverProcess", BindingFlags.NonPublic | BindingFlags.Instance);
            DeviceInfo[] devices =
            {
                new DeviceInfo(DiscoveryTypes.DT_USB) { PNPID = @"USB\VID_0924&PID_0001\A1" },
                new DeviceInfo(DiscoveryTypes.DT_USB) { PNPID = @"USB\VID_0924&PID_0002\B2" },
                new DeviceInfo(DiscoveryTypes.DT_USB) { PNPID = @"USB\VID_0924&PID_0001\A1" },
                new DeviceInfo(DiscoveryTypes.DT_LOCAL) { IPAddress = "127.0.0.1" },
                new DeviceInfo(DiscoveryTypes.DT_LOCAL) { IPAddress = "127.0.0.1" },
            };
            foreach (DeviceInfo device in devices)
            {
                found.Invoke(discoverer, new object[] { DiscoveryStatus.LOCAL_MACHINE_DEVICE_FOUND, device });
            }
            // The repeated USB PnP id and the repeated local address are dropped, while a
            // different product id counts as a new device.
            Assert.Equal(new[] { devices[0], devices[1], devices[3] }, recorder.Events.Select(e => e.Item2));
        }

        [Fact]
        public async Task LocalMachineSearchEndsWithItsCompletionStatus()
        {
            var recorder = new Recorder();
            await new DeviceDiscoverer(recorder.On, 1500).SearchLocalMachineAsync();
            // Only the completion status is checked, so the test holds whatever devices this
            // machine has.
            Assert.Contains(recorder.Events, e => e.Item1 == DiscoveryStatus.LOCAL_MACHINE_DEVICE_COMPLETE);
        }
    }
}
