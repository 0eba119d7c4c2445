using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MeldeBex.ViewModel;
using SmartStartInterfaces;
using Xunit;

namespace MeldeBex.Tests
{
    /// <summary>
    /// Rules the screens rest on, through the screens' view models that load without WPF. The
    /// status, driver-selection and store-app view models hold WPF values (Visibility), so they do
    /// not load under Mono and have no test here.
    /// </summary>
    public class ScreenTests
    {
        private static IStateManager Recorder(List<DradatiaState> requested)
        {
            return StandIn.Of<IStateManager>(new Dictionary<string, object>
            {
                ["GoToState"] = (Action<DradatiaState, bool, bool>)((state, resetState, resetInstance) => requested.Add(state)),
            });
        }

        [Fact]
        public void MoreOptionsRequestsPrinterNotFoundOnceHoweverManyListsWereBuilt()
        {
            EventHandler moreOptions = null;
            var requested = new List<DradatiaState>();
            var container = StandIn.Of<IContentContainer>(new Dictionary<string, object>
            {
                ["add_MoreOptionsEvent"] = (Action<EventHandler>)(h => moreOptions += h),
                ["remove_MoreOptionsEvent"] = (Action<EventHandler>)(h => moreOptions -= h),
            });
            var svc = StandIn.Of<IServices>(new Dictionary<string, object>
            {
                ["GetContentContainer"] = container,
                ["Printers"] = StandIn.Of<IPrintersManager>(new Dictionary<string, object> { ["GetPrinters"] = new ObservableCollection<IPrinterItem>() }),
                ["Discovery"] = StandIn.Of<IDiscoverySvc>(new Dictionary<string, object> { ["WasDiscoveryStarted"] = true }),
                ["StateManager"] = Recorder(requested),
            });

            // The list screen is built again whenever its state is entered with a reset.
            new DeviceSelectionVM(svc, false);
            new DeviceSelectionVM(svc, false);
            new DeviceSelectionVM(svc, false);
            moreOptions(container, EventArgs.Empty);

            Assert.Equal(DradatiaState.PrinterNotFound, Assert.Single(requested));
        }

        [Fact]
        public void APrinterPickedFromTheListIsSelectedWithNoQueueAndOpensItsInstallScreen()
        {
            var requested = new List<DradatiaState>();
            var selected = new List<Tuple<IPrinterItem, IQueueItem>>();
            var printer = StandIn.Of<IPrinterItem>();
            var svc = StandIn.Of<IServices>(new Dictionary<string, object>
            {
                ["GetContentContainer"] = StandIn.Of<IContentContainer>(),
                ["Printers"] = StandIn.Of<IPrintersManager>(new Dictionary<string, object>
                {
                    ["GetPrinters"] = new ObservableCollection<IPrinterItem> { printer },
                    ["AddSelectedPrinter"] = (Action<IPrinterItem, IQueueItem>)((p, q) => selected.Add(Tuple.Create(p, q))),
                }),
                ["Discovery"] = StandIn.Of<IDiscoverySvc>(new Dictionary<string, object> { ["WasDiscoveryStarted"] = true }),
                ["StateManager"] = Recorder(requested),
            });

            new DeviceSelectionVM(svc, false).OnInstall(printer);

            Assert.Equal(Tuple.Create(printer, (IQueueItem)null), Assert.Single(selected));
            Assert.Equal(DradatiaState.AlreadyInstalled, Assert.Single(requested));
        }

        [Fact]
        public void PickingAModelByHandAddsItOfflineThenOpensDriverSelection()
        {
            var model = ModelServices.Create();
            var requested = new List<DradatiaState>();
            var added = new List<IPrinterModel>();
            IInstallationItem installation = null;
            var offlinePrinter = model.X100();
            model.Svc.StateManager = StandIn.Of<IStateManager>(new Dictionary<string, object>
            {
                ["GoToState"] = (Action<DradatiaState, bool, bool>)((state, resetState, resetInstance) => requested.Add(state)),
                ["set_InstallationItem"] = (Action<IInstallationItem>)(item => installation = item),
            });
            model.Svc.Printers = StandIn.Of<IPrintersManager>(new Dictionary<string, object>
            {
                ["AddOfflinePrinter"] = (Action<IPrinterModel>)(m => added.Add(m)),
                ["GetSelectedPrinter"] = offlinePrinter,
            });

            var vm = new ModelSelectionVM(model.Svc, true);
            var names = vm.Models.Select(m => m.Name).ToList();
            Assert.NotEmpty(names);
            Assert.Equal(names.OrderBy(n => n), names);

            var picked = vm.Models.First();
            vm.SelectPrinter(picked);

            Assert.Same(picked, Assert.Single(added));
            // Driver selection writes its choices into the installation item of the printer just added.
            Assert.Same(offlinePrinter, installation.PrinterItem);
            Assert.Equal(DradatiaState.DriverSelection, Assert.Single(requested));
        }

        [Fact]
        public void DeveloperModeSwitchAsksForTheOtherValueAndKeepsItWhenCancelled()
        {
            var asked = new List<bool>();
            bool? answer = null;
            var functions = StandIn.Of<IInstallFunctions>(new Dictionary<string, object>
            {
                ["GetDeveloperMode"] = false,
                ["SetDeveloperMode"] = (Func<bool, CancellationTokenSource, bool?>)((wanted, token) => { asked.Add(wanted); return answer; }),
            });
            var provider = StandIn.Of<IServiceProvider>(new Dictionary<string, object>
            {
                ["GetService"] = (Func<Type, object>)(type => type == typeof(IInstallFunctions) ? functions : null),
            });
            var svc = StandIn.Of<IServices>(new Dictionary<string, object>
            {
                ["EnsureDispatch"] = (Action<Action>)(a => a()),
            });
            var vm = new SideloadVM(provider, svc);
            vm.Refresh();
            var changed = new AutoResetEvent(false);
            vm.PropertyChanged += (s, e) => changed.Set();

            // Cancelled: no answer, the value stays.
            vm.HandleDevmodeClick();
            SpinWait.SpinUntil(() => asked.Count == 1, 5000);
            Assert.Equal(new[] { true }, asked);
            Assert.False(vm.DeveloperMode);

            answer = true;
            vm.HandleDevmodeClick();
            Assert.True(changed.WaitOne(5000));
            Assert.True(vm.DeveloperMode);
            Assert.Equal(new[] { true, true }, asked);
        }
    }
}
