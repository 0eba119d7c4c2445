/*
 * Builds the model's services from an IServiceProvider and a parameter dictionary, and stores each
 * one both on the IServices passed in and on itself. AddModelServices must have been applied to
 * the service collection first, because CreateServices takes the log, the environment service and
 * the install functions from the provider. CreateServices works in a fixed order: the
 * operating-system service and Env come first, because the version check and several later
 * constructors use them, and many services receive the passed IServices so they can reach the ones
 * already stored on it. For the keys env, network, software, install, discovery and queues, a
 * parameter of true makes the test listener's object take the place of a new one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace MeldeBex.Model
{
    /// <summary>
    /// Builds every service and copies each one both onto the given IServices and onto its own
    /// properties, so callers can use either object; its own control methods do nothing or throw
    /// NotSupportedException, and EnsureDispatch runs the action on the calling thread.
    /// </summary>
    public class ServiceLoader : IServiceLoader, IServices
    {
        // our pointer to our content
        private IContentContainer _container;
        /// <summary>
        /// The IServices given to CreateServices; every service built there is also assigned onto
        /// it.
        /// </summary>
        private IServices _svc;
        private ILogEvent log;

        public ServiceLoader()
        {
        }

        /// <summary>
        /// Registers what the services take from the IServiceProvider: the log, the one environment
        /// service of the program, and the install functions.
        /// </summary>
        public static IServiceCollection AddModelServices(IServiceCollection services)
        {
            services.AddSingleton<ILogEvent, LoggingSvc>();
            // The factory hands the provider itself to EnvironmentInfo, so the environment service
            // can resolve its own dependencies.
            services.AddSingleton<IEnvironmentSvc>(sp => new EnvironmentInfo(sp));
            services.AddSingleton<IInstallFunctions, InstallFunctions>();
            return services;
        }
        public void CreateServices(

            //cmdArgs is currently only CmdLine arguments, but could expand
            //parms include both actual parms and tests
            IServices svc, IContentContainer container, ICmdLineArgumentsHandler cmdArgs, Dictionary<string, object> parms,
            IServiceProvider serviceProvider, ITestListener testListener)
        {
            _svc = svc;
            _container = container;

            log = serviceProvider.GetService(typeof(ILogEvent)) as ILogEvent;
            OperatingSystem = _svc.OperatingSystem = new OperatingSystemSvc(serviceProvider);

            // Because ?? binds tighter than ?:, the fallback to a new EnvironmentInfo applies only
            // outside test mode, and only when the provider returns no IEnvironmentSvc.
            Env = IsTest(parms, "env") ? testListener.Env : serviceProvider.GetService(typeof(IEnvironmentSvc)) as IEnvironmentSvc ?? new EnvironmentInfo(serviceProvider);
            _svc.Env = Env;
            // Hands the chosen environment back to the listener, so it also sees the real one in
            // non-test runs. A null listener is tolerated here, but the test branches dereference
            // it.
            if (testListener != null)
            {
                testListener.Env = Env;
            }
            // Env must already be set for this check. When the command line demands V4 only but
            // the environment needs V3, the process ends with exit code 1 and no further services
            // are created.
            if (cmdArgs.OnlyV4 && Env.RequiresV3())
            {
                log.LogEvent("V3 is required but V4 is demanded...giving up", false);
                Environment.Exit(1);
            }
            // Shared by InstalledSoftwareSvc and StatusSvc below, so both use the same instance
            // the provider returns.
            var installFunctions = serviceProvider.GetService(typeof(IInstallFunctions)) as IInstallFunctions;

            Network = _svc.Network = IsTest(parms, "network") ? testListener.Network : new NetworkSvc(serviceProvider, OperatingSystem);
            Manifest = _svc.Manifest = new ManifestSvc(serviceProvider, svc);
            InstalledSoftware = _svc.InstalledSoftware = IsTest(parms, "software") ? testListener.Software : new InstalledSoftwareSvc(serviceProvider, svc, installFunctions);
            UserPreference = _svc.UserPreference = new UserPreferenceSvc(OperatingSystem);
            Installation = _svc.Installation = IsTest(parms, "install") ? testListener.Installation : new InstallationSvc(serviceProvider, svc);
            Discovery = _svc.Discovery = IsTest(parms, "discovery") ? testListener.Discovery : new DiscoverySvc(serviceProvider, svc);
            DriverSelection = _svc.DriverSelection = new DriverSelectionSvc(serviceProvider, svc);
            Queue = _svc.Queue = IsTest(parms, "queues") ? testListener.Queue : new QueueSvc(serviceProvider, svc);
            // StatusSvc reads svc.OperatingSystem in its constructor, which works because that
            // property was assigned at the start of this method.
            Status = _svc.Status = new StatusSvc(serviceProvider, svc, installFunctions);

            // Telemetry receives the product name from the operating-system service created first.
            Telemetry = _svc.Telemetry = new TelemetrySvc(serviceProvider, OperatingSystem.PRODUCT_NAME);

        }
        /// <summary>
        /// A value counts only if its text is "true" in any letter case, so both a bool true and
        /// the string "TRUE" select the test object. A missing key selects the real service.
        /// </summary>
        private static bool IsTest(Dictionary<string, object> dict, string key)
        {
            return (dict.TryGetValue(key, out var value) && value.ToString().ToLower() == "true"); 
        }
        public IContentContainer GetContentContainer()
        {
            return _container;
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
        public IStateManager StateManager { get; set; }
        public IPrintersManager Printers { get; set; }
        public ICmdLineArgumentsHandler CmdArgs { get; set; }
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// There is nothing to prepare here, so it always reports success.
        /// </summary>
        public bool Initialize()
        {
            return true;
        }

        public void OnCloseRequest()
        {
        }

        public void OnDismissDialog()
        {
        }

        public void OnLaunchDialog()
        {
        }

        public void Restart(Dictionary<string, string> parms)
        {
        }

        public void StartDiscovery()
        {
        }

        public IManifestResult PickManifest()
        {
            throw new NotSupportedException();
        }

        public void RediscoverAll()
        {
            throw new NotSupportedException();
        }

        public void EnsureDispatch(Action a)
        {
            a();
        }
    }
}
