using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MeldeBex.Model
{
    /// <summary>
    /// Chooses the driver for a printer from its manifest model: the recommended platform and PDL
    /// where the machine allows them (no V4 where V3 is required, no V3 with OnlyV4, ARM64 drivers on ARM64).
    /// </summary>
    public class DriverSelectionSvc : IDriverSelectionSvc
    {
        private readonly IServices _svc;
        private readonly ILogEvent log;

        public DriverSelectionSvc(IServiceProvider sp, IServices svc)
        {
            _svc = svc;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
        }

        public bool Initialize()
        {
            return true;
        }

        public IEnumerable<IDriverItem> GetPossibleDrivers(IPrinterItem printer)
        {
            XElement model = printer.PrinterModelInfoFromManifest ?? _svc.Manifest.GetPrinterDefinitionForModel(printer);
            if (model == null)
                return new List<IDriverItem>();
            bool requiresV3 = _svc.Env.RequiresV3();
            bool onlyV4 = _svc.CmdArgs?.OnlyV4 == true;
            bool arm64 = _svc.Env.IsArm64Device();
            return model.Elements("Drivers").Elements()
                .Where(d => d.Name.LocalName == "V4" ? !requiresV3 : d.Name.LocalName == "V3" && !onlyV4)
                .Where(d => !arm64 || d.Element("Arm64Driver") != null)
                .Select(d => (IDriverItem)new DriverItem(_svc.Manifest, d, _svc.Manifest.GetNameFromModelDefinition(model)))
                .ToList();
        }

        public IDriverItem ChooseDriver(IPrinterItem printer)
        {
            var drivers = GetPossibleDrivers(printer).ToList();
            var platform = printer.RecommendedPlatformVersion;
            var pdl = printer.RecommendedPDL;
            var chosen = drivers.FirstOrDefault(d => d.PlatformVersion == platform && d.DriverPdl == pdl)
                ?? drivers.FirstOrDefault(d => d.PlatformVersion == platform)
                ?? drivers.FirstOrDefault(d => d.DriverPdl == pdl)
                ?? drivers.FirstOrDefault();
            printer.RecommendedDriverFound = chosen != null;
            log?.LogEvent("ChooseDriver " + printer.ModelName + " -> " + chosen?.Name);
            return chosen;
        }

        public IInstallationData GetDefaultInstallationData(IInstallationItem installationItem)
        {
            var printer = installationItem.PrinterItem;
            var driver = printer.DriverToInstall ?? ChooseDriver(printer);
            var caps = installationItem.InstallationCapabilities;
            return new InstallationData
            {
                InstallQueue = true,
                OfflineInstall = printer.Offline,
                PDLToInstall = driver?.DriverPdl ?? printer.RecommendedPDL,
                PlatformToInstall = driver?.PlatformVersion ?? printer.RecommendedPlatformVersion,
                ScanDriverInstallation = caps?.IsScanSupported == true ? ScanInstallRequestStatus.INSTALL_REQUESTED : ScanInstallRequestStatus.NOT_SUPPORTED,
                ScanToInstallation = caps?.IsScanToSupported == true ? ScanInstallRequestStatus.INSTALL_REQUESTED : ScanInstallRequestStatus.NOT_SUPPORTED
            };
        }

        public IEnumerable<IDriverItem> GetExtraDrivers(IPrinterItem printer, string driverName)
        {
            return GetPossibleDrivers(printer).Where(d => d.Name != driverName).ToList();
        }

        /// <summary>
        /// The driver of the platform and PDL the user chose, else the recommended one.
        /// </summary>
        public IDriverItem SelectChosenDriver(IInstallationItem installationItem)
        {
            var data = installationItem.CurrentInstallationData;
            var printer = installationItem.PrinterItem;
            return GetPossibleDrivers(printer).FirstOrDefault(d => data != null && d.PlatformVersion == data.PlatformToInstall && d.DriverPdl == data.PDLToInstall)
                ?? ChooseDriver(printer);
        }
    }
}
