/*
 * Describes one driver: its manifest XML element, PDL, source, INF file, model, name and version,
 * plus an OS type and minimum and maximum build strings; SupportsOs answers whether a given OS
 * type and build are supported.
 */
using System.Xml.Linq;

namespace SmartStartInterfaces
{
    public interface IDriverItem
    {
        XElement DriverInfoFromManifest { get; }
        PDL DriverPdl { get; }

        string DriverSource { get; }

        string From { get; }

        string InfFile { get; }

        string ModelName { get; }

        string Name { get; }

        OSTypes DriverOsType { get; }

        string DriverOsBuildMin { get; }

        string DriverOsBuildMax { get; }

        PlatformVersion PlatformVersion { get; }

        string Version { get; }

        bool SupportsOs(OSTypes type, string build);
    }
}
