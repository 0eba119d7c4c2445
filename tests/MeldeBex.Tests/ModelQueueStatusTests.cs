/*
 * Tests how installed print queues are named and rated against the driver that the sample manifest
 * picks for a printer's model. Each test first registers a driver and a queue through
 * AddInstalledQueue, then asks the queue or status service for names, counts or per-queue
 * statuses. Queue discovery is checked to end by itself when the port query fails. The scan test
 * writes driver and scan-manager keys into the local registry and removes them again in its
 * finally block.
 */
using System.Linq;
using MeldeBex.Model;
using Microsoft.Win32;
using SmartStartInterfaces;
using Xunit;

namespace MeldeBex.Tests
{
    /// <summary>Rating a queue asks 127.0.0.1:161 for the device, so these join the SNMP collection.</summary>
    [Collection("Snmp port 161")]
    public class ModelQueueStatusTests
    {
        /// <summary>
        /// Registers the driver at the given version and then adds a queue that uses it, under the
        /// printer's IP address, so status rating finds both the queue and its driver.
        /// </summary>
        internal static void AddInstalledQueue(ModelServices s, PrinterItem printer, string queue, string port, string driver, uint version)
        {
            s.Svc.Installation.AddNewPrinterDriver(driver, version);
            s.Svc.Queue.AddNewlyInstalledPrintQueue(new QueueSvc.QueueInfo { QueueName = queue, QueuePortName = port, DriverName = driver, PrinterItem = printer }, printer.IpAddress);
        }

        [Fact]
        public void NewQueueNamesAvoidTheInstalledOnes()
        {
            var s = ModelServices.Create(standInDiscovery: true);
            AddInstalledQueue(s, s.X100(), "Office PCL6", "IP_127.0.0.1", "Obrefen X100 PCL6", 3);

            // "Office PCL6" is already taken by the installed queue, so "-2" is appended; with an
            // empty prefix the name is built from the model name and the PDL.
            Assert.Equal("Office PCL6-2", s.Svc.Queue.CreateUniqueQueueName("Office", "Obrefen X100", PDL.PCL6));
            Assert.Equal("Obrefen X100 PS", s.Svc.Queue.CreateUniqueQueueName("", "Obrefen X100", PDL.PS));
        }

        [Fact]
        public void QueueDiscoveryEndsWhenThePortQueryFails()
        {
            // Mono has no WMI, so the query of the TCP/IP ports fails here.
            var s = ModelServices.Create(standInDiscovery: true);
            var queues = (QueueSvc)s.Svc.Queue;
            queues.Initialize();

            // Waits up to 10 s for the completion event, then checks that the in-progress flag was
            // cleared, not left set by the failed query.
            Assert.True(queues.QueueDiscoveryCompletedEvent.WaitOne(10000));
            Assert.False(queues.QueueDiscoveryInProgress);
        }

        [Fact]
        public void AQueuePrinterIsRatedAgainstTheDriverChosenForItsModel()
        {
            var s = ModelServices.Create(standInDiscovery: true);
            // Made as QueueSvc makes the printer of an installed queue: the item, then its model.
            var printer = s.X100();
            AddInstalledQueue(s, printer, "X100 V4", "IP_127.0.0.1", "Obrefen X100 V4 PCL6", 4);

            s.Svc.Status.CalculateQueueStatus(printer, s.Svc.Queue.GetCurrentlyInstalledPrintQueues().Single(), ComponentStatus.INSTALLED);

            Assert.Equal("X100 V4:UPDATES_AVAILABLE", printer.AllQueues.Select(q => q.Name + ":" + q.Status).Single());
        }

        [Fact]
        public void StatusRatesThePrintersInstalledQueuesAgainstTheChosenDriver()
        {
            var s = ModelServices.Create(standInDiscovery: true);
            var printer = s.X100();
            AddInstalledQueue(s, printer, "X100 V3", "IP_127.0.0.1", "Obrefen X100 PCL6", 3);
            AddInstalledQueue(s, printer, "X100 V4", "IP_127.0.0.1_1", "Obrefen X100 V4 PCL6", 4);

            // Associating picks the driver to install from the model's manifest entry and rates
            // every queue on the printer against it.
            s.Svc.Status.AssociateQueues(printer, printer.PrinterModelInfoFromManifest);

            Assert.Equal("Obrefen X100 V4 PCL6", printer.DriverToInstall.Name);
            // No driver package is installed here: the V4 queue needs an update, the V3 one is a choice.
            Assert.Equal(new[] { "X100 V4:UPDATES_AVAILABLE", "X100 V3:NEW_OR_UPDATE_AVAILABLE" },
                printer.AllQueues.Select(q => q.Name + ":" + q.Status).ToArray());
            // Only update, choice and installed are compared: the V4 queue counts as an update,
            // the V3 queue as a choice, and nothing is installed.
            s.Svc.Status.CountQueues(printer, out int update, out int replace, out int choice, out int installed, out bool recommended, out bool component);
            Assert.Equal((1, 1, 0), (update, choice, installed));
        }
    }

    /// <summary>Mono's registry is not safe for use from several threads, so this runs alone.</summary>
    [Collection("Alone")]
    public class ModelScanStatusTests
    {
        [Fact]
        public void ACurrentQueueIsListedForTheScanDriverOnlyWhileThatIsMissing()
        {
            var s = ModelServices.Create(standInDiscovery: true);
            var printer = s.X100();
            // The queue's driver is installed at the manifest's version, in Mono's registry, which
            // lists key names in lower case.
            ModelQueueStatusTests.AddInstalledQueue(s, printer, "X100 V4", "IP_127.0.0.1", "obrefen x100 v4 pcl6", 4);
            // This key is created only after the first assertion, so the cleanup deletes it
            // without throwing when it is missing.
            const string scan = @"SOFTWARE\Obrefen\ScanMgr";
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Environments\Windows x64\Drivers\Version-4\obrefen x100 v4 pcl6"))
                key.SetValue("DriverVersion", "7.1.0.0");
            try
            {
                s.Svc.Status.AssociateQueues(printer, printer.PrinterModelInfoFromManifest);
                Assert.Equal("X100 V4:NO_SCAN_DRIVER", printer.AllQueues.Select(q => q.Name + ":" + q.Status).Single());

                using (var key = Registry.LocalMachine.CreateSubKey(scan))
                {
                    key.SetValue("Version", "1.0.0.0");
                    key.SetValue("installed", 1);
                }
                // With the scan manager now recorded as installed at a version, the reset lists no
                // queue, because this queue was listed only for the missing scan driver.
                s.Svc.Status.ResetQueuesForPrinter(printer);
                Assert.Empty(printer.AllQueues);
            }
            finally
            {
                // Removing the whole environment key also removes the driver key created above, so
                // no later test sees this driver as installed.
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Control\Print\Environments\Windows x64");
                Registry.LocalMachine.DeleteSubKeyTree(scan, false);
            }
        }
    }
}
