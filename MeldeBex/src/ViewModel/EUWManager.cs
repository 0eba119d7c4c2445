using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using MeldeBex.Model;
using MeldeBex.View;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// The IServices the screens share: the services ServiceLoader builds, the command line, the
    /// printer list and the StateManager, and the answers to the main window's requests.
    /// </summary>
    public class EUWManager : IServices
    {
        private readonly IServiceProvider _sp;
        private readonly IContentContainer _container;
        private readonly ILogEvent log;

        /// <summary>
        /// Set while a printer search runs from the printer-not-found screen.
        /// </summary>
        public static bool InDiscovery { get; set; }

        public EUWManager(IServiceProvider sp, IContentContainer container, Dispatcher dispatcher)
        {
            _sp = sp;
            _container = container;
            Dispatcher = dispatcher;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
            CmdArgs = new CmdLineArgumentsHandler(Environment.GetCommandLineArgs());
        }

        public IOperatingSystem OperatingSystem { get; set; }
        public IInstalledSoftwareSvc InstalledSoftware { get; set; }
        public INetworkSvc Network { get; set; }
        public IUserPreferenceSvc UserPreference { get; set; }
        public IManifestSvc Manifest { get; set; }
        public IEnvironmentSvc Env { get; set; }
        public IInstallationSvc Installation { get; set; }
        public IDriverSelectionSvc DriverSelection { get; set; }
        public IQueue Queue { get; set; }
        public IDiscoverySvc Discovery { get; set; }
        public IStatusSvc Status { get; set; }
        public ITelemetry Telemetry { get; set; }
        public IStateManager StateManager { get; private set; }
        public IPrintersManager Printers { get; private set; }
        public ICmdLineArgumentsHandler CmdArgs { get; private set; }
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Set by MainProcessing when the manifest names a newer program: the prompt that tells the
        /// user before the program closes, with the newer program's download page as its link.
        /// </summary>
        public IPromptDialogData NewVersionPrompt { get; private set; }

        /// <summary>
        /// The order matters: the services read the command line, the printer list hears the
        /// services' discovery events, and the first screen reads all of them.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                CmdArgs.ParseCommandLineArgs();
                new ServiceLoader().CreateServices(this, _container, CmdArgs, new Dictionary<string, object>(), _sp, null);
                Printers = new PrintersManager(_sp, this);
                Queue.QueueDiscovered += (s, e) => Printers.AddDiscoveredPrinter(e.PrinterItem);
                Discovery.PrinterDiscovered += (s, e) => Printers.AddDiscoveredPrinter(e.PrinterItem);
                StateManager = new StateManager(_sp, this, _container);
                StateManager.Initialize();
                return true;
            }
            catch (Exception ex)
            {
                ExDisp(ex, "Initialize");
                return false;
            }
        }

        /// <summary>
        /// Loads the printer manifest, from the network unless a local copy is set, then starts the
        /// searches, which need it to know the models; false ends the program.
        /// </summary>
        public bool MainProcessing()
        {
            var result = Manifest.InitializePrinterDefinitions(Network);
            log?.LogEvent($"Manifest {Manifest.ManifestSource}: {result.Result}");
            if (result.Result != ManifestSuccess.Success && result.Result != ManifestSuccess.SuccessMissingThemeFile
                && result.Result != ManifestSuccess.OlderSoftwareAvailable)
            {
                if (result.Result == ManifestSuccess.NewSoftwareAvailable)
                {
                    NewVersionPrompt = new PromptDialogData
                    {
                        IsTwoButton = false,
                        HeaderText = TextResources.TextResources.IDS_NEW_VERSION_AVAILABLE,
                        BodyText = string.Format(TextResources.TextResources.IDS_WE_RECOMMEND_INSTALLING_NEW, Manifest.Xml.Root.Element("CurrentSmartStartVersion")?.Value),
                        Button2Text = TextResources.TextResources.IDS_CLOSE,
                        HyperlinkText = Manifest.SmartStartDownloadUrl,
                    };
                }
                return false;
            }
            StartDiscovery();
            return true;
        }

        /// <summary>
        /// MainProcessing has finished its download when it returns, so nothing is left running.
        /// </summary>
        public void StopAccessInternetCheck()
        {
        }

        public IContentContainer GetContentContainer()
        {
            return _container;
        }

        /// <summary>
        /// Nothing in the program restarts it; the relaunch it needs goes through App.RunAsAdmin.
        /// </summary>
        public void Restart(Dictionary<string, string> parms)
        {
            throw new NotSupportedException();
        }

        public void OnLaunchDialog()
        {
            EnsureDispatch(() => SetEnabled(false));
        }

        public void OnDismissDialog()
        {
            EnsureDispatch(() => SetEnabled(true));
        }

        private void SetEnabled(bool enabled)
        {
            if (_container is UIElement element)
            {
                element.IsEnabled = enabled;
            }
        }

        public void OnCloseRequest()
        {
            _container.ProcessCloseRequest();
        }

        /// <summary>
        /// Closing is refused while an installation screen is working.
        /// </summary>
        public bool OkToShutdown()
        {
            switch (StateManager?.GetCurrentState())
            {
                case DradatiaState.StatusInstall:
                case DradatiaState.QuickInstallStatus:
                case DradatiaState.UpdateQueues:
                case DradatiaState.InstallScanStatus:
                case DradatiaState.CustomSetupStatus:
                case DradatiaState.ManualInstall:
                case DradatiaState.TargetedStatus:
                case DradatiaState.NGPInstallSolution:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Stops the searches and sends what telemetry is pending.
        /// </summary>
        public void ProcessShutdownRequest()
        {
            Discovery?.Cancel();
            Queue?.Cancel();
            Telemetry?.Flush();
        }

        /// <summary>
        /// Asked while an installation runs: the user may leave it unfinished or stay.
        /// </summary>
        public void ProcessCloseRequest()
        {
            var prompt = new PromptDialog(new PromptDialogData
            {
                IsTwoButton = true,
                HeaderText = TextResources.TextResources.IDS_INSTALL_INCOMPLETE,
                BodyText = TextResources.TextResources.IDS_INSTALLING_PRINTER_2,
                Button1Text = TextResources.TextResources.IDS_CLOSE,
                Button2Text = TextResources.TextResources.IDS_CONTINUE,
            })
            { Owner = Application.Current.MainWindow };
            if (prompt.ShowDialog() == true)
            {
                ProcessShutdownRequest();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Shows the manifest picker and loads the manifest chosen; Abort when none is chosen.
        /// </summary>
        public IManifestResult PickManifest()
        {
            var picker = new ManifestPicker(this) { Owner = Application.Current.MainWindow };
            OnLaunchDialog();
            var chosen = picker.ShowDialog() == true ? picker.SelectedManifest : null;
            OnDismissDialog();
            if (chosen == null)
            {
                return new ManifestSvc.ManifestResult { Result = ManifestSuccess.Abort };
            }
            var result = chosen.Xml != null ? Manifest.InitializeFromXml(chosen.Xml) : Manifest.InitializeFromFile(chosen.Location);
            Manifest.ManifestSource = chosen.Location;
            return result;
        }

        /// <summary>
        /// Empties the printer list, searches again and shows the list, once the licence is accepted.
        /// </summary>
        public void RediscoverAll()
        {
            Printers.ClearAllPrinters();
            Discovery.Reset();
            StartDiscovery();
            if (StateManager.GetCurrentState() != DradatiaState.Eula)
                EnsureDispatch(() => StateManager.GoToState(DradatiaState.DeviceSelectionScanning));
        }

        /// <summary>
        /// Reads the installed queues and starts the printer search, each on its own thread.
        /// </summary>
        public void StartDiscovery()
        {
            Queue.Initialize();
            Discovery.Initialize(new System.Threading.AutoResetEvent(false));
        }

        public void EnsureDispatch(Action a)
        {
            if (Dispatcher.CheckAccess())
            {
                a();
            }
            else
            {
                // The Delegate overload is also the one Mono's WindowsBase has.
                Dispatcher.Invoke((Delegate)a);
            }
        }

        public void OnAbout()
        {
            var about = new PromptDialog(new PromptDialogData
            {
                IsTwoButton = false,
                HeaderText = TextResources.TextResources.IDS_OBREFEN_PRINTER_INSTALLER,
                BodyText = OperatingSystem.AboutVersion,
                Button2Text = TextResources.TextResources.IDS_CLOSE,
            })
            { Owner = Application.Current.MainWindow };
            OnLaunchDialog();
            about.ShowDialog();
            OnDismissDialog();
        }

        /// <summary>
        /// Logs an exception that reached the window and tells the user.
        /// </summary>
        public static void ExDisp(Exception ex, string where)
        {
            ViewUtility.Logger?.LogEvent($"{where}: {ex}", true);
            MessageBox.Show(ex.Message, TextResources.TextResources.IDS_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
