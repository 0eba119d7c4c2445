using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace MeldeBex.Model
{
    /// <summary>
    /// Runs installations: downloads from the manifest's URLs, then the IInstallFunctions steps for the
    /// desktop application, driver, port and queue, scan manager and sideloaded apps.
    /// </summary>
    public class InstallationSvc : IInstallationSvc
    {
        /// <summary>
        /// The environments whose Version-4 driver keys IsV4Driver checks.
        /// </summary>
        private static readonly string[] driverEnvironments = { "Windows x64", "Windows NT x86", "Windows ARM64" };

        private readonly IServices _svc;
        private readonly ILogEvent log;
        private readonly IInstallFunctions _functions;
        private readonly ConcurrentDictionary<string, uint> _driverVersions = new ConcurrentDictionary<string, uint>();
        private readonly List<IInstallationItem> _installed = new List<IInstallationItem>();
        private readonly List<IDriverItem> _newDrivers = new List<IDriverItem>();
        /// <summary>
        /// Printer addresses whose scan manager has been connected during this process.
        /// </summary>
        private readonly HashSet<string> _scanConnected = new HashSet<string>();

        public event EventHandler PrinterInstallationComplete;
        public event EventHandler ScanInstallationComplete;

        public InstallationSvc(IServiceProvider sp, IServices svc)
        {
            _svc = svc;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
            _functions = sp.GetService(typeof(IInstallFunctions)) as IInstallFunctions;
        }

        public bool HasNewlyInstalledComponents { get; set; }
        public bool IsInstallingComponents { get; private set; }
        public IEnumerable<IDriverItem> NewDriversInstalled { get { lock (_newDrivers) return _newDrivers.ToArray(); } }

        public IInstallationItem InitializeInstallationItem(IPrinterItem selectedPrinter)
        {
            return CreateInstallationItem(selectedPrinter, _svc);
        }

        public IInstallationItem CreateInstallationItem(IPrinterItem printer, IServices viewModelServices)
        {
            if (printer.DriverToInstall == null)
                printer.DriverToInstall = viewModelServices.DriverSelection.ChooseDriver(printer);
            return new InstallationItem(viewModelServices, printer);
        }

        public IEnumerable<IInstallationItem> GetPrintersInstalled()
        {
            lock (_installed) return _installed.ToArray();
        }

        /// <summary>
        /// Starts the installation on a worker; instruct receives the token source that cancels it.
        /// PrinterInstallationComplete is raised, with the item as sender, when it ends. It and the item's
        /// InstallationState changes reach the screens on the UI thread, through IServices.EnsureDispatch.
        /// </summary>
        public void PerformInstallationOperation(IInstallationItem installationItem, Action<CancellationTokenSource> instruct)
        {
            // instruct gets the source before the worker starts, so a cancel can arrive before any
            // step. The token is checked only before each download and before the driver is added,
            // so a cancel after that is not seen.
            var cts = new CancellationTokenSource();
            instruct?.Invoke(cts);
            Task.Run(() => Install(installationItem, cts.Token));
        }

        public void PerformUpdateOperation(IInstallationItem installationItem)
        {
            installationItem.CurrentInstallationData.UpdateOperation = true;
            // Runs without a token, so an update cannot be cancelled. With UpdateExistingQueues
            // also set, the UpdateOperation flag stops a new queue from being added.
            Task.Run(() => Install(installationItem, CancellationToken.None));
        }

        private void Install(IInstallationItem item, CancellationToken token)
        {
            IsInstallingComponents = true;
            var data = item.CurrentInstallationData;
            bool ok = true;
            SetState(item, InstallationState.Initializing);
            try
            {
                // Only a V3 install brings the desktop application, and only when it is not
                // already installed.
                if (data.PlatformToInstall == PlatformVersion.V3 && _svc.Status.GetComponentStatus(_svc.Manifest.GetDesktopVersion()) != ComponentStatus.INSTALLED)
                    ok &= InstallDesktop(item, token);
                var driver = _svc.DriverSelection.SelectChosenDriver(item);
                // No chosen driver counts as a failure and skips InstallDriver. A desktop failure
                // does not stop the driver step, because the right side of &= is still evaluated.
                ok &= driver != null && InstallDriver(item, driver, token);
                // An update keeps the existing queues; it adds one only when asked to. A printer with no
                // address (an offline install of a model picked by hand) has no port or queue to make.
                bool addQueue = data.InstallQueue && !(data.UpdateOperation && data.UpdateExistingQueues)
                    && !string.IsNullOrEmpty(item.PrinterItem.ManualAddress + item.PrinterItem.IpAddress);
                // The queue is added only when every earlier step succeeded.
                if (ok && addQueue)
                    ok &= InstallQueue(item, driver);
                // Scan runs whatever the earlier steps gave, and its result does not change ok;
                // its failures show only in the scan status fields.
                if (data.ScanDriverInstallation == ScanInstallRequestStatus.INSTALL_REQUESTED)
                    InstallScan(item, token);
                SetState(item, ok ? InstallationState.SUCCESSFULLY_COMPLETED : InstallationState.COMPLETED_WITH_ERRORS);
            }
            catch (OperationCanceledException)
            {
                SetState(item, InstallationState.AddPrinterInstallationCancelled);
            }
            catch (Exception e)
            {
                log?.LogEvent("Install " + item.PrinterItem.DisplayName + ": " + e.Message, true);
                item.ErrorCode = e.Message;
                SetState(item, InstallationState.COMPLETED_WITH_ERRORS);
            }
            // Every run is recorded, failed and cancelled ones too.
            lock (_installed) _installed.Add(item);
            IsInstallingComponents = false;
            _svc.EnsureDispatch(() => PrinterInstallationComplete?.Invoke(item, EventArgs.Empty));
        }

        /// <summary>
        /// Downloads url into the download folder and returns the local file, or null.
        /// </summary>
        internal string Download(string url, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(url))
                return null;
            // Named after the last segment of the URL path, without the query: a path ending in
            // /pkg/drv.zip gives DownloadDirectory\drv.zip. Downloads with the same file name
            // share one target. A relative or malformed URL throws here.
            string target = Path.Combine(_svc.OperatingSystem.DownloadDirectory, Path.GetFileName(new Uri(url).LocalPath));
            return _svc.Network.LoadFileFromUri(url, target) ? target : null;
        }

        private bool InstallDesktop(IInstallationItem item, CancellationToken token)
        {
            SetState(item, InstallationState.DOWNLOADING_DESKTOP_APP);
            string file = Download(_svc.Manifest.GetDesktopUrl(), token);
            if (file == null)
                return Fail(item, "desktop application download failed", (i, d) => { i.DesktopAppStatus = InstallationStatus.FAILURE; i.DesktopAppStatusDescription = d; });
            SetState(item, InstallationState.INSTALLING_DESKTOP_APP);
            int exit = _functions.InstallDesktopApplication(file, Path.GetDirectoryName(file));
            item.DesktopAppStatus = exit == 0 ? InstallationStatus.SUCCESS : InstallationStatus.FAILURE;
            item.DesktopVersion = _functions.GetInstalledDesktopVersion();
            HasNewlyInstalledComponents |= exit == 0;
            return exit == 0;
        }

        private bool InstallDriver(IInstallationItem item, IDriverItem driver, CancellationToken token)
        {
            bool v4 = driver.PlatformVersion == PlatformVersion.V4;
            SetState(item, InstallationState.DOWNLOADING_DRIVER);
            string file = Download(driver.DriverSource, token);
            if (file == null)
                return Fail(item, "driver download failed: " + driver.DriverSource, (i, d) => { i.DriverStatus = InstallationStatus.FAILURE; i.DriverStatusDescription = d; });
            SetState(item, InstallationState.Downloaded);
            string inf = FindInf(file, driver.InfFile);
            if (inf == null)
                return Fail(item, "no driver .inf in " + file, (i, d) => { i.DriverStatus = InstallationStatus.FAILURE; i.DriverStatusDescription = d; });
            token.ThrowIfCancellationRequested();
            SetState(item, InstallationState.INSTALLING_DRIVER);
            // The store result only goes into the description. Success depends on AddPrinterDriver
            // returning 0, which gives e.g. "pnputil 0, AddPrinterDriver 0".
            int store = _functions.AddDriverToStore(inf, false);
            uint added = _functions.AddPrinterDriver(driver.Name, v4 ? 4 : 3, inf);
            item.DriverStatus = added == 0 ? InstallationStatus.SUCCESS : InstallationStatus.FAILURE;
            item.DriverStatusDescription = $"pnputil {store}, AddPrinterDriver {added}";
            if (added != 0)
                return false;
            item.InstalledDriver = driver.Name;
            // Recorded so IsV4Driver knows this driver's platform without reading the registry.
            AddNewPrinterDriver(driver.Name, v4 ? 4u : 3u);
            lock (_newDrivers) _newDrivers.Add(driver);
            HasNewlyInstalledComponents = true;
            item.AddInstallationOperation(new InstallationOperation(OperationType.INSTALL_DRIVER, InstallationStatus.SUCCESS, driver.Name));
            return true;
        }

        /// <summary>
        /// A .zip is unpacked beside itself; the .inf is the one the manifest names, else the first found.
        /// </summary>
        private static string FindInf(string file, string infName)
        {
            string folder = Path.GetDirectoryName(file);
            if (Path.GetExtension(file).Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                // Unpacked into a folder named after the archive, beside it. A folder left from an
                // earlier run is removed first, because ExtractToDirectory throws when a file
                // already exists.
                folder = Path.Combine(folder, Path.GetFileNameWithoutExtension(file));
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                ZipFile.ExtractToDirectory(file, folder);
            }
            else if (Path.GetExtension(file).Equals(".inf", StringComparison.OrdinalIgnoreCase))
                return file;
            // For any other file type the whole download folder is searched, subfolders included.
            var infs = Directory.GetFiles(folder, "*.inf", SearchOption.AllDirectories);
            // Names match in any letter case. With no match the first file found is taken, and
            // with no .inf at all the result is null.
            return infs.FirstOrDefault(f => Path.GetFileName(f).Equals(infName, StringComparison.OrdinalIgnoreCase)) ?? infs.FirstOrDefault();
        }

        private bool InstallQueue(IInstallationItem item, IDriverItem driver)
        {
            var printer = item.PrinterItem;
            SetState(item, InstallationState.INSTALLING_QUEUE);
            if (printer.QueueToInstall == null)
                item.UpdateQueueName();
            string queueName = printer.QueueToInstall.Name;
            // A manual address wins over the discovered one.
            string address = string.IsNullOrEmpty(printer.ManualAddress) ? printer.IpAddress : printer.ManualAddress;
            bool ok = true;
            // A USB printer uses its address as the port and gets no port added. Otherwise the
            // port name starts from "IP_" plus the address, and GetPortName may clear ok.
            string portName = printer.DiscoveryMethod == DiscoveryTypes.DT_USB ? address : _functions.GetPortName(item, "IP_" + address, ref ok);
            string error = null;
            if (ok && printer.DiscoveryMethod != DiscoveryTypes.DT_USB)
                ok = _functions.AddPort(portName, address, out error);
            ok = ok && _functions.AddQueue(queueName, driver.Name, portName, printer.PnpId);
            item.QueueStatus = ok ? InstallationStatus.SUCCESS : InstallationStatus.FAILURE;
            // Only AddPort gives an error text; without one, an earlier description stays.
            item.QueueStatusDescription = error ?? item.QueueStatusDescription;
            if (!ok)
                return false;
            item.CreatedQueue = queueName;
            // Overwrites any earlier value with this one queue name.
            item.CurrentInstallationData.QueuesInstalled = queueName;
            printer.QueueToInstall.Status = QueueItemStatus.JUST_INSTALLED;
            printer.QueueToInstall.DriverName = driver.Name;
            printer.QueueToInstall.QueuePortName = portName;
            _svc.Queue.AddNewlyInstalledPrintQueue(new QueueSvc.QueueInfo { QueueName = queueName, QueuePortName = portName, DriverName = driver.Name, PrinterItem = printer, PrinterName = printer.DisplayName }, address);
            item.AddInstallationOperation(new InstallationOperation(OperationType.INSTALL_QUEUE, InstallationStatus.SUCCESS, queueName));
            return true;
        }

        private void SetState(IInstallationItem item, InstallationState state)
        {
            // Only InstallationState goes through the dispatcher; the other status fields are set
            // on the worker thread.
            _svc.EnsureDispatch(() => item.InstallationState = state);
        }

        private static bool Fail(IInstallationItem item, string description, Action<IInstallationItem, string> mark)
        {
            // Sets the step's status first, then ErrorCode. Returning false lets callers return
            // the result directly.
            mark(item, description);
            item.ErrorCode = description;
            return false;
        }

        /// <summary>
        /// Installs the model's scan manager when it is missing or older than the manifest's, then connects it to the printer.
        /// </summary>
        public void InstallScanDriver(IInstallationItem installationItem)
        {
            Task.Run(() =>
            {
                try
                {
                    // Exceptions end as ScanStatus FAILURE, and ScanInstallationComplete is raised
                    // either way.
                    InstallScan(installationItem, CancellationToken.None);
                }
                catch (Exception e)
                {
                    log?.LogEvent("InstallScanDriver: " + e.Message, true);
                    installationItem.ScanStatus = InstallationStatus.FAILURE;
                }
                _svc.EnsureDispatch(() => ScanInstallationComplete?.Invoke(installationItem, EventArgs.Empty));
            });
        }

        private void InstallScan(IInstallationItem item, CancellationToken token)
        {
            var printer = item.PrinterItem;
            SetState(item, InstallationState.INSTALLING_SCANNER);
            // NOT_INSTALLED, OUT_OF_DATE and IS_CUSTOM all lead to a download.
            if (GetScanDriverStatus(printer) != ScanDriverStatus.INSTALLED)
            {
                SetState(item, InstallationState.DOWNLOADING_SCAN_DRIVER);
                string file = Download(_svc.Manifest.ScanDriverDownloadUrl(printer), token);
                if (file == null)
                {
                    Fail(item, "scan driver download failed", (i, d) => { i.ScanStatus = InstallationStatus.FAILURE; i.ScanStatusDescription = d; });
                    return;
                }
                SetState(item, InstallationState.DownloadingFilesComplete);
                // The scan package runs through the same installer call as the desktop
                // application.
                int exit = _functions.InstallDesktopApplication(file, Path.GetDirectoryName(file));
                item.ScanStatus = exit == 0 ? InstallationStatus.SUCCESS : InstallationStatus.FAILURE;
                // On failure the connect step is skipped and the state stays
                // DownloadingFilesComplete.
                if (exit != 0)
                    return;
            }
            else
                item.ScanStatus = InstallationStatus.INSTALLATION_NOT_NECESSARY;
            // Only the first listed scan manager is reported.
            var scanner = _svc.Manifest.ScanManagersSupported(_svc.Manifest.GetPrinterDefinitionForModel(printer)).FirstOrDefault();
            item.InstalledScanner = scanner?.Name;
            item.InstalledScannerVersion = scanner?.VersionInstalled?.ToString();
            string exe = _svc.Manifest.ScanDriverInstallExecutable(printer);
            // Connects once per mapped printer address in this process; the record is kept only in
            // memory. Without an executable there is no connect step.
            if (!string.IsNullOrEmpty(exe) && !IsScanDriverConnected(_svc.Manifest, printer))
            {
                using (var p = Process.Start(exe, _svc.Manifest.ScanDriverInstallArguments(printer)))
                {
                    // Waits on the worker thread without a time limit.
                    p.WaitForExit();
                    item.ScanConnectStatus = p.ExitCode == 0 ? InstallationStatus.SUCCESS : InstallationStatus.FAILURE;
                }
                if (item.ScanConnectStatus == InstallationStatus.SUCCESS)
                    MarkScanDriverConnected(_svc.Manifest, printer);
            }
            SetState(item, InstallationState.ScanComplete);
        }

        public bool IsScanDriverConnected(IManifestSvc manifest, IPrinterItem item)
        {
            // Keyed by the manifest's "{ip}" mapping of the printer.
            lock (_scanConnected) return _scanConnected.Contains(manifest.MapString("{ip}", item));
        }

        public void MarkScanDriverConnected(IManifestSvc manifest, IPrinterItem item)
        {
            lock (_scanConnected) _scanConnected.Add(manifest.MapString("{ip}", item));
        }

        /// <summary>
        /// IS_CUSTOM when the model names a scan manager that the manifest does not list.
        /// </summary>
        public ScanDriverStatus GetScanDriverStatus(IPrinterItem printerItem)
        {
            var model = _svc.Manifest.GetPrinterDefinitionForModel(printerItem);
            if (model == null)
                return ScanDriverStatus.NOT_INSTALLED;
            var scanners = _svc.Manifest.ScanManagersSupported(model).ToList();
            // With none listed, a ScanManager element in the model means a custom one.
            if (scanners.Count == 0)
                return model.Element("ScanManager") != null ? ScanDriverStatus.IS_CUSTOM : ScanDriverStatus.NOT_INSTALLED;
            // Any missing or uninstalled manager is checked before versions, so NOT_INSTALLED wins
            // over OUT_OF_DATE.
            if (scanners.Any(s => s == null || !s.IsInstalled))
                return ScanDriverStatus.NOT_INSTALLED;
            return scanners.Any(s => s.VersionInstalled < s.VersionRequired) ? ScanDriverStatus.OUT_OF_DATE : ScanDriverStatus.INSTALLED;
        }

        /// <summary>
        /// NOTINSTALLED when the queue's driver is not installed, UNSUPPORTED when it is on another platform
        /// than the driver chosen for the printer, OUTOFDATE when the manifest's driver version is newer.
        /// </summary>
        public UpToDateStatus IsDriverUpToDate(IPrinterItem item, IQueueInfo queueInfo)
        {
            string installed;
            try
            {
                installed = _functions.GetInstalledVersion(queueInfo.DriverName);
            }
            catch (Exception e)
            {
                // A failed lookup is logged without the error flag and counts as not installed.
                log?.LogEvent("GetInstalledVersion " + queueInfo.DriverName + ": " + e.Message);
                installed = null;
            }
            if (installed == null)
                return UpToDateStatus.NOTINSTALLED;
            var chosen = item.DriverToInstall;
            // Also UNSUPPORTED when no driver has been chosen.
            if (chosen == null || GetPlatformVersionFromDriverName(queueInfo.DriverName) != chosen.PlatformVersion)
                return UpToDateStatus.UNSUPPORTED;
            // Versions compare part by part as numbers, so installed 4.10 against required 4.2.1
            // is up to date. A version that does not parse on either side counts as up to date.
            if (Version.TryParse(chosen.Version, out var required) && Version.TryParse(installed, out var have) && have < required)
                return UpToDateStatus.OUTOFDATE;
            return UpToDateStatus.UPTODATE;
        }

        public bool IsDriverGpd(string name)
        {
            // Matches in this letter case only.
            return name != null && (name.Contains("GPD") || name.Contains("Global Print Driver"));
        }

        public void AddNewPrinterDriver(string name, uint platformVersion)
        {
            // A later add for the same name overwrites the platform.
            _driverVersions[name] = platformVersion;
        }

        /// <summary>
        /// A driver is V4 when it was added as one, else when Windows lists it under Version-4.
        /// </summary>
        public bool IsV4Driver(string name)
        {
            // A platform recorded in this process wins over the registry.
            if (_driverVersions.TryGetValue(name, out uint version))
                return version == 4;
            // V4 when the DriverVersion value exists under any of the three environments. A driver
            // found nowhere counts as V3.
            return driverEnvironments.Any(env => _svc.OperatingSystem.GetRegistryMachine(
                $@"SYSTEM\CurrentControlSet\Control\Print\Environments\{env}\Drivers\Version-4\{name}", "DriverVersion") != null);
        }

        public PlatformVersion GetPlatformVersionFromDriverName(string sDriverName)
        {
            return IsV4Driver(sDriverName) ? PlatformVersion.V4 : PlatformVersion.V3;
        }

        public bool NeedsReboot
        {
            get
            {
                // Windows Update's flag is the RebootRequired key itself, which has no default value;
                // key names match in any letter case.
                return _svc.OperatingSystem.IterateRegistryKeysMachine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", null, (name, item, value) => name.Equals("RebootRequired", StringComparison.OrdinalIgnoreCase))
                    || _svc.OperatingSystem.GetRegistryMachine(@"SYSTEM\CurrentControlSet\Control\Session Manager", "PendingFileRenameOperations") != null;
            }
        }

        /// <summary>
        /// Windows Installer holds this mutex while an installation runs.
        /// </summary>
        public bool InstallerCurrentlyRunning()
        {
            if (!Mutex.TryOpenExisting(@"Global\_MSIExecute", out Mutex running))
                return false;
            // The handle only tests that the mutex exists and is closed at once.
            running.Dispose();
            return true;
        }

        public bool IsSpoolerRunning()
        {
            try
            {
                // Any failure, such as a missing service, reads as not running.
                using (var spooler = new ServiceController("Spooler"))
                    return spooler.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool StartupSpooler()
        {
            try
            {
                using (var spooler = new ServiceController("Spooler"))
                {
                    if (spooler.Status != ServiceControllerStatus.Running)
                        spooler.Start();
                    // Returns at once when the spooler is already running. A start taking over 30
                    // s throws and gives false.
                    spooler.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    return true;
                }
            }
            catch (Exception e)
            {
                log?.LogEvent("StartupSpooler: " + e.Message, true);
                return false;
            }
        }

        /// <summary>
        /// The folder that scans go to, shared over SMB as ScanShareName.
        /// </summary>
        public Dictionary<string, string> DefaultSmbScan(IPrinterItem printer)
        {
            return new Dictionary<string, string>
            {
                ["ScanDocumentRoot"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ScanShareName),
                ["ScanShareName"] = ScanShareName
            };
        }

        private const string ScanShareName = "Scans";

        /// <summary>
        /// Shares the scan folder and posts the address-book entry for it to the printer; returns the
        /// share name, or "" with parms["Status"] telling why not. The folder is parms["ScanDocumentPath"],
        /// the one the scan-to screen shows, else the default one.
        /// </summary>
        public string SetupSmbScan(IPrinterItem printer, Dictionary<string, string> parms)
        {
            // A folder from the screen wins; otherwise the default under the user profile is used.
            parms.TryGetValue("ScanDocumentPath", out string folder);
            string share = folder != null ? PrepareSmbScan(folder) : PrepareSmbScan(printer);
            if (string.IsNullOrEmpty(share))
            {
                parms["Status"] = "error";
                // This path returns "", while PrepareSmbScan returns null.
                return "";
            }
            parms.TryGetValue("bugs", out string bugs);
            // A comma-separated list; a value in parms wins over the manifest's bugs element.
            bugs = bugs ?? _svc.Manifest.Xml?.Root?.Element("bugs")?.Value ?? "";
            return _functions.SendEntryToPrinter(printer, parms, share, bugs.Split(','));
        }

        public string PrepareSmbScan(IPrinterItem printer)
        {
            return PrepareSmbScan(DefaultSmbScan(printer)["ScanDocumentRoot"]);
        }

        private string PrepareSmbScan(string folder)
        {
            Directory.CreateDirectory(folder);
            // Success is exit code 0 from net. The share name is fixed, so every printer and
            // folder uses the same share, granted in full to the current user.
            return RunNet($"share {ScanShareName}=\"{folder}\" /grant:\"{Environment.UserDomainName}\\{Environment.UserName}\",FULL") ? ScanShareName : null;
        }

        public void CancelSmbScan(IPrinterItem printer)
        {
            // Removes the share by name, whatever folder or printer it served; /y answers net's
            // prompts.
            RunNet($"share {ScanShareName} /delete /y");
        }

        private bool RunNet(string arguments)
        {
            try
            {
                // UseShellExecute must be false for CreateNoWindow to take effect.
                using (var p = Process.Start(new ProcessStartInfo("net", arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    p.WaitForExit();
                    return p.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                log?.LogEvent("net " + arguments + ": " + e.Message, true);
                return false;
            }
        }

        public string Sideload(ISideloadApp app, CancellationTokenSource token)
        {
            return _functions.Sideload(app, token);
        }

        /// <summary>
        /// Some manifest app fits this Windows build.
        /// </summary>
        public bool IsSideloadNeeded()
        {
            // A build that does not parse counts as 0, so only apps with MinBuild of 0 or less
            // fit.
            int.TryParse(_svc.Env.GetCurrentOSBuild(), out int build);
            return _svc.Manifest.GetSideloadApps().Any(a => a.MinBuild <= build);
        }

        public bool NeedToInstallWSDA()
        {
            return IsSideloadNeeded();
        }
    }
}
