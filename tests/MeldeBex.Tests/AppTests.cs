// Tests of the program's start (MeldeBex): the command-line switches, the texts, and the printer list
// the device screen shows, through the program's own CmdLineArgumentsHandler, TextResources,
// EUWManager and PrintersManager over MeldeBexModel's services (ModelServices).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MeldeBex.Model;
using MeldeBex.ViewModel;
using SmartStartInterfaces;
using Xunit;
using Texts = MeldeBex.TextResources.TextResources;

namespace MeldeBex.Tests
{
    /// <summary>
    /// Each test builds its own handler, so no parse result carries over. Across the two tests,
    /// switches are matched without regard to case, and a run without -mode or with an unrecognised
    /// mode value ends in DRADATIAMode.NORMAL.
    /// </summary>
    public class AppCmdLineTests
    {
        /// <summary>
        /// The program name is put first, so the switches sit after it as they do in
        /// Environment.GetCommandLineArgs.
        /// </summary>
        private static CmdLineArgumentsHandler Parse(params string[] args)
        {
            var handler = new CmdLineArgumentsHandler(new[] { "MeldeBex.exe" }.Concat(args).ToArray());
            // Parsing is a separate call after construction, and the handler comes back already
            // parsed, so every assertion reads final values.
            handler.ParseCommandLineArgs();
            return handler;
        }

        [Fact]
        public void TheElevatedRelaunchSwitchesAreRead()
        {
            // Values follow the '=' sign, and "targeted" maps to DRADATIAMode.TARGETED.
            // OfflineInstall stays false because its switch is absent.
            var targeted = Parse("-target=127.0.0.1", "-mode=targeted", "-autoaccept");
            Assert.Equal("127.0.0.1", targeted.TargetDeviceIP);
            Assert.Equal(DRADATIAMode.TARGETED, targeted.Mode);
            Assert.True(targeted.AutoAccept);
            Assert.False(targeted.OfflineInstall);

            // Upper-case and mixed-case switches still set their flags. With no -target the
            // address is null rather than an empty string, and with no -mode the mode is NORMAL.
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
            // A number out of the enum's range must not be cast through to an undefined
            // DRADATIAMode, so it falls back like an unknown name.
            Assert.Equal(DRADATIAMode.NORMAL, Parse("-mode=99").Mode);
        }
    }

