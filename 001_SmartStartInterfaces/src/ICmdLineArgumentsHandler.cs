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
    }
}
