using System;
using System.Linq;
using System.Xml.Linq;

namespace MeldeBex.Model
{
    /// <summary>
    /// What the manifest offers for a printer's model: the PDLs of its V3 and V4 drivers and its scan support.
    /// </summary>
    public class InstallationCapabilitiesData : IInstallationCapabilitiesData
    {
        /// <summary>
        /// With no model definition every flag stays false, and V3Data and V4Data stay null.
        /// </summary>
        public InstallationCapabilitiesData(IServices svc, IPrinterItem printer)
        {
            var manifest = svc.Manifest;
            XElement model = printer.PrinterModelInfoFromManifest ?? manifest.GetPrinterDefinitionForModel(printer);
            if (model == null)
                return;
            Enum.TryParse(manifest.GetRecommendedPdlFromModelDefinition(model), out PDL recommended);
            V3Data = PlatformData(model, "V3", recommended);
            V4Data = PlatformData(model, "V4", recommended);
            DoesDeviceSupportPS = manifest.GetPdlsSupportedByModel(model).Contains(PDL.PS);
            // True only with V3 PDLs and no V4 ones, and when every V3 driver name contains GPD or
            // Global Print Driver in that letter case.
            IsOnlyV3GPD = V4Data == null && V3Data != null
                && manifest.GetV3DriverNamesWithPdlInfo(model).All(n => n.Item2.Contains("GPD") || n.Item2.Contains("Global Print Driver"));
            IsScanSupported = manifest.SupportsScan(model);
            IsScanToSupported = model.Element("ScanTo")?.Value.ToLower() == "true";
        }

        private static PlatformVersionData PlatformData(XElement model, string platform, PDL recommended)
        {
            var pdls = model.Elements("Drivers").Elements(platform).Elements("DriverPdl")
                .Select(e => Enum.TryParse(e.Value, out PDL pdl) ? pdl : PDL.Unknown)
                .Where(p => p != PDL.Unknown).Distinct().ToList();
            // Null rather than an empty entry when the platform lists no parsable PDL; unknown
            // names and repeats drop out, so PS, PS, XYZ gives [PS].
            return pdls.Count == 0 ? null : new PlatformVersionData(pdls, recommended);
        }

        public bool DoesDeviceSupportPS { get; }
        public bool IsOnlyV3GPD { get; }
        public bool IsScanSupported { get; }
        public bool IsScanToSupported { get; }
        public IPlatformVersionData V3Data { get; }
        public IPlatformVersionData V4Data { get; }
    }
}
