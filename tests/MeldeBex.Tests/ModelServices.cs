// Test helper: joins MeldeBexModel's services the way the program does (ServiceLoader over a DI provider
// filled by ServiceLoader.AddModelServices). Only the services that need Windows (environment,
// installed-software inventory, and where a test says so the discovery sweep) are replaced, through
// ServiceLoader's test switches and an ITestListener, by stand-ins made with StandIn.Of.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MeldeBex.Model;
using Microsoft.Extensions.DependencyInjection;
using SmartStartInterfaces;

namespace MeldeBex.Tests
{
    internal sealed class ModelServices
    {
        public ServiceLoader Svc { get; private set; }
        public IServiceProvider Provider { get; private set; }

        public static string SampleManifest
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "MeldeBex.sln")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs", "manifest", "DRADATIAManifest.xml");
            }
        }

        /// <summary>A Windows 10 machine, x64 or x86 as this one is, not ARM64.</summary>
        public static IEnvironmentSvc Windows10(bool requiresV3 = false)
        {
            return StandIn.Of<IEnvironmentSvc>(new Dictionary<string, object>
            {
                ["GetCurrentOSType"] = OSTypes.Windows10,
                ["GetCurrentOSBuild"] = "19045",
                ["RequiresV3"] = requiresV3,
            });
        }

        public static ModelServices Create(IEnvironmentSvc env = null, bool standInDiscovery = false, bool loadManifest = true)
        {
            env = env ?? Windows10();
            var services = new ServiceCollection();
            ServiceLoader.AddModelServices(services);
            services.AddSingleton(env);
            var provider = services.BuildServiceProvider();

            var listener = StandIn.Of<ITestListener>(new Dictionary<string, object>
            {
                ["Env"] = env,
                ["Software"] = StandIn.Of<IInstalledSoftwareSvc>(new Dictionary<string, object>
                {
                    ["GetInstalledObrefenIPPPrintQueueProperties"] = new Dictionary<string, Tuple<string, string>>()
                }),
                ["Discovery"] = StandIn.Of<IDiscoverySvc>(),
            });
            var parms = new Dictionary<string, object> { ["env"] = "true", ["software"] = "true", ["discovery"] = standInDiscovery ? "true" : "false" };
            var cmdArgs = StandIn.Of<ICmdLineArgumentsHandler>();
            var loader = new ServiceLoader { CmdArgs = cmdArgs };
            loader.CreateServices(loader, null, cmdArgs, parms, provider, listener);
            if (loadManifest)
                loader.Manifest.InitializeFromFile(SampleManifest);
            return new ModelServices { Svc = loader, Provider = provider };
        }

        public PrinterItem X100(string ip = "127.0.0.1")
        {
            var printer = new PrinterItem(Provider, Svc, DiscoveryTypes.DT_SNMPBroadcast, ip, "SN-1", "1.3.6.1.4.1.253.8.62.1.1");
            printer.SetModelInfo(Svc.Manifest.GetModelDefinitionByModelName("Obrefen X100"));
            return printer;
        }
    }

    /// <summary>
    /// Stand-in for any interface: members answer the value given under their name (a delegate is
    /// called with the arguments), else the type's default; setters are ignored.
    /// </summary>
    internal sealed class StandIn : RealProxy
    {
        private readonly Dictionary<string, object> _values;

        private StandIn(Type type, Dictionary<string, object> values) : base(type)
        {
            _values = values;
        }

        public static T Of<T>(Dictionary<string, object> values = null)
        {
            return (T)new StandIn(typeof(T), values ?? new Dictionary<string, object>()).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            string name = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
            object value = null;
            if (_values.TryGetValue(name, out object given))
                value = given is Delegate d ? d.DynamicInvoke(call.Args) : given;
            else if (method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                value = Activator.CreateInstance(method.ReturnType);
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
