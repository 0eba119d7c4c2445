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
        /// -offlineinstall: with AutoAccept, the elevated relaunch opens the model list to choose the offline printer again.
        /// </summary>
        bool OfflineInstall { get; }
    }
}
