// Tests of the program's start (005): the command-line switches, the texts, and the printer list
// the device screen shows, through the program's own CmdLineArgumentsHandler, TextResources,
// EUWManager and PrintersManager over 003's services (ModelServices).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MeldeBex.Model;
using MeldeBex.ViewModel;
using SmartStartInterfaces;
using Xunit;
using Texts = MeldeBex.TextResources.TextResources;

namespace MeldeBex.Tests
{
    public class AppCmdLineTests
    {
        private static CmdLineArgumentsHandler Parse(params string[] args)
        {
            var handler = new CmdLineArgumentsHandler(new[] { "MeldeBex.exe" }.Concat(args).ToArray());
            handler.ParseCommandLineArgs();
            return handler;
        }

        [Fact]
        public void TheElevatedRelaunchSwitchesAreRead()
        {
            var targeted = Parse("-target=127.0.0.1", "-mode=targeted", "-autoaccept");
            Assert.Equal("127.0.0.1", targeted.TargetDeviceIP);
            Assert.Equal(DRADATIAMode.TARGETED, targeted.Mode);
            Assert.True(targeted.AutoAccept);
            Assert.False(targeted.OfflineInstall);

            var offline = Parse("-OfflineInstall", "-AUTOACCEPT");
            Assert.True(offline.OfflineInstall);
            Assert.True(offline.AutoAccept);
            Assert.Null(offline.TargetDeviceIP);
            Assert.Equal(DRADATIAMode.NORMAL, offline.Mode);
        }

        [Fact]
        public void AnUnknownModeIsAnOrdinaryRun()
        {
            Assert.Equal(DRADATIAMode.NORMAL, Parse("-mode=nonsense").Mode);
            Assert.Equal(DRADATIAMode.NORMAL, Parse("-mode=99").Mode);
            Assert.Equal(DRADATIAMode.QuickSetup, Parse("-mode=quicksetup").Mode);
        }
    }

    public class AppTextTests
    {
        [Fact]
        public void TheLicenceComesInParagraphsAndFormatsTakeTheirValue()
        {
            Assert.True(Texts.IDS_EULA.Split(new[] { "\r\n" }, StringSplitOptions.None).Length > 2);
            Assert.Contains("X100", string.Format(Texts.IDS_INSTALLING_PRINTER, "X100"));
            Assert.Equal(Texts.IDS_THIS_PRINTER_ALREADY_INSTALLED, string.Format(Texts.IDS_THIS_PRINTER_ALREADY_INSTALLED));
        }
    }

    public class AppPrintersTests
    {
        private readonly ModelServices _model = ModelServices.Create(standInDiscovery: true);
        private readonly EUWManager _svc;
        private readonly PrintersManager _printers;

        public AppPrintersTests()
        {
            // The tests project has no WindowsBase reference: the constructor's Dispatcher type gives
            // this thread's dispatcher.
            var ctor = typeof(EUWManager).GetConstructors()[0];
            var dispatcher = ctor.GetParameters()[2].ParameterType.GetProperty("CurrentDispatcher").GetValue(null);
            _svc = (EUWManager)ctor.Invoke(new[] { _model.Provider, null, dispatcher });
            var s = _model.Svc;
            _svc.OperatingSystem = s.OperatingSystem;
            _svc.InstalledSoftware = s.InstalledSoftware;
            _svc.Network = s.Network;
            _svc.UserPreference = s.UserPreference;
            _svc.Manifest = s.Manifest;
            _svc.Env = s.Env;
            _svc.Installation = s.Installation;
            _svc.DriverSelection = s.DriverSelection;
            _svc.Queue = s.Queue;
            _svc.Discovery = s.Discovery;
            _svc.Status = s.Status;
            _svc.Telemetry = s.Telemetry;
            _printers = new PrintersManager(_model.Provider, _svc);
        }

        private class SelectionListener : IPrinterSelectionChangedListener
        {
            public List<IPrinterItem> Last;
            public void OnPrinterSelectionChanged(ObservableCollection<IPrinterItem> selected) { Last = selected.ToList(); }
        }

        [Fact]
        public void EachAddressIsListedOnceAndTheFirstStays()
        {
            var discovered = _model.X100("127.0.0.1");
            _printers.AddDiscoveredPrinter(discovered);
            _printers.AddDiscoveredPrinter(_model.X100("127.0.0.2"));
            _printers.AddDiscoveredPrinter(_model.X100("127.0.0.1"));

            Assert.Equal(2, _printers.GetPrinters().Count);
            Assert.Same(discovered, _printers.GetDiscoveredPrinterByIp("127.0.0.1"));
        }

        [Fact]
        public void AnOfflineModelIsListedSelectedAndKeepsNoAddress()
        {
            var model = _svc.Manifest.GetPrinterModels().First();
            _printers.AddOfflinePrinter(model);
            _printers.AddDiscoveredPrinter(_model.X100("127.0.0.1"));

            var offline = _printers.GetPrinters().First();
            Assert.Equal(2, _printers.GetPrinters().Count);
            Assert.True(offline.Offline);
            Assert.Equal(model.Name, offline.ModelName);
            Assert.Same(offline, _printers.GetSelectedPrinter());
        }

        [Fact]
        public void SelectionCarriesItsQueueAndClearingEmptiesListAndSelection()
        {
            var listener = new SelectionListener();
            _printers.RegisterPrinterSelectionChangedListener(listener);
            var printer = _model.X100("127.0.0.1");
            _printers.AddDiscoveredPrinter(printer);
            var queue = _svc.Queue.CreateQueueItem("X100 queue", QueueItemStatus.NEW_QUEUE, printer);

            _printers.AddSelectedPrinter(printer, queue);
            Assert.Same(printer, _printers.GetSelectedPrinter());
            Assert.Same(queue, printer.QueueToInstall);
            Assert.Equal(new[] { printer }, listener.Last);

            _printers.ClearAllPrinters();
            Assert.Empty(_printers.GetPrinters());
            Assert.Null(_printers.GetSelectedPrinter());
            Assert.Empty(listener.Last);
        }

        [Fact]
        public void TheTargetedDeviceIsTakenFromTheListAndSelected()
        {
            var printer = _model.X100("127.0.0.1");
            _printers.AddDiscoveredPrinter(printer);
            _printers.ManualSearchString = "127.0.0.1";

            Assert.Same(printer, _printers.GetTargetedDeviceForConnectToMe(out var prompt));
            Assert.Null(prompt);
            Assert.Same(printer, _printers.GetSelectedPrinter());
        }

        [Fact]
        public void AMissingTargetAsksToRetryOrLookFurther()
        {
            _printers.ManualSearchString = "127.0.0.9";

            Assert.Null(_printers.GetTargetedDeviceForConnectToMe(out var prompt));
            Assert.True(prompt.IsTwoButton);
            Assert.NotEqual(Texts.IDS_UNSUPPORTED_PRINTER, prompt.HeaderText);
            Assert.Equal(Texts.IDS_RETRY, prompt.Button2Text);

            var unsupported = PrintersManager.GetBadPrinterError(true, "Obrefen Z9");
            Assert.False(unsupported.IsTwoButton);
            Assert.Equal(Texts.IDS_UNSUPPORTED_PRINTER, unsupported.HeaderText);
        }
    }
}
