namespace SmartStartInterfaces
{
    /// <summary>
    /// Command line options; ParseCommandLineArgs fills the values that the read-only properties
    /// return.
    /// </summary>
    public interface ICmdLineArgumentsHandler
    {
        void ParseCommandLineArgs();

        void Initialize();

        string TargetDeviceIP { get; }

        DRADATIAMode Mode { get; set; }

        bool OnlyV4 { get; }

        bool Prompt { get; set; }

        string TestConfiguration { get; }

        /// <summary>
        /// -autoaccept: the licence is taken as accepted.
        /// </summary>
        bool AutoAccept { get; }

        /// <summary>
        /// -offlineinstall: go on with the offline printer chosen before the elevated relaunch.
        /// </summary>
        bool OfflineInstall { get; }
    }
}
