using System;
using System.Xml.Linq;

namespace MeldeBex.Model
{
    /// <summary>
    /// One driver of a model, read from its manifest element (Drivers/V4 or Drivers/V3).
    /// </summary>
    public class DriverItem : IDriverItem
    {
        public DriverItem(IManifestSvc manifest, XElement driver, string modelName)
        {
            DriverInfoFromManifest = driver;
            ModelName = modelName;
            PlatformVersion = driver.Name.LocalName == "V3" ? PlatformVersion.V3 : PlatformVersion.V4;
            Enum.TryParse(driver.Element("DriverPdl")?.Value, out PDL pdl);
            DriverPdl = pdl;
            Name = driver.Element("Name")?.Value ?? modelName + " " + driver.Element("DriverPdl")?.Value;
            DriverSource = manifest.GetDriverUrl(driver);
            From = driver.Attribute("from")?.Value;
            InfFile = driver.Element("InfFile")?.Value;
            Version = driver.Element("Version")?.Value;
            DriverOsType = OSTypes.Any;
            DriverOsBuildMin = driver.Attribute("min")?.Value;
            DriverOsBuildMax = driver.Attribute("max")?.Value;
        }

        public XElement DriverInfoFromManifest { get; }
        public PDL DriverPdl { get; }
        public string DriverSource { get; }
        public string From { get; }
        public string InfFile { get; }
        public string ModelName { get; }
        public string Name { get; }
        public OSTypes DriverOsType { get; }
        public string DriverOsBuildMin { get; }
        public string DriverOsBuildMax { get; }
        public PlatformVersion PlatformVersion { get; }
        public string Version { get; }

        public bool SupportsOs(OSTypes type, string build)
        {
            int.TryParse(build, out int b);
            return (DriverOsBuildMin == null || b >= int.Parse(DriverOsBuildMin))
                && (DriverOsBuildMax == null || b <= int.Parse(DriverOsBuildMax));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