    public class AppTextTests
    {
        [Fact]
        public void TheLicenceComesInParagraphsAndFormatsTakeTheirValue()
        {
            // StringSplitOptions.None keeps empty pieces, so the blank lines between paragraphs
            // count. More than two pieces needs at least two CRLF breaks in the licence text.
            Assert.True(Texts.IDS_EULA.Split(new[] { "\r\n" }, StringSplitOptions.None).Length > 2);
            // The installing text must hold a placeholder that takes argument 0, or the model name
            // would not appear.
            Assert.Contains("X100", string.Format(Texts.IDS_INSTALLING_PRINTER, "X100"));
            // string.Format with no arguments gives the text back unchanged only if it has no
            // placeholders and no braces. A {0} would throw FormatException, and a doubled brace
            // would come back as a single one.
            Assert.Equal(Texts.IDS_THIS_PRINTER_ALREADY_INSTALLED, string.Format(Texts.IDS_THIS_PRINTER_ALREADY_INSTALLED));
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so _model, _svc and _printers start empty every
    /// time.
    /// </summary>
    public class AppPrintersTests
    {
        private readonly ModelServices _model = ModelServices.Create(standInDiscovery: true);
        private readonly EUWManager _svc;
        private readonly PrintersManager _printers;

        public AppPrintersTests()
        {
            _svc = Manager(_model);
            // The list works over the same provider and manager as the services, so printers made
            // by _model fit it.
            _printers = new PrintersManager(_model.Provider, _svc);
        }

        /// <summary>
        /// An EUWManager holding MeldeBexModel's services as ServiceLoader sets them in Initialize.
        /// </summary>
        internal static EUWManager Manager(ModelServices model)
        {
            // The tests project has no WindowsBase reference: the constructor's Dispatcher type gives
            // this thread's dispatcher.
            var ctor = typeof(EUWManager).GetConstructors()[0];
            // Both indexes depend on the constructor order: the first public constructor, whose
            // third parameter is the dispatcher type. GetValue(null) reads the static property.
            var dispatcher = ctor.GetParameters()[2].ParameterType.GetProperty("CurrentDispatcher").GetValue(null);
            // The arguments are the provider, null for the second parameter, and the dispatcher.
            // The array is object[] because dispatcher is typed object, which is what Invoke
            // takes.
            var svc = (EUWManager)ctor.Invoke(new[] { model.Provider, null, dispatcher });
            var s = model.Svc;
            // These copies must come before any test replaces a single service, as AppStartTests
            // does with Network, Queue and Discovery after this call returns.
            svc.OperatingSystem = s.OperatingSystem;
            svc.InstalledSoftware = s.InstalledSoftware;
            svc.Network = s.Network;
            svc.UserPreference = s.UserPreference;
            svc.Manifest = s.Manifest;
            svc.Env = s.Env;
            svc.Installation = s.Installation;
            svc.DriverSelection = s.DriverSelection;
            svc.Queue = s.Queue;
            svc.Discovery = s.Discovery;
            svc.Status = s.Status;
            svc.Telemetry = s.Telemetry;
            return svc;
        }

        private class SelectionListener : IPrinterSelectionChangedListener
        {
            public List<IPrinterItem> Last;
            /// <summary>
            /// ToList copies the selection, so later changes to the collection do not alter what
            /// the test compares.
            /// </summary>
            public void OnPrinterSelectionChanged(ObservableCollection<IPrinterItem> selected) { Last = selected.ToList(); }
        }

        [Fact]
        public void EachAddressIsListedOnceAndTheFirstStays()
        {
            // The first object is kept so it can later be compared by reference.
            var discovered = _model.X100("127.0.0.1");
            _printers.AddDiscoveredPrinter(discovered);
            _printers.AddDiscoveredPrinter(_model.X100("127.0.0.2"));
            // A second object with an address already listed is dropped rather than replacing the
            // first. The count of 2 and Assert.Same together show this.
            _printers.AddDiscoveredPrinter(_model.X100("127.0.0.1"));

            Assert.Equal(2, _printers.GetPrinters().Count);
            Assert.Same(discovered, _printers.GetDiscoveredPrinterByIp("127.0.0.1"));
        }

        [Fact]
        public void AnOfflineModelIsListedSelectedAndKeepsNoAddress()
        {
            // The offline printer comes from the first model in the manifest and is added before
            // any discovered printer.
            var model = _svc.Manifest.GetPrinterModels().First();
            _printers.AddOfflinePrinter(model);
            _printers.AddDiscoveredPrinter(_model.X100("127.0.0.1"));

            // The offline entry stays first in the list and stays selected, even though a
            // discovered printer was added after it.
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
            // The queue is created for this printer with NEW_QUEUE status.
            var queue = _svc.Queue.CreateQueueItem("X100 queue", QueueItemStatus.NEW_QUEUE, printer);

            // Selecting with a queue both sets the selection and stores the queue on the printer's
            // QueueToInstall. Registered listeners then get a one-element selection.
            _printers.AddSelectedPrinter(printer, queue);
            Assert.Same(printer, _printers.GetSelectedPrinter());
            Assert.Same(queue, printer.QueueToInstall);
            Assert.Equal(new[] { printer }, listener.Last);

            // Clearing notifies the listener as well. Last becomes an empty list, not null, which
            // shows the notification was sent.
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
            // The search string holds an address that is matched against the printers already
            // listed.
            _printers.ManualSearchString = "127.0.0.1";

            // When the device is found, no prompt is returned and the device becomes the
            // selection.
            Assert.Same(printer, _printers.GetTargetedDeviceForConnectToMe(out var prompt));
            Assert.Null(prompt);
            Assert.Same(printer, _printers.GetSelectedPrinter());
        }

        [Fact]
        public void ReturningToTheListTwiceListsEachQueueOnce()
        {
            var printer = _model.X100("127.0.0.6");
            // The printer gets an installed queue named "X100 V4" before it is listed.
            ModelQueueStatusTests.AddInstalledQueue(_model, printer, "X100 V4", "IP_127.0.0.6", "Obrefen X100 V4 PCL6", 4);
            _printers.AddDiscoveredPrinter(printer);

            // Two refreshes in a row must not append the same queue a second time, so AllQueues
            // keeps a single name.
            _printers.RefreshDiscoveredPrinterDriverState();
            _printers.RefreshDiscoveredPrinterDriverState();

            Assert.Equal(new[] { "X100 V4" }, printer.AllQueues.Select(q => q.Name));
        }

        [Fact]
        public void AMissingTargetAsksToRetryOrLookFurther()
        {
            // No printer is listed at this address.
            _printers.ManualSearchString = "127.0.0.9";

            // A missing target gives no device and a two-button prompt. Its header differs from
            // the unsupported-printer header, and its second button offers Retry.
            Assert.Null(_printers.GetTargetedDeviceForConnectToMe(out var prompt));
            Assert.True(prompt.IsTwoButton);
            Assert.NotEqual(Texts.IDS_UNSUPPORTED_PRINTER, prompt.HeaderText);
            Assert.Equal(Texts.IDS_RETRY, prompt.Button2Text);

            // With its first argument true, GetBadPrinterError gives a one-button prompt under the
            // unsupported-printer header.
            var unsupported = PrintersManager.GetBadPrinterError(true, "Obrefen Z9");
            Assert.False(unsupported.IsTwoButton);
            Assert.Equal(Texts.IDS_UNSUPPORTED_PRINTER, unsupported.HeaderText);
        }
    }

    // The manifest download lands in the one temp file ModelManifestTests also writes, so this
    // runs alone.
    [CollectionDefinition("Manifest temp file", DisableParallelization = true)]
    public class ManifestTempFile { }

    [Collection("Manifest temp file")]
    public class AppStartTests
    {
        [Fact]
        public void TheSearchesStartOnlyOnceTheManifestIsLoaded()
        {
            // With loadManifest false, the manifest can only arrive through
            // Network.LoadFileFromUri.
            var svc = AppPrintersTests.Manager(ModelServices.Create(loadManifest: false));
            bool served = false;
            var started = new List<string>();
            // The dictionary maps LoadFileFromUri to this lambda. It ignores the URL and the
            // progress handler.
            svc.Network = StandIn.Of<INetworkSvc>(new Dictionary<string, object>
            {
                ["LoadFileFromUri"] = (Func<string, string, EventHandler<DownloadProgressChangedEventArgs>, bool>)((url, target, progress) =>
                {
                    // The captured flag is read at each call, so setting it later changes the
                    // second run.
                    if (served)
                        File.Copy(ModelServices.SampleManifest, target, true);
                    return served;
                }),
            });
            // Each Initialize records its name in the order it is called and reports success.
            // Discovery's AutoResetEvent is never signalled here.
            svc.Queue = StandIn.Of<IQueue>(new Dictionary<string, object> { ["Initialize"] = (Func<bool>)(() => { started.Add("queues"); return true; }) });
            svc.Discovery = StandIn.Of<IDiscoverySvc>(new Dictionary<string, object> { ["Initialize"] = (Func<AutoResetEvent, bool>)(done => { started.Add("printers"); return true; }) });

            // No manifest: the licence screen closes the program and nothing is searched.
            Assert.False(svc.MainProcessing());
            // An empty list shows that neither Initialize ran after the download failed.
            Assert.Empty(started);

            served = true;
            // The second run on the same manager gets the manifest, then starts the queue search
            // before the printer search.
            Assert.True(svc.MainProcessing());
            Assert.Equal(new[] { "queues", "printers" }, started);
        }

        [Fact]
        public void ClosingIsRefusedWhileAnInstallationRuns()
        {
            var svc = AppPrintersTests.Manager(ModelServices.Create());
            // The lambda reads this local at each call, so changing it below changes what
            // GetCurrentState answers.
            var state = DradatiaState.DeviceSelectionScanning;
            // Initialize makes the StateManager, which needs WPF: a stand-in answers the state.
            typeof(EUWManager).GetProperty("StateManager").SetValue(svc, StandIn.Of<IStateManager>(new Dictionary<string, object>
            {
                ["GetCurrentState"] = (Func<DradatiaState>)(() => state),
            }));

            // Closing is allowed while scanning and refused once QuickInstallStatus is the current
            // state.
            Assert.True(svc.OkToShutdown());
            state = DradatiaState.QuickInstallStatus;
            Assert.False(svc.OkToShutdown());
        }
    }
}
