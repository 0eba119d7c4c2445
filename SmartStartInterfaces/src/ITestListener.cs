/*
 * Supplies a service order, names to simulate, a ready flag and discovery, network, queue,
 * manifest, installation, environment and software services, plus load, start, dispose and
 * shutdown calls.
 */
using System.Collections.Generic;

namespace SmartStartInterfaces
{
    public interface ITestListener
    {
        IEnumerable<string> ServiceOrder { get; }
        IEnumerable<string> Simulate { get; }
        bool Ready { get; }
        void Load();
        void Start();
        IDiscoverySvc Discovery { get; }
        INetworkSvc Network { get; }
        IQueue Queue { get; }
        IManifestSvc Manifest { get; }
        IInstallationSvc Installation { get; }
        IEnvironmentSvc Env { get; set; }
        IInstalledSoftwareSvc Software { get; set; }
        void Dispose();
        void Shutdown();
    }
}
