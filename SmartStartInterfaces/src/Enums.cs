/// <summary>
/// Declares the value sets shared across the installer's interfaces: install progress steps and
/// outcomes, manifest load results, operating systems, page description languages, driver platform
/// versions, queue item and scan driver states, and the modes, processes and screen states of the
/// setup flow. It holds no logic, so each value's meaning comes from the code that sets or switches
/// on it.
/// </summary>
public enum InstallationState
{
    /// <summary>
    /// No member here sets a value, so each takes its declaration position: WAITING is 0 and is
    /// what an unassigned field of this type holds, and inserting a member shifts every later
    /// number.
    /// </summary>
    WAITING,
    DOWNLOADING_DESKTOP_APP,
    INSTALLING_DESKTOP_APP,
    DOWNLOADING_DRIVER,
    INSTALLING_DRIVER,
    DOWNLOADING_SCAN_DRIVER,
    INSTALLING_SCANNER,
    INSTALLING_QUEUE,
    SUCCESSFULLY_COMPLETED,
    COMPLETED_WITH_ERRORS,
    // More steps the status screens follow; a cancelled install ends in
    // AddPrinterInstallationCancelled and a scan driver install in ScanComplete.
    Initializing, Downloaded, DownloadingFilesComplete, InstallingApplication,
    InstallingPrinterDriverFailDriverDlByEmbSrv, ScanComplete, AddPrinterInstallationCancelled,
    ALREADY_OPENED, DOWNLOADING_PRINT_V4_HFPP_DRIVER, INSTALLING_PRINT_V4_HFPP_DRIVER
}

public enum InstallationStatus
{
    NOT_STARTED,
    SUCCESS,
    FAILURE,
    /// <summary>
    /// INSTALLATION_NOT_NECESSARY is a separate value from SUCCESS, so a check for SUCCESS alone
    /// does not count it.
    /// </summary>
    INSTALLATION_NOT_NECESSARY
}

public enum ManifestSuccess
{
    Success,
    BadParse,
    Abort,
    FailedToLoadManifest,
    NewSoftwareAvailable,
    OlderSoftwareAvailable,
    /// <summary>
    /// SuccessMissingThemeFile is a separate member from Success, so a test for equality with
    /// Success does not include it.
    /// </summary>
    SuccessMissingThemeFile
}

public enum OSTypes
{
    /// <summary>
    /// Unsupported is 0, so an OSTypes field that was never assigned reads as Unsupported.
    /// </summary>
    Unsupported,
    Any,
    Windows7,
    Windows8,
    Windows81,
    Windows10,
    Windows11
}

public enum OperationType
{
    INSTALL_DRIVER,
    INSTALL_QUEUE,
    SIDELOAD
}

public enum PDL
{
    Unknown,
    PS,
    PCL,
    PCL6,
    XPS,
    PDF,
    PCLm
}

public enum PlatformVersion
{
    /// <summary>
    /// This is the only enum here with explicit values, and default(PlatformVersion) is V3.
    /// </summary>
    V3 = 0,
    V4 = 1
}

public enum PrinterItemsChangedReason
{
    PRINTER_DISCOVERED,
    PRINTER_ADDED_MANUALLY,
    FILTER_CHANGED,
    INSTALLATION_COMPLETE,
    UPDATE_UI
}

public enum QueueItemStatus
{
    NEW_QUEUE,
    MISSING_COMPONENTS,
    NEW_SOFTWARE_RECOMMENDED,
    NEW_SOFTWARE_AND_UPDATE,
    UPDATES_AVAILABLE,
    NEW_OR_UPDATE_AVAILABLE,
    NO_SCAN_DRIVER,
    JUST_INSTALLED,
    PREVIOUSLY_INSTALLED,
    ADVANCED,
    NOT_RECOMMENDED,
    NOT_INSTALLED,           // an error occurred trying to install this item
    REINSTALL_AVAILABLE,
    READY_TO_INSTALL,
    READY_TO_UPDATE,
    INSTALLING,              // this item is currently being installed
    UPDATING,                // this item is currently being updated
    WAITING_TO_INSTALL,
    WAITING_TO_UPDATE,
    INSTALL_COMPLETE,
    UPDATE_COMPLETE,
    INSTALL_ERROR,
    UPDATE_ERROR
}

