using System;
using System.Linq;
using System.Threading;
using MeldeBex.Model;
using SmartStartInterfaces;
using Xunit;

namespace MeldeBex.Tests
{
    [Collection("Snmp port 161")]
    public class ModelDiscoveryTests
    {
        [Fact]
        public void SweptLoopbackDeviceBecomesAPrinterItem()
        {
            var s = ModelServices.Create();
            IPrinterItem found = null;
            var done = new ManualResetEventSlim();
            s.Svc.Discovery.PrinterDiscovered += (o, e) => { found = e.PrinterItem; done.Set(); };

            using (new SnmpResponder("127.0.0.3", "1.3.6.1.4.1.253.8.62.1.1.5"))
            {
                s.Svc.Discovery.ExtendSearch("127.0.0.0");
                Assert.True(done.Wait(30000));
            }
            s.Svc.Discovery.Cancel();

            Assert.Equal("127.0.0.3", found.IpAddress);
            Assert.Equal("Obrefen X100", found.ModelName);
            Assert.Equal("SN-4711", found.SerialNumber);
            Assert.Equal(DiscoveryTypes.DT_SNMPSweep, found.DiscoveryMethod);
            Assert.Equal(PlatformVersion.V4, found.RecommendedPlatformVersion);
        }

        [Fact]
        public void APrinterFoundByAddressHasItsInstalledQueue()
        {
            var s = ModelServices.Create();
            ModelQueueStatusTests.AddInstalledQueue(s, s.X100("127.0.0.4"), "X100 V4", "IP_127.0.0.4", "Obrefen X100 V4 PCL6", 4);
            s.Svc.Discovery.Cancel();  // the sweep of the queue's subnet is not needed here

            using (new SnmpResponder("127.0.0.4", "1.3.6.1.4.1.253.8.62.1.1.5"))
            {
                var found = s.Svc.Discovery.GetManual("127.0.0.4", out string error);
                Assert.Equal("X100 V4:UPDATES_AVAILABLE", found.AllQueues.Select(q => q.Name + ":" + q.Status).Single());
            }
        }
    }

    // Tests in it run one at a time, after the others: here the search's broadcast holds a pool
    // thread for its whole 30 s in the stand-in SNMP library, which would slow the other SNMP tests.
    [CollectionDefinition("Alone", DisableParallelization = true)]
    public class Alone { }

    [Collection("Alone")]
    public class ModelSearchTests
    {
        [Fact]
        public void SearchingAgainSweepsTheSubnetsAlreadyKnownAndStaysActiveUntilMiviRaEndsIt()
        {
            var s = ModelServices.Create();
            // Installing a queue makes its subnet known and swept; the reset stops that sweep.
            s.Svc.Queue.AddNewlyInstalledPrintQueue(new QueueSvc.QueueInfo { QueueName = "X100", QueuePortName = "IP_127.0.0.3", DriverName = "Obrefen X100 V4 PCL6", PrinterItem = s.X100("127.0.0.3") }, "127.0.0.3");
            s.Svc.Discovery.Reset();
            var found = new ManualResetEventSlim();
            bool complete = false;
            s.Svc.Discovery.PrinterDiscovered += (o, e) => found.Set();
            s.Svc.Discovery.PrinterDiscoveryComplete += (o, e) => complete = true;
            // The search's broadcast goes to a loopback address where nothing answers.
            Environment.SetEnvironmentVariable("MIVIRA_BROADCAST", "127.0.0.2");
            try
            {
                using (new SnmpResponder("127.0.0.3", "1.3.6.1.4.1.253.8.62.1.1.5", listDelayMs: 300))
                {
                    s.Svc.Discovery.Initialize(null);
                    Assert.True(found.Wait(30000));
                    // The printer answered after the search's calls had returned.
                    Assert.True(s.Svc.Discovery.IsActive && !complete);
                }
                // Stopping the search makes MiviRa report its end.
                s.Svc.Discovery.Cancel();
                Assert.True(complete);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MIVIRA_BROADCAST", null);
            }
        }
    }
}
