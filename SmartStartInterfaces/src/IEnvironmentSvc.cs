namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract to assess the environmental conditions to inform the other components
    /// </summary>
    public interface IEnvironmentSvc
    {
        /// <summary>
        /// Set by the registry has the user set an override on what connection
        /// to use.
        /// </summary>
        bool AutoAccept { get; }

        /// <summary>
        /// Human readable OS name, as opposed to the mapped OSTypes value.
        /// </summary>
        string GetCurrentOS();

        /// <summary>
        /// Converts string to OSType value
        /// </summary>
        /// <param name="name">The name to convert</param>
        OSTypes MapOsType(string name);

        /// <summary>
        /// Specific major version of operating system
        /// </summary>
        OSTypes GetCurrentOSType();

        /// <summary>
        /// Specific build number of OS
        /// </summary>
        /// <returns>OS build number</returns>
        string GetCurrentOSBuild();

        /// <summary>
        /// Determine if the operating system is supported at all
        /// </summary>
        bool IsOSSupported();

        /// <summary>
        /// The user's country or region name
        /// </summary>
        string GetPlace();

        /// <summary>
        /// Per-user application data folder used for local files.
        /// </summary>
        string GetAppDataPath();

        /// <summary>
        /// True when the system needs V3 drivers rather than V4.
        /// </summary>
        bool RequiresV3(); 

        bool IsArm64Device();

        bool IsAppRunningAsAdmin { get; }
    }
}
