using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using MeldeBex.Model;
using MeldeBex.View;

namespace MeldeBex
{
    /// <summary>
    /// The composition root: builds the service provider, reads the machine's OS, rights and
    /// architecture, then opens the main window.
    /// </summary>
    public partial class App : Application, IServiceController
    {
        public static OSTypes OSType { get; private set; } = OSTypes.Unsupported;

        public static bool IsAppRunningAsAdmin { get; private set; }

        public static Lazy<bool> isArm64 { get; private set; } = new Lazy<bool>(() => false);

        private static CancellationTokenSource _sideload;

        public IServiceProvider Svcs { get; set; }

        public ServiceCollection ServiceControl { get; } = new ServiceCollection();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Mouse.OverrideCursor = Cursors.Wait;

            ServiceLoader.AddModelServices(ServiceControl);
            // The screens that take IServices need the EUWManager, which the main window makes
            // when it is loaded, so the list is built the first time StateManager asks for it.
            ServiceControl.AddSingleton(sp => new List<IView>
            {
                new EulaUserControl(sp, ViewUtility.Svcs),
                new BlankUserControl(ViewUtility.Svcs),
                new DeviceSelectionUserControl(ViewUtility.Svcs),
                new ModelSelectionUserControl(ViewUtility.Svcs),
                new BeforeReadyUserControl(ViewUtility.Svcs),
                new ReadyToInstallUserControl(),
                new DriverSelectionWizardUserControl(),
                new StatusUserControl(),
                new PrinterNotFoundUserControl(),
                new InstallationCompleteUserControl(),
                new FailStateUserControl(),
                new SetupSmbScan(),
                new SideloadView(),
                new WaitingForStoreApp(),
            });
            Svcs = ServiceControl.BuildServiceProvider();

            var env = Svcs.GetService<IEnvironmentSvc>();
            OSType = env.GetCurrentOSType();
            IsAppRunningAsAdmin = env.IsAppRunningAsAdmin;
            isArm64 = new Lazy<bool>(env.IsArm64Device);
            MapColors();

            new MainWindow(Svcs).Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _sideload?.Cancel();
            base.OnExit(e);
        }

        /// <summary>
        /// In high contrast the main brushes follow the system's window colours.
        /// </summary>
        public static void MapColors()
        {
            bool high = SystemParameters.HighContrast;
            Current.Resources["MainBackgroundColor"] = high ? SystemColors.WindowBrush : Brushes.White;
            Current.Resources["MainForegroundColor"] = high ? SystemColors.WindowTextBrush : Brushes.Black;
        }

        /// <summary>
        /// Starts this program again elevated, with the given switches or, when null, with this
        /// process's own, then ends this process. If the user refuses elevation, this process goes on.
        /// </summary>
        public static void RunAsAdmin(string args)
        {
            args = args ?? string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            try
            {
                Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, args)
                {
                    UseShellExecute = true,
                    Verb = "runas",
                });
            }
            catch (Win32Exception)
            {
                return;
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Keeps the running sideload's cancel source, so leaving the program stops it.
        /// </summary>
        public static void SideloadCanceller(CancellationTokenSource canceller)
        {
            _sideload = canceller;
        }
    }
}
