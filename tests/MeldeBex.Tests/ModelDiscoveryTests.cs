using System.Threading;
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
    }
}
