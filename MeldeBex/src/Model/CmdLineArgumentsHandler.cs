using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldeBex.Model
{
    /// <summary>
    /// The switches the program is started with: -target=&lt;ip&gt;, -mode=&lt;mode&gt;, -autoaccept,
    /// -offlineinstall, -onlyv4 and -test=&lt;configuration&gt;, in any letter case. The -mode value is
    /// matched to a DRADATIAMode name in any letter case; none or an unknown one gives NORMAL.
    /// </summary>
    public class CmdLineArgumentsHandler : ICmdLineArgumentsHandler
    {
        private readonly string[] _args;
        private Dictionary<string, string> _switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CmdLineArgumentsHandler(string[] args)
        {
            _args = args ?? new string[0];
        }

        public void Initialize()
        {
            _switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Mode = DRADATIAMode.NORMAL;
            Prompt = false;
        }

        public void ParseCommandLineArgs()
        {
            Initialize();
            foreach (var arg in _args.Where(a => a.StartsWith("-")))
            {
                var parts = arg.Substring(1).Split(new[] { '=' }, 2);
                _switches[parts[0]] = parts.Length > 1 ? parts[1] : "";
            }
            if (_switches.TryGetValue("mode", out var mode) && Enum.TryParse(mode, true, out DRADATIAMode parsed) && Enum.IsDefined(typeof(DRADATIAMode), parsed))
            {
                Mode = parsed;
            }
        }

        private string Value(string name)
        {
            return _switches.TryGetValue(name, out var value) ? value : null;
        }

        public string TargetDeviceIP => Value("target");

        public DRADATIAMode Mode { get; set; }

        public bool OnlyV4 => Value("onlyv4") != null;

        public bool Prompt { get; set; }

        public string TestConfiguration => Value("test");

        public bool AutoAccept => Value("autoaccept") != null;

        public bool OfflineInstall => Value("offlineinstall") != null;
    }
}
