/*
 * Builds one Application Insights client per instance and sends named events through it, each
 * tagged with hashed device, user and host identifiers and with details about the Windows
 * installation. The constructor does all the setup once. It loads the embedded XML configuration,
 * picks the instrumentation key from an environment variable, reads WMI and the domain-join state
 * to build the identifying strings, hashes them, starts a session GUID and detects the OS.
 * TrackEvent then checks the optional Context XML to decide whether an event goes out, fills the
 * client context and standard properties (overrides win over detected values) and sends it. Flush
 * pushes out buffered items. GetCurrentOS also sets the static buildNumber that TrackEvent
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.ApplicationInsights.Channel;
using System.Xml.XPath;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Management;
using System.Management.Automation;
using System.Collections.ObjectModel;

namespace Obrefen.Telemetry
{
    /// <summary>
    /// Each instance computes its identifiers once, in the constructor. PRODUCT_NAME and
    /// buildNumber are static, so every instance shares them.
    /// </summary>
    public class Telemetry
    {
        /// <summary>
        /// GetInstrumentationKey returns this key unless xTelemetryMode selects test or dev.
        /// </summary>
        public const string ProductionTelemetryKey = "<production-instrumentation-key>";
        public const string TestTelemetryKey = "<test-instrumentation-key>";
        public const string DevelopmentTelemetryKey = "<development-instrumentation-key>";

        /// <summary>
        /// NetGetJoinInformation returns this on success. Any other code leaves joinedDomainName
        /// empty.
        /// </summary>
        private const int ErrorSuccess = 0;

        /// <summary>
        /// Built in the constructor. The Context setter and TrackEvent change its key and context
        /// in place.
        /// </summary>
        TelemetryClient tc;
        /// <summary>
        /// Hashed device identifier in GUID text form, or "unhashed" if building it threw. It is
        /// sent as both Device.Id and the device_Id property.
        /// </summary>
        public string InstallationID { get; set; }
        /// <summary>
        /// Hashed user-on-machine identifier, or "unhashed"; TrackEvent sends it as User.Id.
        /// </summary>
        public string OperatorId { get; set; }
        /// <summary>
        /// Mirrors the key currently set on tc; it is recomputed whenever Context is assigned.
        /// </summary>
        public string InstrumentationKey { get; private set; }
        /// <summary>
        /// A fresh GUID per instance, so two instances in one process report separate sessions.
        /// </summary>
        public string SessionID { get; set; }
        public static string PRODUCT_NAME { get => _productName; set => _productName = value; }

        /// <summary>
        /// Each override, when non-null, replaces the detected value in TrackEvent; null keeps
        /// detection.
        /// </summary>
        public string OperatingSystemOverride { get; set; }
        public string OperatingSystemBuildOverride { get; set; }
        public string OperatingSystemVersionOverride { get; set; }

        /// <summary>
        /// One value feeds both ClientAppLang and ClientOSLang.
        /// </summary>
        public string OperatingSystemLangOverride { get; set; }

        /// <summary>
        /// ARM64 detection in TrackEvent takes precedence over this override.
        /// </summary>
        public string ArchOverride { get; set; }

        public string OperatingSystemPlaceOverride { get; set; }

        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
        /// <summary>
        /// Plain-text trace from the constructor: join status, chosen fqdn, the raw fields before
        /// hashing, and the hashes.
        /// </summary>
        public string DebugInfo { get; private set; }
        /// <summary>
        /// XML whose Telemetry/event elements decide which events TrackEvent sends. Assigning it
        /// also re-reads xTelemetryMode and pushes the resulting key onto tc, so a changed
        /// environment variable takes effect here.
        /// </summary>
        public XElement Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
                tc.InstrumentationKey = GetInstrumentationKey();
                InstrumentationKey = tc.InstrumentationKey;
            }
        }
        /// <summary>
        /// When false, every event also carries the raw computer, user and domain names.
        /// </summary>
        public bool Production { get; set; } = true;

        /// <summary>
        /// Scales InstallationInt into the range 0 to 1: 0 maps to 0 and 0xFFFFFFFF maps to exactly
        /// 1.
        /// </summary>
        private double denominator = 1.0 / UInt32.MaxValue;

        /// <summary>
        /// The last 8 hex digits of InstallationID, stable per device, so ratio sampling gives the
        /// same answer for a device on every run.
        /// </summary>
        private uint InstallationInt;

        private XElement _context;

        private static string _productName;

        /// <summary>
        /// Raw values captured in the constructor; they are sent only when Production is false.
        /// </summary>
        private string DebugUserName;
        private string DebugComputerName;
        private string DebugUserDomainName;
        /// <summary>
        /// Fixed at construction; TrackEvent uses it unless OperatingSystemOverride is set.
        /// </summary>
        private readonly string os;

        /// <summary>
        /// Client configuration. Two adaptive sampling processors each allow 5 items per second:
        /// the first samples everything except events, the second only events.
        /// </summary>
        private readonly string xml = @"
<ApplicationInsights xmlns='http://schemas.microsoft.com/ApplicationInsights/2013/Settings'>
	<TelemetryInitializers>
		<Add Type = 'Microsoft.ApplicationInsights.DependencyCollector.HttpDependenciesParsingTelemetryInitializer, Microsoft.AI.DependencyCollector' />

        <Add Type='Microsoft.ApplicationInsights.WindowsServer.AzureRoleEnvironmentTelemetryInitializer, Microsoft.AI.WindowsServer' />
		<Add Type = 'Microsoft.ApplicationInsights.WindowsServer.AzureWebAppRoleEnvironmentTelemetryInitializer, Microsoft.AI.WindowsServer' />

        <Add Type='Microsoft.ApplicationInsights.WindowsServer.BuildInfoConfigComponentVersionTelemetryInitializer, Microsoft.AI.WindowsServer' />
	</TelemetryInitializers>
	<TelemetryModules>
		<Add Type = 'Microsoft.ApplicationInsights.DependencyCollector.DependencyTrackingTelemetryModule, Microsoft.AI.DependencyCollector' >
            <ExcludeComponentCorrelationHttpHeadersOnDomains >
				<Add>core.windows.net</Add>
				<Add>core.chinacloudapi.cn</Add>
				<Add>core.cloudapi.de</Add>
				<Add>core.usgovcloudapi.net</Add>
				<Add>localhost</Add>
				<Add>127.0.0.1</Add>
			</ExcludeComponentCorrelationHttpHeadersOnDomains>
			<IncludeDiagnosticSourceActivities>
				<Add>Microsoft.Azure.EventHubs</Add>
				<Add>Microsoft.Azure.ServiceBus</Add>
			</IncludeDiagnosticSourceActivities>
		</Add>
        <Add Type= 'Microsoft.ApplicationInsights.WindowsServer.AppServicesHeartbeatTelemetryModule, Microsoft.AI.WindowsServer' />

        <Add Type= 'Microsoft.ApplicationInsights.WindowsServer.AzureInstanceMetadataTelemetryModule, Microsoft.AI.WindowsServer' >

		</Add>
		<Add Type = 'Microsoft.ApplicationInsights.WindowsServer.DeveloperModeWithDebuggerAttachedTelemetryModule, Microsoft.AI.WindowsServer' />

        <Add Type= 'Microsoft.ApplicationInsights.WindowsServer.UnhandledExceptionTelemetryModule, Microsoft.AI.WindowsServer' />

        <Add Type= 'Microsoft.ApplicationInsights.WindowsServer.UnobservedExceptionTelemetryModule, Microsoft.AI.WindowsServer' >
        </Add >

    </TelemetryModules >

    <ApplicationIdProvider Type= 'Microsoft.ApplicationInsights.Extensibility.Implementation.ApplicationId.ApplicationInsightsApplicationIdProvider, Microsoft.ApplicationInsights' />

    <TelemetryProcessors >

        <Add Type= 'Microsoft.ApplicationInsights.Extensibility.AutocollectedMetricsExtractor, Microsoft.ApplicationInsights' />

        <Add Type= 'Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel.AdaptiveSamplingTelemetryProcessor, Microsoft.AI.ServerTelemetryChannel' >

            <MaxTelemetryItemsPerSecond > 5 </MaxTelemetryItemsPerSecond >

            <ExcludedTypes > Event </ExcludedTypes >

        </Add >

        <Add Type= 'Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel.AdaptiveSamplingTelemetryProcessor, Microsoft.AI.ServerTelemetryChannel' >

            <MaxTelemetryItemsPerSecond > 5 </MaxTelemetryItemsPerSecond >

            <IncludedTypes > Event </IncludedTypes >

        </Add >

    </TelemetryProcessors >

    <TelemetryChannel Type= 'Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel.ServerTelemetryChannel, Microsoft.AI.ServerTelemetryChannel' />
</ApplicationInsights >
";
        /// <summary>
        /// The steps run in order: the key is chosen before the client is built, and the hashes
        /// need the WMI values and fqdnEnvDomain first. Because it calls WMI and Netapi32, this
        /// constructor depends on Windows.
        /// </summary>
        public Telemetry()
        {
            

            // The XML carries no key, so it is assigned to config afterwards, before the client is
            // created from it.
            TelemetryConfiguration config = TelemetryConfiguration.CreateFromConfiguration(xml);
            InstrumentationKey = GetInstrumentationKey();
            config.InstrumentationKey = InstrumentationKey;
            tc = new TelemetryClient(config);

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UUID, IdentifyingNumber FROM Win32_ComputerSystemProduct");
            using ManagementObjectCollection collection = searcher.Get();
            // Only the first row the WMI query returns is used.
            ManagementObject currentValue = null;
            foreach (var obj in collection)
            {
                currentValue = (ManagementObject)obj;
                break;
            }
            var uuid = currentValue["UUID"];
            var serialNumber = currentValue["IdentifyingNumber"];

            // Stays empty unless the call succeeds and reports a domain or workgroup.
            string joinedDomainName = "";

            // NetGetJoinInformation allocates this buffer; the finally block releases it with
            // NetApiBufferFree even if reading it throws.
            IntPtr domain = IntPtr.Zero;
            NetJoinStatus status = NetJoinStatus.NetSetupUnknownStatus;

            var debugString = new StringBuilder();

            try
            {
                // A null server name asks about the local computer.
                int statusType = NetGetJoinInformation(null, out domain, out status);
                debugString.Append(string.Format("statusType={0}.  ", statusType));

                if (statusType == ErrorSuccess)
                {
                    if (status == NetJoinStatus.NetSetupDomainName ||
                        status == NetJoinStatus.NetSetupWorkgroupName)
                    {
                        joinedDomainName = Marshal.PtrToStringAuto(domain);
                        debugString.Append("group=" + joinedDomainName + ".  ");
                    }
                }
            }
            finally
            {
                if (domain != IntPtr.Zero)
                {
                    NetApiBufferFree(domain);
                }
            }

            // fqdnEnvDomain is host.userdomain.dnsdomain. For example, host PC1 with user domain
            // PC1 and no DNS domain gives "PC1.PC1.".
            var hostname = Dns.GetHostName();
            DebugComputerName = hostname;
            StringBuilder sb = new StringBuilder(hostname);
            sb.Append(".");
            sb.Append(System.Environment.UserDomainName);
            sb.Append(".");
            sb.Append(IPGlobalProperties.GetIPGlobalProperties()
                                .DomainName);
            String fqdnEnvDomain = sb.ToString();

            string fqdn;

            // The fqdn chosen here only goes into DebugInfo. Both hashes use fqdnEnvDomain
            // whatever the join status.
            if (status == NetJoinStatus.NetSetupDomainName)
            {
                fqdn = fqdnEnvDomain;
                DebugUserDomainName = System.Environment.UserDomainName;

            }
            else if (status == NetJoinStatus.NetSetupWorkgroupName)
            {
                StringBuilder sbgroup = new StringBuilder(hostname);
                sbgroup.Append(".");
                sbgroup.Append(joinedDomainName);
                DebugUserDomainName = joinedDomainName;
                fqdn = sbgroup.ToString();

            }
            else
            {
                fqdn = hostname;
                DebugUserDomainName = "";
            }

            debugString.AppendLine("fqdn=" + fqdn + ".  ");

            try
            {

                // The fields are lower-cased before hashing so that case differences in names do
                // not change the ID.
                var deviceHashBase = string.Format("{0} : {1} : {2}", uuid, serialNumber, fqdnEnvDomain).ToLowerInvariant();
                debugString.AppendLine("device_Id fields:" + deviceHashBase);
                var hashedId = SHA256Hash(deviceHashBase);
                debugString.AppendLine("hashed device_Id:" + hashedId);
                InstallationID = hashedId;
                // The GUID text ends in 12 hex digits, and the last 8 are parsed base 16. For
                // example, "...-0123456789ab" gives 0x456789AB. If SHA256Hash returned "",
                // Substring throws and the catch below takes over.
                InstallationInt = Convert.ToUInt32(InstallationID.Substring(InstallationID.Length - 8), 16);

                // The user name is combined with fqdnEnvDomain, so the same account on two
                // machines gets different OperatorIds.
                var userHashBase = (System.Environment.UserName + " : " + fqdnEnvDomain).ToLowerInvariant();
                debugString.AppendLine("user_Id fields:" + userHashBase);
                DebugUserName = Environment.UserName;
                hashedId = SHA256Hash(userHashBase);
                debugString.AppendLine("hashed user_Id:" + hashedId);
                OperatorId = hashedId;
            }
            catch (Exception)
            {
                // Any failure in the block sets both IDs to "unhashed". InstallationInt becomes 0,
                // so every ratio of 0 or more passes the sampling check.
                InstallationID = "unhashed";
                InstallationInt = 0;
                OperatorId = "unhashed";
            }

            SessionID = Guid.NewGuid().ToString();

            // Also sets the static buildNumber as a side effect.
            os = GetCurrentOS();
            DebugInfo = debugString.ToString();
        }

        /// <summary>
        /// Reads a value from the telemetry subkey under SOFTWARE in the 64-bit view of the hive;
        /// returns null if either the subkey or the value is absent.
        /// </summary>
        object ValueOfKey(string keyname, Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey("SOFTWARE\\Obrefen\\Telemetry"))
            {
                return key?.GetValue(keyname);
            }
        }

        /// <summary>
        /// Opens the same subkey for writing, creating it if it is absent, then writes the value.
        /// </summary>
        private void SetKey(string keyname, Object value, Microsoft.Win32.RegistryHive hive = Microsoft.Win32.RegistryHive.LocalMachine)
        {
            string softwareKey = "SOFTWARE\\Obrefen\\Telemetry";
            RegistryKey localMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, Microsoft.Win32.RegistryView.Registry64);
            using (RegistryKey key = localMachine.OpenSubKey(softwareKey, true))
            {
                var subkey = key ?? localMachine.CreateSubKey(softwareKey);
                subkey.SetValue(keyname, value);
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256, keeps the first 16 of the 32 bytes and formats them
        /// as GUID text. Returns "" if anything throws.
        /// </summary>
        private static string SHA256Hash(string input)
        {

            try
            {
                using (HashAlgorithm algorithm = new SHA256CryptoServiceProvider())
                {
                    var full = algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

                    byte[] first16 = new byte[16];
                    Buffer.BlockCopy(full, 0, first16, 0, 16);
                    // BitConverter yields "01-02-..." in upper case. Stripping the hyphens leaves
                    // 32 hex digits that Guid.Parse accepts, and ToString reinserts hyphens in
                    // 8-4-4-4-12 groups in lower case.
                    return Guid.Parse(BitConverter.ToString(first16).Replace("-", "")).ToString();
                }
            }
            catch (Exception)
            {

            }
            return "";
        }

        private string GetIPAddress()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                string result;
                try
                {
                    socket.Connect("1.2.3.4", 12345);
                    result = (socket.LocalEndPoint as IPEndPoint).Address.ToString();
                }
                catch
                {
                    result = "0.0.0.0";
                }
                return result;
            }
        }

        /// <summary>
        /// Filters the event against Context, fills the client context and standard properties,
        /// then hands the event to the client.
        /// </summary>
        public void TrackEvent(string eventType, Dictionary<string, string> properties = null, Dictionary<string, double> metrics = null)
        {
            // Finds an event element with this name anywhere under a Telemetry element; eventType
            // is inserted into the query as is. With no Context or no matching element, the event
            // is sent.
            var trackThis = _context?.XPathSelectElement("//Telemetry//event[@name=\"" + eventType + "\"]");
            if (trackThis != null)
            {
                // The enabled attribute works as follows: "y" sends, "n" drops, "?" samples by
                // ratio, and any other value, including a missing attribute, drops.
                var enabled = trackThis.Attribute("enabled")?.Value;
                if (enabled == "?")
                {
                    // do ratio calculation
                    if (double.TryParse(trackThis.Attribute("ratio")?.Value, out double ratio))
                    {
                        // Example: ratio 0.25 with InstallationInt 0x20000000 gives a device
                        // fraction of about 0.125, so the event is sent. A device whose fraction
                        // is above 0.25 always drops it, so roughly that share of devices report
                        // it.
                        if (ratio < InstallationInt * denominator)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // ratio failed to parse, so don't track this event
                        return;
                    }
                }
                else if (enabled == "y")
                {
                    // always enabled.
                }
                else if (enabled == "n")
                {
                    // never enabled
                    return;
                }
                // Drops anything other than "y" or "?", which includes "n" and a missing
                // attribute.
                if (enabled != "y" && enabled != "?")
                {
                    return;
                }
            }

            // The context is set on every call, so later changes to the public ID properties or
            // overrides apply to the next event.
            tc.Context.User.Id = OperatorId;
            tc.Context.Session.Id = SessionID;
            tc.Context.Device.OperatingSystem = OperatingSystemOverride ?? os;
            tc.Context.Device.Id = InstallationID;
            try
            {
                // Hashes of the host name and user name go into the cloud role fields. An empty
                // hash makes the Guid constructor throw, which falls back to "unhashed".
                tc.Context.Cloud.RoleInstance = new Guid(SHA256Hash(Dns.GetHostName())).ToString();
                tc.Context.Cloud.RoleName = new Guid(SHA256Hash(Environment.UserName)).ToString();
            }
            catch(Exception)
            {
                tc.Context.Cloud.RoleInstance = "unhashed";
                tc.Context.Cloud.RoleName = "unhashed";
            }
            // When the caller supplies a dictionary, the standard keys are written into it
            // directly and overwrite entries of the same name.
            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }
            if (!Production)
            {
                properties["device_Id_Name"] = DebugComputerName;
                properties["user_Id_Name"] = DebugUserName;
                properties["userDomain_Name"] = DebugUserDomainName;
            }
            // Both properties get the same culture name, for example "en-US".
            properties["ClientAppLang"] = properties["ClientOSLang"] = OperatingSystemLangOverride ?? System.Globalization.CultureInfo.CurrentUICulture.Name;
            properties["Arch"] = ArchOverride ?? ((System.Environment.Is64BitOperatingSystem) ? "x64" : "x86");

            // ARM64 detection wins over ArchOverride; otherwise the override, then the 64-bit OS
            // flag, decides. IsArm64Device starts a PowerShell query on every call.
            if (IsArm64Device())
            {
                properties["Arch"] = "ARM64";
            }
            else
            {
                properties["Arch"] = ArchOverride ?? ((System.Environment.Is64BitOperatingSystem) ? "x64" : "x86");
            }

            properties["ClientOSRegion"] = OperatingSystemPlaceOverride ?? GetPlace();
            properties["device_Id"] = InstallationID;
            // The ReleaseId registry value, or "" when the key or value is missing.
            properties["ClientOSVersion"] = this.OperatingSystemVersionOverride ?? this.GetOsReleaseId();
            // Set by the GetCurrentOS call in the constructor.
            properties["ClientOSBuild"] = this.OperatingSystemBuildOverride ?? buildNumber.ToString();
            properties["ApplicationName"] = ApplicationName;
            properties["ApplicationVersion"] = ApplicationVersion;

            // Metrics go through the three-argument overload only when the caller gives them.
            if (metrics != null)
            {
                tc.TrackEvent(eventType, properties, metrics);
            }
            else
            {
                tc.TrackEvent(eventType, properties);
            }
        }

        private string GetOsReleaseId()
        {
            using (RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                return (key?.GetValue("ReleaseId")??"").ToString();
            }
        }

        /// <summary>
        /// Asks the client to send items still buffered in its channel.
        /// </summary>
        public void Flush()
        {
            this.tc.Flush();
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

        [DllImport("Netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// Values 0 to 3 match the order of the native join-status values that
        /// NetGetJoinInformation returns.
        /// </summary>
        public enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// A wProductType of 1 marks a workstation; GetCurrentOS compares against it to tell client
        /// editions from server editions.
        /// </summary>
        const int VER_NT_WORKSTATION = 1;
        const int VER_NT_DOMAIN_CONTROLLER = 2;
        const int VER_NT_SERVER = 3;
        const int VER_SUITE_SMALLBUSINESS = 1;
        const int VER_SUITE_ENTERPRISE = 2;
        const int VER_SUITE_TERMINAL = 16;
        const int VER_SUITE_DATACENTER = 128;
        const int VER_SUITE_SINGLEUSERTS = 256;
        const int VER_SUITE_PERSONAL = 512;
        const int VER_SUITE_BLADE = 1024;
        /// <summary>
        /// Static, so the last GetCurrentOS call from any instance determines what every instance
        /// reports.
        /// </summary>
        public static int buildNumber { get; private set; }

        /// <summary>
        /// The sequential layout mirrors the native version structure; dwOSVersionInfoSize must
        /// hold its marshaled size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll")]
        static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Maps major and minor version and product type to a short label. Returns "Unsupported" if
        /// the call fails or the version is unlisted.
        /// </summary>
        public static string GetCurrentOS()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            if (GetVersionEx(ref osVersionInfo))
            {
                var majorVersion = osVersionInfo.dwMajorVersion;
                var minorVersion = osVersionInfo.dwMinorVersion;
                var productType = osVersionInfo.wProductType;
                buildNumber = osVersionInfo.dwBuildNumber;

                // Example: 10.0 build 19045 on a workstation gives Win10, build 22631 gives Win11,
                // and 6.1 on a server gives WinServer2008.
                switch (majorVersion)
                {
                    case 6: // windows 7, 8, etc
                        switch (minorVersion)
                        {
                            case 0:
                                // could be any of the windows server 2008 editions
                                if (productType != VER_NT_WORKSTATION)
                                {
                                    return "WinServer2008";
                                }
                                else
                                {
                                    return "Unsupported";
                                }

                            case 1:
                                // could be windows 7 or windows server 2008 r2
                                if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                                {
                                    return "Win7";
                                }
                                else
                                {
                                    return "WinServer2008";
                                }

                            case 2:
                                // could be Windows 8 or Windows Server 2012
                                if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                                {
                                    return "Win8";
                                }
                                else
                                {
                                    return "WinServer2012";
                                }

                            case 3:
                                // might be windows 8.1 or windows server 2012 r2
                                if (osVersionInfo.wProductType == VER_NT_WORKSTATION)
                                {
                                    return "Win81";
                                }
                                else
                                {
                                    return "WinServer2012";
                                }

                        }
                        return "Unsupported";
                    case 10: // windows 10, windows 11 and windows server 2016 and later share major version 10
                        // The build check comes first, so any build from 22000 up is labelled
                        // Win11 whatever the product type.
                        if (buildNumber >= 22000)
                        {
                            return "Win11";
                        }
                        else if (minorVersion == 0 && osVersionInfo.wProductType == VER_NT_WORKSTATION)
                        {
                            return "Win10";
                        }
                        else
                        {

                            return "WinServer2016";
                        }

                    default:
                        return "Unsupported";
                }

            }
            return "Unsupported";
        }

        /// <summary>
        /// Runs Get-CimInstance for Win32_OperatingSystem in a PowerShell runspace and checks
        /// whether the first result's OSArchitecture contains "ARM".
        /// </summary>
        public static bool IsArm64Device()
        {
            using PowerShell powerShell = PowerShell.Create();
            powerShell.AddCommand("Get-CimInstance");
            powerShell.AddParameter("-ClassName", "Win32_OperatingSystem");
            Collection<PSObject> results = powerShell.Invoke();

            powerShell.Commands.Clear();

            return results != null && Convert.ToString(results[0].Properties["OSArchitecture"].Value).Contains("ARM");
        }

        /// <summary>
        /// Reads xTelemetryMode case-insensitively: "test" or "TEST" picks the test key, "dev" the
        /// development key, and unset or any other value the production key.
        /// </summary>
        private static string GetInstrumentationKey()
        {
            var instrumentationKey = ProductionTelemetryKey;
            switch (Environment.GetEnvironmentVariable("xTelemetryMode")?.ToLower())
            {
                case "test":
                    instrumentationKey = TestTelemetryKey;
                    break;
                case "dev":
                    instrumentationKey = DevelopmentTelemetryKey;
                    break;
            }

            return instrumentationKey;
        }

        /// <summary>
        /// Capacity in characters of the buffer that GetGeoInfo fills.
        /// </summary>
        const int PlaceLength = 100;
        enum RegionClass { Location = 14, Country = 16 }
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int GetUserGeoID(RegionClass geoClass);

        [DllImport("kernel32.dll")]
        static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll")]
        static extern int GetGeoInfo(int geoid, int geoType, StringBuilder lpGeoData, int cchData, int langid);

        const int GEO_FRIENDLYNAME = 8;
        /// <summary>
        /// Looks up the user's nation GeoID, then its friendly name in the user's default language,
        /// and trims it.
        /// </summary>
        public static string GetPlace()
        {
            var country = GetUserGeoID(RegionClass.Country);
            var lcid = GetUserDefaultLCID();
            
            StringBuilder place = new StringBuilder(PlaceLength);
            GetGeoInfo(country, GEO_FRIENDLYNAME, place, place.Capacity, lcid);
            return place.ToString().Trim();
        }
    }
}
