using CommInterop;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for service containers
    /// </summary>
    public interface IServices
    {
        /// <summary>
        /// Container for all services; the UI uses these properties instead of resolving services
        /// itself.
        /// </summary>
        IOperatingSystem OperatingSystem { get; set; }
        IInstalledSoftwareSvc InstalledSoftware { get; set; }
        INetworkSvc Network { get; set; }

        IUserPreferenceSvc UserPreference { get; set; }

        /// <summary>
        /// Manages access to the Xml file used to drive the installation
        /// </summary>
        IManifestSvc Manifest { get; set; }

        /// <summary>
        /// Management system for getting the view state
        /// </summary>
        IEnvironmentSvc Env { get; set; }

        /// <summary>
        /// Manages the installation logic in the system.
        /// </summary>
        IInstallationSvc Installation { get; set; }

        /// <summary>
        /// Manages the driver selection service in the system.
        /// Abstraction for the installation services driver choosing capabilities
        /// </summary>
        IDriverSelectionSvc DriverSelection { get; set; }

        IQueue Queue { get; set; }

        IDiscoverySvc Discovery { get; set; }

        /// <summary>
        /// Manages access to status of the installed printers
        /// </summary>
        IStatusSvc Status { get; set; }
    
        /// <summary>
        /// Manages access to the telemetry used by SmartStart
        /// </summary>
        ITelemetry Telemetry { get; set; }

        /// <summary>
        /// Manages access to the state of view model - the current UI
        /// page being displayed in the system.
        /// </summary>
        IStateManager StateManager { get; }

        /// <summary>
        /// Manages access to the printer list.
        /// </summary>
        IPrintersManager Printers { get; }

        /// <summary>
        /// Manages access to the set of command line args used to start
        /// the application
        /// </summary>
        ICmdLineArgumentsHandler CmdArgs { get; }

        /// <summary>
        /// Gets access to the central content container.
        /// </summary>
        IContentContainer GetContentContainer();

        /// <summary>
        /// Must succeed before discovery or installation is started.
        /// </summary>
        bool Initialize();

        /// <summary>
        /// Restart the app
        /// </summary>
        void Restart(Dictionary<String,String> parms);

        /// <summary>
        /// Called around dialogs so the UI can block or unblock interaction.
        /// </summary>
        void OnLaunchDialog();

        void OnDismissDialog();

        /// <summary>
        /// Sent to the content container to decide whether the app closes.
        /// </summary>
        void OnCloseRequest();

        /// <summary>
        /// Begin the process of looking for printers
        /// </summary>
        void StartDiscovery();

        /// <summary>
        /// Looks to see if a new Xml file is available to load and if so loads it.
        /// </summary>
        IManifestResult PickManifest();

        /// <summary>
        /// Erases the discovered queue list and then does another discovery round to
        /// replace it with a new set.
        /// </summary>
        void RediscoverAll();

        /// <summary>
        /// Runs the action on the UI dispatcher and marshals it when called from another thread.
        /// </summary>
        void EnsureDispatch(Action a);

        /// <summary>
        /// WPF dispatcher of the UI thread.
        /// </summary>
        Dispatcher Dispatcher { get; }
    }
}
