using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using MeldeBex.ViewModel;
using SmartStartInterfaces;
using Xunit;

namespace MeldeBex.Tests
{
    /// <summary>
    /// Rules the screens rest on, through the screens' view models that load without WPF and the
    /// program's own EUWManager and printer list. The status and store-app view models hold WPF
    /// values (Visibility), so they do not load under Mono and have no test here; the
    /// driver-selection view models load, but their constructor builds such values.
    /// </summary>
    public class ScreenTests
    {
        [Fact]
        public void PickingAModelByHandListsItOfflineAndSelectedThenOpensDriverSelection()
        {
            var model = ModelServices.Create();
            var svc = AppPrintersTests.Manager(model);
            var requested = new List<DradatiaState>();
            IInstallationItem installation = null;
            typeof(EUWManager).GetProperty("Printers").SetValue(svc, new PrintersManager(model.Provider, svc));
            // Initialize makes the StateManager, which needs WPF: a stand-in records what is asked of it.
            typeof(EUWManager).GetProperty("StateManager").SetValue(svc, StandIn.Of<IStateManager>(new Dictionary<string, object>
            {
                ["GoToState"] = (Action<DradatiaState, bool, bool>)((state, resetState, resetInstance) => requested.Add(state)),
                ["set_InstallationItem"] = (Action<IInstallationItem>)(item => installation = item),
            }));

            var vm = new ModelSelectionVM(svc, true);
            var picked = vm.Models.First();
            vm.SelectPrinter(picked);

            var offline = Assert.Single(svc.Printers.GetPrinters());
            Assert.True(offline.Offline);
            Assert.Equal(picked.Name, offline.ModelName);
            // Driver selection writes its choices into the installation item of the printer just added.
            Assert.Same(offline, installation.PrinterItem);
            Assert.Equal(DradatiaState.DriverSelection, Assert.Single(requested));
        }

        [Fact]
        public void APrinterRecommendingType3IsOfferedType3WithoutPassthroughWhenPassthroughIsNotRecommended()
        {
            var model = ModelServices.Create();
            model.Svc.Manifest.InitializeFromXml(XDocument.Parse(File.ReadAllText(ModelServices.SampleManifest)
                .Replace("<RecommendedPlatform>V4</RecommendedPlatform>", "<RecommendedPlatform>V3</RecommendedPlatform>")));
            var svc = AppPrintersTests.Manager(model);
            var printer = model.X100();
            // The selector's base builds WizardViewData, whose WPF values Mono cannot load: the rule
            // runs on an instance without its constructor, holding what the constructor sets.
            var vm = (TypeSelectorVM)FormatterServices.GetUninitializedObject(typeof(TypeSelectorVM));
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(DriverAttributeSelectorBaseVM).GetField("_svc", flags).SetValue(vm, svc);
            typeof(DriverAttributeSelectorBaseVM).GetField("_activeInstallation", flags).SetValue(vm, svc.Installation.InitializeInstallationItem(printer));

            typeof(TypeSelectorVM).GetMethod("SetCurrentScreen", flags).Invoke(vm, null);

            Assert.Equal(PlatformVersion.V3, printer.RecommendedPlatformVersion);
            Assert.Equal(DriverAttributeSelectorBaseVM.AttributeScreen.OS_V3, typeof(DriverAttributeSelectorBaseVM).GetField("_currentScreen", flags).GetValue(vm));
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