public enum ScanDriverStatus
{
    INSTALLED,
    /// <summary>
    /// The names match ScanStatus but the positions do not: OUT_OF_DATE is 1 here and 2 in
    /// ScanStatus, so converting between the two through their integers changes the meaning.
    /// </summary>
    OUT_OF_DATE,
    NOT_INSTALLED,
    IS_CUSTOM
}

public enum ScanInstallRequestStatus
{
    NOT_SUPPORTED,
    INSTALL_REQUESTED,
    NO_INSTALL_REQUESTED,
    ALREADY_INSTALLED
}

/// <summary>
/// Status Of Scan driver.
/// </summary>
public enum ScanStatus
{
    INSTALLED,
    UNSUPPORTED,
    OUT_OF_DATE,
    INSTALL_REQUIRED,
    CUSTOM_NEED_TWAIN
}

/// <summary>
/// OUTOFDATE (1) and Outdated (4) are distinct members, so comparing against one never matches the
/// other.
/// </summary>
public enum UpToDateStatus
{
    /// <summary>
    /// Outdated is the last member, so it has the largest underlying value. Code that casts
    /// these values to integers should not assume the order ranks how current a component is.
    /// </summary>
    UPTODATE, OUTOFDATE, NOTINSTALLED, UNSUPPORTED, Outdated
}

public enum UpdateType
{
    NONE,
    UPDATE,
    UPDATE_TO_GPD,
    UPDATE_TO_TRADITIONAL,
    INSTALL
}

public enum DRADATIAMode
{
    NORMAL,
    TARGETED,
    MINIMAL,
    QuickSetup,
    DRADATIAModeAutoInstall,
    SALE_AGENT,
    SILENT
}

public enum DradatiaProcess
{
    UNDECIDED,
    OFFLINE,
    MANUAL,
    QUICK,
    ADVANCED,
    TARGETED,
    Setting,
    Searching,
    Select,
    ReadyToInstall,
    QuickSetupInstalling,
    Complete
};

public enum DradatiaState
{
    INITIAL,
    MODEL_SELECTION,
    PRINTER_SELECTION,
    QUICK_INSTALL_STATUS,
    CUSTOM_SETUP_STATUS,
    CUSTOM_INSTALL_STATUS,
    MANUAL_SEARCH_STATUS,
    UPDATE_SETUP_STATUS,
    INSTALL_SCAN_STATUS,
    INSTALLATION_COMPLETE,
    READY_TO_INSTALL,
    READY_TO_CUSTOM_INSTALL,
    READY_TO_UPDATE,
    READY_TO_CUSTOM_UPDATE,
    SET_DRIVER_TYPE_ATTRIBUTE,
    SET_PDL_ATTRIBUTE,
    SET_SCAN_ATTRIBUTE,
    PRINTER_NOT_FOUND,
    FAILURE,
    SPECIAL_MODE_MINIMAL,
    SPECIAL_MODE_TARGETED,
    TARGETED_READY_TO_INSTALL,
    TARGETED_READY_TO_UPDATE,
    TARGETED_READY,
    SETUP_SMB_SCAN,
    CONFIG_SMB_SCAN,
    SCAN_TO_STATUS,
    ENABLE_DEVELOPER_MODE,
    DISABLE_DEVELOPER_MODE,
    INSTALLING_STORE_APP,
    // The screens StateManager maps.
    Eula, BlankStatus, ModelSelection, DeviceSelectionScanning, PrinterNotFound, ManualSearchStatus,
    AlreadyInstalled, DriverUpdate, ReadyToInstallInitial, ReadyToInstallUpdate, ReadyToInstall,
    ReadyToUpdate, StatusInstall, QuickInstallStatus, UpdateQueues, InstallScanStatus,
    CustomSetupStatus, ManualInstall, TargetedStatus, SetupSmbScan, SetupSmbScanPath,
    /// <summary>
    /// InstallationComplete (51) is a separate member from INSTALLATION_COMPLETE (9), as
    /// ReadyToInstall is from READY_TO_INSTALL, so each comparison matches only the exact member
    /// that was set.
    /// </summary>
    InstallationComplete, FailState, NGPSideloadWaitForUSB, NGPSideloadScanUSB, NGPInstallSolution,
    BrowseIP, DriverSelection, DriverSelectionPdl, DriverSelectionScan
}
