/*
 * Installs and queries printer-related software on Windows. It sideloads an app bundle through
 * PowerShell after checking developer mode and trusting its certificate. It adds driver packages,
 * printer drivers, TCP/IP ports and queues through pnputil, WMI and the winspool API, and reads
 * installed driver and desktop software versions from the registry or WMI. It also posts a scan
 * address-book entry to a printer's web endpoint. The constructor stores the service provider, log
 * and environment service in static fields, so all instances share whichever ones were constructed
 * last, and the methods that log or query the environment need some instance to have been
 * constructed first.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Obrefen.Telemetry;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Security;

using System.Threading;
using System.Management.Automation.Runspaces;
using System.IO.Compression;
using System.Diagnostics;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography.X509Certificates;

namespace MeldeBex.Model
{
    public class InstallFunctions : IInstallFunctions
    {
        static IServiceProvider serviceProvider;
        static ILogEvent log;
        static IEnvironmentSvc environmentSvc;


        /// <summary>
        /// Length caps used through ParmWithLength in SendEntryToPrinter; longer values are cut to
        /// the cap, not rejected.
        /// </summary>
        const int MaxScanNameLength = 64;
        const int MaxDisplayNameLength = 255;
        const int MaxEmailLength = 255;
        const int MaxFaxLength = 50;

        public const uint PRINTER_ACCESS_ADMINISTER = 0x00000004;
        public const uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        public const uint PRINTER_ACCESS_USE = 0x00000008;
        /// <summary>
        /// Combines to 0x000F000C; AddQueue puts this in the PRINTER_DEFAULTS it passes to
        /// OpenPrinter so it can write printer data afterwards.
        /// </summary>
        public const uint PRINTER_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED | PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE;

        /// <summary>
        /// Set only by GetInstalledDesktopVersion on the paths that return null; a call that finds
        /// a version leaves it unchanged, so a value from an earlier call can persist.
        /// </summary>
        public Nullable<DesktopApplicationStatus> DesktopStatus { get; set; }
        public bool foo = true;
        RemoteCertificateValidationCallback ValidateAll = (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
        {
            return true; // **** Always accept
        };
        public InstallFunctions(IServiceProvider sp, ILogEvent logEvent, IEnvironmentSvc environment)
        {
            serviceProvider = sp;
            // The log is resolved from the service provider; the logEvent argument itself is not
            // stored.
            log = serviceProvider.GetService(typeof(ILogEvent)) as ILogEvent;
            environmentSvc = environment;
        }

        /// <summary>
        /// Used as a pair by AddDriverToStore so that a 32-bit process launching pnputil reaches
        /// the native System32 rather than the redirected folder; the setting applies per thread.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        /// <summary>
        /// Returns nonzero on success, which is what AddQueue tests before writing printer data.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int OpenPrinter([MarshalAs(UnmanagedType.LPWStr)] string pPrinterName, out IntPtr phPrinter, IntPtr pDefaults);

        /// <summary>
        /// Type 1 is REG_SZ and cbData is a byte count, so callers pass UTF-16 length including the
        /// terminating null.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int SetPrinterDataExW(IntPtr hPrinter, [MarshalAs(UnmanagedType.LPWStr)] string KeyName, [MarshalAs(UnmanagedType.LPWStr)] string ValueName, int Type, IntPtr pData, int cbData);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int ClosePrinter(IntPtr hPrinter);


        //struct so that I can write c# that is like an old-fashioned C
        public struct PRINTER_DEFAULTS
        {
            /// <summary>
            /// Layout mirrors the native PRINTER_DEFAULTS; AddQueue leaves both pointers zero and
            /// sets only DesiredAccess.
            /// </summary>
            public IntPtr pDatatype; //LPTSTR
            public IntPtr pDevMode;  //LPDEVMODE
            public uint DesiredAccess; //ACCESS_MASK
        }

        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVNODES_CHANGED = 0x0007;


        /// <summary>
        /// Reports developer mode as on whenever Get-WindowsDeveloperLicense runs without throwing,
        /// and off on any exception; the objects it returns are not inspected.
        /// </summary>
        public bool GetDeveloperMode()
        {
            using (PowerShell ps = PowerShell.Create())
            {
                try
                {
                    ps.AddCommand("Get-WindowsDeveloperLicense");
                    ps.Invoke();
                    return true;                // this got invoked, yes dev  mode
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }

        //this looks strange because the programmatic UI "may have failed"
        public Nullable<bool> SetDeveloperMode(bool shouldBeDeveloper, CancellationTokenSource token)
        {
            // Polls about once per second until the observed mode equals shouldBeDeveloper or the
            // token is cancelled. The registration dialog is launched at most once per call,
            // because the programmatic route may fail or be dismissed; after that the loop only
            // re-checks, for example while the user finishes the dialog.
            bool developerModeProgramEnablementLaunched = false;
            int trys = 0;
            Nullable<bool> isDeveloperMode = null;
            while (isDeveloperMode == null || shouldBeDeveloper != (bool)isDeveloperMode)
            {
                // Cancellation before the first check returns null; later it returns the last
                // observed state.
                if (token.IsCancellationRequested)
                    return isDeveloperMode;
                isDeveloperMode = GetDeveloperMode();
                if (isDeveloperMode == shouldBeDeveloper)
                    return shouldBeDeveloper;
                trys++;   // in case developer mode could not happen programatically - get the licensing trys
                // Only the first mismatch launches Show-WindowsDeveloperLicenseRegistration; later
                // iterations just poll.
                if (!developerModeProgramEnablementLaunched && isDeveloperMode != shouldBeDeveloper)
                {
                    using (PowerShell ps = PowerShell.Create())
                    {
                        try
                        {
                            developerModeProgramEnablementLaunched = true;
                            ps.AddCommand("Show-WindowsDeveloperLicenseRegistration");
                            ps.Invoke();
                        }
                        catch (Exception e)
                        {
                            // drop it, just continue
                        }
                    }
                }
                // A match has already returned above, so this pause always runs and keeps the loop
                // from spinning while the state changes outside this process.
                if (shouldBeDeveloper != isDeveloperMode)
                    Thread.Sleep(1000);
            }
            return isDeveloperMode;
        }

        /// <summary>
        /// Steps run in a fixed order: optional removal of an older version, developer-mode check,
        /// certificate trust, then bundle install by script, with cancellation checked between
        /// them. Results and most failures are accumulated as text in msg and returned; an
        /// exception escaping the inner try block is instead returned as the where label plus its
        /// message, dropping msg.
        /// </summary>
        public string Sideload(ISideloadApp app, CancellationTokenSource token)
        {
            StringBuilder msg = new StringBuilder(500);
            string where = "outside";
            HashSet<string> certPasswords = new HashSet<string>();
            try
            {
                where = "Get-Appx";
                if (app.RemoveOld)
                    msg.Append(RemoveOldAppIfItExists(app));

                if (token.IsCancellationRequested)
                {
                    msg.Append("Cancelled");
                    return msg.ToString();
                }

                // Without developer mode the method cancels the shared token itself, so other work
                // observing the same source also stops.
                if (!GetDeveloperMode())
                {
                    msg.Append("Cancelled - developer Mode not on");
                    token.Cancel();
                    return msg.ToString();
                }

                if (token.IsCancellationRequested)
                {
                    msg.Append("Cancelled");
                    return msg.ToString();
                }

                // Certificate handling is skipped entirely when no CertificatePath is given.
                if (!string.IsNullOrEmpty(app.CertificatePath) && !certPasswords.Contains(app.CertificatePath))
                {
                    bool has = false;

                    // does this look cheesy?  says we do have have.
                    if (app.Thumbprint != null)
                    {
                        using (PowerShell ps = PowerShell.Create())
                        {
                            // PowerShellLiteral quotes the path so the thumbprint stays inside one
                            // string literal in the script.
                            string thumbprintPath = PowerShellLiteral(@"Cert:\LocalMachine\TrustedPeople\" + app.Thumbprint);
                            ps.AddScript($@"
$cert = Get-ChildItem -LiteralPath {thumbprintPath}
$cert.Thumbprint
 ");
                            Collection<PSObject> rets = ps.Invoke();
                            msg.Append("Get-ChildItem Cert:" + app.Thumbprint + ": ");
                            foreach (PSObject i in rets)
                            {
                                if (i != null)
                                {
                                    has = true;      // knew about it
                                    msg.Append(i.ToString());
                                }
                            }
                            msg.AppendLine();
                        }
                    }
                    // didnt find from the get-childitem?  then just install
                    if (!has)
                    {
                        // A missing file is only noted in msg; certutil is still run afterwards.
                        if (!File.Exists(app.CertificatePath))
                        {
                            msg.AppendLine("Certificate File does not exist:" + app.CertificatePath);
                        }

                        using (PowerShell ps = PowerShell.Create())
                        {
                            // certutil -addStore TrustedPeople puts the .cer into the machine
                            // TrustedPeople store, the same store the thumbprint lookup reads.
                            ps.AddScript($@"
certutil.exe -addStore TrustedPeople  {PowerShellLiteral(app.CertificatePath)}
 ");
                            msg.Append("certutil.exe -addStore: ");
                            foreach (PSObject i in ps.Invoke())
                            {
                                msg.Append(i.ToString());
                                msg.Append(" ");
                            }
                            msg.AppendLine();
                        }
                    }
                }

                if (token.IsCancellationRequested)
                {
                    msg.Append("Cancelled");
                    return msg.ToString();
                }

                where = "outside";

                try
                {
                    // ARM64 is tested before the 64-bit check because an ARM64 OS also reports
                    // Is64BitOperatingSystem. Example: PackagePath C:\pkg on a 64-bit Intel OS
                    // gives the folder C:\pkg\x64.
                    String architecture = "x86";

                    if (environmentSvc.IsArm64Device())
                    {
                        architecture = "ARM64";
                    }
                    else if (Environment.Is64BitOperatingSystem == true)
                        architecture = "x64";


                    string architectureFolder = app.PackagePath + "\\" + architecture;
                    DirectoryInfo directory = new DirectoryInfo(architectureFolder);
                    // Exactly one .msixbundle is preferred; with zero or several, exactly one
                    // .appxbundle is required instead. Example: two .msixbundle files and one
                    // .appxbundle installs the .appxbundle. A missing architecture folder throws
                    // here and is reported by the inner catch.
                    FileInfo[] bundles = directory.GetFiles("*.msixbundle");
                    if (bundles.Length != 1)
                    {
                        bundles = directory.GetFiles("*.appxbundle");
                        if (bundles.Length != 1)
                        {
                            msg.AppendLine(architectureFolder + " not unique msixbundle or appxbundle");
                            return msg.ToString();
                        }
                    }
                    String appPackagePath = bundles[0].FullName;
                    String appDependencies = architectureFolder + "\\Dependencies";

                    // The Dependencies folder must exist, even if empty, before the script is run.
                    if (!Directory.Exists(appDependencies))
                    {
                        msg.AppendLine(architectureFolder + " no Dependencies subdirectory");
                        return msg.ToString();
                    }


                    // The script works out the native architecture itself, through IsWow64Process2
                    // or else environment variables. It collects neutral packages plus matching
                    // subfolders, for example x86 and x64 on amd64 or x86, arm and arm64 on arm64,
                    // then calls Add-AppxPackage. Paths are inserted through PowerShellLiteral,
                    // braces are doubled because this is an interpolated C# string, and its
                    // log.txt is written to the current directory.
                    string powershellText = $@"
# This is based on the Add-AppxDevPackage.ps1 PowerShell script designed to install app
# packages created by Visual Studio for developers. 
#
# It has been modified (see Alex Sample for questions) to be run from Titan,
# which takes over some of the functions of the original script...primarily the 
# installing of certificates, which does not need to be repeated for each
# printer installed (and any output, which is logged)
#
# Visual Studio supplies this script in the folder generated with its
# ""Prepare Package"" command.  The same folder will also contain the app
# package (a .appx file), the signing certificate (a .cer file), and a
# ""Dependencies"" subfolder containing all the framework packages used by the
# app.
#
# This script simplifies installing these packages by automating the
# following functions:
#   1. Prompt the user to acquire a developer license 
#   2. Find dependency packages that are applicable to the operating system's
#      CPU architecture
#   3. Install the package along with all applicable dependencies
#
Write-Output ""Starting at $([DateTime]::Now)"">log.txt

# .Link
# http://go.microsoft.com/fwlink/?LinkId=243053

$GetDeveloperLicense = $false

function PrintMessageAndExit($ErrorMessage, $ReturnCode = 1)
{{
    $Error[0].Exception.Message >>log.txt
    Write-Output $ErrorMessage >> log.txt
    exit $ReturnCode
}}

$ErrorActionPreference = ""Stop""

$ScriptDir = Get-Location
$ScriptPath = ""$ScriptDir\Add-AppDevPackage.ps1""

$IMAGE_FILE_MACHINE_i386  = 0x014c
$IMAGE_FILE_MACHINE_AMD64 = 0x8664
$IMAGE_FILE_MACHINE_ARM64 = 0xAA64
$IMAGE_FILE_MACHINE_ARM   = 0x01c0
$IMAGE_FILE_MACHINE_THUMB = 0x01c2
$IMAGE_FILE_MACHINE_ARMNT = 0x01c4

# First try to use IsWow64Process2 to determine the OS architecture
try
{{
    $IsWow64Process2_MethodDefinition = @""
[DllImport(""kernel32.dll"", SetLastError = true)]
public static extern bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine);
""@

    $Kernel32 = Add-Type -MemberDefinition $IsWow64Process2_MethodDefinition -Name ""Kernel32"" -Namespace ""Win32"" -PassThru

    $Proc = Get-Process -id $pid
    write-output ""proc=$proc"" >>log.txt
    $processMachine = New-Object uint16
    $nativeMachine = New-Object uint16

    $Res = $Kernel32::IsWow64Process2($Proc.Handle, [ref] $processMachine, [ref] $nativeMachine)
    if ($Res -eq $True)
    {{
        Write-Output ""IsWow64 $Res"" >> log.txt
        switch ($nativeMachine)
        {{
            $IMAGE_FILE_MACHINE_i386  {{ $ProcessorArchitecture = ""x86"" }}
            $IMAGE_FILE_MACHINE_AMD64 {{ $ProcessorArchitecture = ""amd64"" }}
            $IMAGE_FILE_MACHINE_ARM64 {{ $ProcessorArchitecture = ""arm64"" }}
            $IMAGE_FILE_MACHINE_ARM   {{ $ProcessorArchitecture = ""arm"" }}
            $IMAGE_FILE_MACHINE_THUMB {{ $ProcessorArchitecture = ""arm"" }}
            $IMAGE_FILE_MACHINE_ARMNT {{ $ProcessorArchitecture = ""arm"" }}
        }}
    }}
}}
catch
{{
    # Ignore exception and fall back to using environment variables to determine the OS architecture
}}

Write-Output ""ProcessorArchitecture=$ProcessorArchitecture"" >> log.txt
if ($null -eq $ProcessorArchitecture)
{{
    $ProcessorArchitecture = $Env:Processor_Architecture

    # Getting $Env:Processor_Architecture on arm64 machines will return x86.  So check if the environment
    # variable ""ProgramFiles(Arm)"" is also set, if it is we know the actual processor architecture is arm64.
    # The value will also be x86 on amd64 machines when running the x86 version of PowerShell.
    if ($ProcessorArchitecture -eq ""x86"")
    {{
        if ($null -ne ${{Env:ProgramFiles(Arm)}})
        {{
            $ProcessorArchitecture = ""arm64""
        }}
        elseif ($null -ne ${{Env:ProgramFiles(x86)}})
        {{
            $ProcessorArchitecture = ""amd64""
        }}
    }}
}}


#
# Finds all applicable dependency packages according to OS architecture, and
# installs the developer package with its dependencies.  The expected layout
# of dependencies is:
#
# <current dir>
#     \Dependencies
#         <Architecture neutral dependencies>.appx\.msix
#         \x86
#             <x86 dependencies>.appx\.msix
#         \x64
#             <x64 dependencies>.appx\.msix
#         \arm
#             <arm dependencies>.appx\.msix
#         \arm64
#             <arm64 dependencies>.appx\.msix
#
function InstallPackageWithDependencies
{{
    $DependencyPackagesDir = {PowerShellLiteral(appDependencies)}
    Write-Output ""DependencyPackagesDir=$DependencyPackagesDir"" >>log.txt
    $DependencyPackages = @()
    if (Test-Path $DependencyPackagesDir)
    {{
        # Get architecture-neutral dependencies
        $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""*.appx"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
        $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""*.msix"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}

        # Get architecture-specific dependencies
        if (($ProcessorArchitecture -eq ""x86"" -or $ProcessorArchitecture -eq ""amd64"" -or $ProcessorArchitecture -eq ""arm64"") -and (Test-Path (Join-Path $DependencyPackagesDir ""x86"")))
        {{
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""x86\*.appx"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""x86\*.msix"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
        }}
        if (($ProcessorArchitecture -eq ""amd64"") -and (Test-Path (Join-Path $DependencyPackagesDir ""x64"")))
        {{
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""x64\*.appx"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""x64\*.msix"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
        }}
        if (($ProcessorArchitecture -eq ""arm"" -or $ProcessorArchitecture -eq ""arm64"") -and (Test-Path (Join-Path $DependencyPackagesDir ""arm"")))
        {{
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""arm\*.appx"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""arm\*.msix"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
        }}
        if (($ProcessorArchitecture -eq ""arm64"") -and (Test-Path (Join-Path $DependencyPackagesDir ""arm64"")))
        {{
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""arm64\*.appx"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
            $DependencyPackages += Get-ChildItem (Join-Path $DependencyPackagesDir ""arm64\*.msix"") | Where-Object {{ $_.Mode -NotMatch ""d"" }}
        }}
    }}
    $DeveloperPackagePath = {PowerShellLiteral(appPackagePath)}
    Write-Output InstallingPackage >>log.txt

    $AddPackageSucceeded = $False
    try
    {{
        if ($DependencyPackages.FullName.Count -gt 0)
        {{
            Write-Output DependenciesFound >>log.txt
            $DependencyPackages.FullName
            Add-AppxPackage -Path $DeveloperPackagePath -DependencyPath $DependencyPackages.FullName -ForceApplicationShutdown
        }}
        else
        {{
            Add-AppxPackage -Path $DeveloperPackagePath -ForceApplicationShutdown
        }}
        $AddPackageSucceeded = $?
    }}
    catch
    {{
        $Error[0] # Dump details about the last error
    }}

    if (!$AddPackageSucceeded)
    {{
        PrintMessageAndExit ""Add package failed - noinstall""
    }}
}}

write-output ""functions processed"" >>log.txt

#
# Main script entry point
#
InstallPackageWithDependencies
PrintMessageAndExit ""Success!""
";

                    // Every output object becomes its own line, including the dependency path list
                    // the script writes and any ErrorRecord its catch block emits.
                    Collection<PSObject> results;
                    using (PowerShell ps = PowerShell.Create())
                    {
                        ps.AddScript(powershellText);

                        results = ps.Invoke();
                        msg.AppendLine("Script:");

                        foreach (PSObject i in results)
                        {
                            msg.AppendLine(i.ToString());
                        }
                    }
                    // The script's catch passes on the error record of a failed Add-AppxPackage.
                    msg.AppendLine(results.Any(i => i?.BaseObject is ErrorRecord) ? "Add package failed - noinstall" : "Successful installation");
                }
                catch (Exception e)
                {
                    // Failures in bundle lookup or script execution become text in msg rather than
                    // exceptions.
                    msg.AppendLine(e.Message);
                }

                return msg.ToString();
            }
            catch (Exception e)
            {
                // where reads Get-Appx for failures in the removal, developer-mode and certificate
                // steps; the later steps have their own catch.
                return where + " exception:" + e.Message;
            }
        }

        /// <summary>
        /// Builds a single-quoted PowerShell literal, in which only quote characters are special;
        /// ASCII and typographic single quotes are all doubled because PowerShell treats each as a
        /// quote. Example: O'Neil becomes 'O''Neil', and null becomes ''.
        /// </summary>
        static string PowerShellLiteral(string value)
        {
            return "'" + Regex.Replace(value ?? "", "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }

        /// <summary>
        /// When several packages share the name, the last one returned is kept. An installed
        /// version equal to AppVersion is left in place; any other version, older or newer, is
        /// removed. A version string that Version cannot parse throws through to Sideload's outer
        /// handler.
        /// </summary>
        private string RemoveOldAppIfItExists(ISideloadApp app)
        {
            PSObject appPS = null;
            StringBuilder msg = new StringBuilder(200);
            using (PowerShell ps = PowerShell.Create())
            {
                ps.AddCommand("Get-AppxPackage");
                ps.AddParameter("Name", app.Name);
                msg.Append("Get-AppxPackage: ");
                foreach (PSObject i in ps.Invoke())
                {
                    appPS = i;
                }
            }
            if (appPS != null)
            {
                string v = appPS.Properties["Version"].Value.ToString();
                msg.AppendLine(string.Format("Has old app = {0} version = {1}", appPS, v));
                Version appv = new Version(v);
                if (appv == app.AppVersion)
                {
                    msg.AppendLine("already installed, done");
                    return msg.ToString();
                }
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddCommand("Remove-AppxPackage");
                    ps.AddParameter("Package", appPS);
                    ps.Invoke();
                }
                msg.AppendLine("Removed old app");
            }

            return msg.ToString();
        }

        /// <summary>
        /// Launches the file through the shell with /qn, the Windows Installer quiet no-UI switch,
        /// blocks until it exits and returns its exit code.
        /// </summary>
        public int InstallDesktopApplication(string desktopAppFileName, string desktopAppPath)
        {
            Process process = new Process
            {
                StartInfo = { UseShellExecute = true, FileName = desktopAppFileName, Arguments = "/qn", WorkingDirectory = desktopAppPath }
            };
            process.Start();
            process.WaitForExit();
            return process.ExitCode;

        }

        /// <summary>
        /// Redirection is disabled only around the pnputil launch and restored on the same thread
        /// before returning; pnputil -a adds the INF package to the driver store and its exit code
        /// is returned.
        /// </summary>
        public int AddDriverToStore(string infFileName, bool disableRedirection)
        {
            IntPtr OldValue = IntPtr.Zero;
            if (disableRedirection)
                _ = Wow64DisableWow64FsRedirection(ref OldValue);

            // Add the driver package to the driver store using pnputil
            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            // Quoting keeps an INF path containing spaces as a single argument.
            process.StartInfo.Arguments = "-a \"" + infFileName + "\"";
            process.StartInfo.FileName = "pnputil";
            process.Start();
            process.WaitForExit();

            if (disableRedirection)
            {
                _ = Wow64RevertWow64FsRedirection(OldValue);
            }

            if (process.HasExited)
                return process.ExitCode;
            else
                return 1959;
        }

        /// <summary>
        /// Calls the static WMI method Win32_PrinterDriver.AddPrinterDriver with a locally built
        /// instance as its DriverInfo argument; that instance is never saved itself. FilePath is
        /// the INF's folder, so driver files are looked up beside the INF. The result is the
        /// method's ReturnValue, where zero follows the WMI success convention.
        /// </summary>
        public uint AddPrinterDriver(string name, int version, string path)
        {
            //
            // The class in SDI may be odd, but the issue is that ADD_PRINTER_DRIVER wants
            // an object that overrides a string specific to it's class and the .Net classes
            // do not have these specialized Get / Set - so we need to do our own
            //
            ConnectionOptions conn = new ConnectionOptions();
            ManagementClass managementClass = new ManagementClass(new ManagementScope(@"\root\cimv2", conn), new ManagementPath("Win32_PrinterDriver"), null);

            //
            // This object is of the specific class we are using
            //
            ManagementObject driverInfo = managementClass.CreateInstance();
            driverInfo["Name"] = name;
            driverInfo["Version"] = version;

            driverInfo["InfName"] = path;
            driverInfo["FilePath"] = Path.GetDirectoryName(path);

            //
            // Then you add it to ther parameters
            //
            ManagementBaseObject MethodParams = managementClass.GetMethodParameters("AddPrinterDriver");
            MethodParams["DriverInfo"] = driverInfo;

            //
            // Invoke and then we are done...well, check the return value
            //
            ManagementBaseObject Result = managementClass.InvokeMethod("AddPrinterDriver", MethodParams, null);
            // The output parameter names are logged before ReturnValue is read, which helps when
            // that property is absent and the cast fails.
            string propertyNames = string.Join(", ", Result.Properties.Cast<PropertyData>().Select(q => q.Name));
            log.LogEvent("Properties:" + propertyNames, false);

            return (uint)Result.Properties["ReturnValue"].Value;
        }

        /// <summary>
        /// Only the text before the first comma of driverId is the driver name. It walks HKLM
        /// Print\Environments\&lt;environment&gt;\Drivers\&lt;version&gt;\&lt;driver&gt;, stops at
        /// the first match, and returns that key's DriverVersion or null when no key matches.
        /// </summary>
        public string GetInstalledVersion(string driverId)
        {                    
            string queryDriver = driverId.Split(',')[0];

            string DriverVersion = null;

            RegistryKey driverStore = Registry.LocalMachine;

            bool isMissing = true;
            RegistryKey env = driverStore.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Environments");
            foreach (string envKey in env.GetSubKeyNames())
            {
                RegistryKey versions = env.OpenSubKey(envKey + "\\" + "Drivers");
                foreach (string versionKey in versions.GetSubKeyNames())
                {
                    RegistryKey drivers = versions.OpenSubKey(versionKey);

                    foreach (string thisDriver in drivers.GetSubKeyNames())
                    {
                        if (thisDriver == queryDriver)
                        {
                            DriverVersion = drivers.OpenSubKey(thisDriver).GetValue("DriverVersion").ToString();
                            // Version-3 drivers whose name contains obrefen have their stored
                            // string reshaped. Example: 612.1503 gives parts 612 and 1503, which
                            // become 6 + . + 12 + . + 15 + . + 3 = 6.12.15.3. A non-numeric second
                            // part parses as 0 and gives .0.0 at the end.
                            if (versionKey == "Version-3" && queryDriver.ToLowerInvariant().Contains("obrefen"))
                            {
                                // Convert the version back to the format expected by the PrintDriverListEntry class
                                string[] parts = DriverVersion.Split('.');
                                int lowComponent;
                                int.TryParse(parts[1], out lowComponent);

                                DriverVersion = parts[0][0].ToString() + "." + parts[0].Substring(1) + "." + (lowComponent / 100).ToString() + "." + (lowComponent % 100).ToString();
                            }
                            isMissing = false;
                            break;
                        }
                    }
                    drivers.Close();
                    if (!isMissing) break;
                }
                versions.Close();
                if (!isMissing) break;
            }
            env.Close();

            return DriverVersion;
        }

        /// <summary>
        /// Prefers InstallerVersion from a matching HKCU key under either company path, and falls
        /// back to a Win32_Product scan when no key is found or bUseReg is false. A product whose
        /// Name contains Print Experience returns its Version. Null means unsupported or not
        /// installed, and DesktopStatus records which.
        /// </summary>
        public string GetInstalledDesktopVersion(bool bUseReg = true)
        {          
            OSTypes osType = environmentSvc.GetCurrentOSType();
            if (osType == OSTypes.Unsupported)
            {
                log.LogEvent("Desktop Application: OS does not support", false);
                DesktopStatus = DesktopApplicationStatus.NOT_APPLICABLE;
                return null;
            }

            // !!!!!WARNING!!! The following logic is a replication of logic for an old issue with the
            //                 desktop printer driver that was released as a Preview.
            //                 If the reg key is not found a poorly performing WMI query is used to determine the installed version of desktop app.
            //                 However the response of the WMI query could fail if WMI is corrupted and the desktop printer driver could be installed
            //                 Returning a null value for the DriverVersion will indicate that there is no driver installed and therefor update the SST device status

            using (RegistryKey eipKey = ScanForDesktopKey(@"SOFTWARE\Obrefen Corporation") ?? ScanForDesktopKey(@"SOFTWARE\Obrefen"))
            {

                // bUseReg false forces the WMI path even when a key exists; the key is still
                // disposed by the using.
                if (eipKey == null || !bUseReg)
                {
                
                    try
                    {
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Product");
                        foreach (ManagementObject o in searcher.Get())
                        {
                            if (o["Name"] != null && o["Name"].ToString().Contains("Print Experience"))
                            {
                                return o["Version"].ToString();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.LogEvent("Desktop Application: ManagementObjectSearcher failed with exception=" + e.Message, false);
                    }

                    log.LogEvent("Desktop Application: not installed", false);
                    DesktopStatus = DesktopApplicationStatus.NOT_INSTALLED;
                    return null;
                }

                // A key without InstallerVersion counts as not installed, and WMI is not
                // consulted.
                var DriverVersion = eipKey.GetValue("InstallerVersion");

                if (DriverVersion == null)
                {
                    log.LogEvent("Desktop Application: not installed", false);
                    DesktopStatus = DesktopApplicationStatus.NOT_INSTALLED;
                    return null;
                }

                return DriverVersion.ToString();
            }
        }

        /// <summary>
        /// Looks one level under HKCU\path for the first subkey whose name contains the phrase
        /// followed by a space, with optional digits and dots after it; the match is unanchored.
        /// Example: Obrefen Desktop Print Experience 3.1 matches. Subkeys are taken in enumeration
        /// order, so with several versions the first listed one wins. The returned key is read-only
        /// and the caller disposes it.
        /// </summary>
        private Microsoft.Win32.RegistryKey ScanForDesktopKey(string path)
        {
            // Rely on the "Friendly Name" for desktop software
            Regex rxName = new Regex("Obrefen (Desktop )?Print Experience (\\d|\\.)*");

            // Attempt to find the latest version
            string[] subKeys;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                subKeys = key?.GetSubKeyNames();
            if (subKeys == null)
                return null;

            foreach (string x in subKeys)
            {
                if (rxName.IsMatch(x))
                    return Registry.CurrentUser.OpenSubKey(path + "\\" + x);
            }
            return null;
        }


        public string GetPortName(IInstallationItem installationItem, string baseName, ref bool IsSuccessful)
        {
            string portName = baseName;
            try
            {
                int iteration = 0;
                while (true)
                {
                    // Backslashes are escaped before quotes so the added escape backslashes are
                    // not doubled again; both are needed because the name sits inside a quoted WQL
                    // string.
                    string escapedPortName = (portName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                    var portsFound = new ManagementObjectSearcher(@"root\CIMV2",
                                 $"SELECT * FROM Win32_TCPIPPrinterPort WHERE Name='{escapedPortName}'");

                    if (portsFound.Get().Count == 0)
                        break;

                    iteration++;
                    portName = $"{baseName}_{iteration}";
                }
                return portName;
            }
            catch (Exception e)
            {
                installationItem.QueueStatusDescription = "get-printerport failed:" + e.Message;
                IsSuccessful = false;
                return baseName;
            }

        }

        /// <summary>
        /// Creates or updates a raw TCP port on 9100, where Protocol 1 means RAW in
        /// Win32_TCPIPPrinterPort, with SNMP disabled. Failures return false with the exception
        /// message instead of throwing.
        /// </summary>
        public bool AddPort(string portName, string address, out string errorMessage)
        {
            try
            {
                errorMessage = null;
                ConnectionOptions conn = new ConnectionOptions();
                ManagementClass managementClass = new ManagementClass(new ManagementScope(@"\root\cimv2", conn), new ManagementPath("Win32_TCPIPPrinterPort"), null);

                //
                // This object is of the specific class we are using
                //
                ManagementObject portInfo = managementClass.CreateInstance();
                portInfo["Name"] = portName;
                portInfo["HostAddress"] = address;
                portInfo["PortNumber"] = 9100;
                portInfo["Protocol"] = 1;
                portInfo["SNMPCommunity"] = "public";
                portInfo["SNMPEnabled"] = false;
                portInfo["SNMPDevIndex"] = 1;

                portInfo.Put(new PutOptions { Type = PutType.UpdateOrCreate });
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                log.LogEvent("Error Add PrinterPort " + portName + ":" + e.Message, true);

                return false;
            }
        }
        /// <summary>
        /// The value is passed unchanged to -IppURL, and non-terminating errors written by
        /// Add-Printer are not inspected.
        /// </summary>
        public void AddIPPPrintQueue(string ipOrHostName)
        {
            using (var add_printer = PowerShell.Create())
            {
                add_printer.AddCommand("Add-Printer");
                add_printer.AddParameter("IppURL", ipOrHostName);
                add_printer.Invoke();
                add_printer.Commands.Clear();
            }

        }

        /// <summary>
        /// First creates or updates the Win32_Printer instance through WMI, then opens the new
        /// queue by name with full access to write PnPData values. The queue then carries a WSD
        /// hardware id, manufacturer and OEM URL. Example: pnpId X gives the HardWareId wsdprint\X.
        /// </summary>
        public bool AddQueue(string queueName, string driverName, string portName, string pnpId)
        {
            ConnectionOptions conn = new ConnectionOptions();
            ManagementClass managementClass = new ManagementClass(new ManagementScope(@"\root\cimv2", conn), new ManagementPath("Win32_Printer"), null);

            //
            // This object is of the specific class we are using
            //
            ManagementObject printerInfo = managementClass.CreateInstance();
            printerInfo["DeviceID"] = queueName;
            printerInfo["DriverName"] = driverName;
            printerInfo["PortName"] = portName;

            printerInfo.Put(new PutOptions { Type = PutType.UpdateOrCreate });

            PRINTER_DEFAULTS defaults;
            defaults.pDatatype = IntPtr.Zero;
            defaults.pDevMode = IntPtr.Zero;
            defaults.DesiredAccess = PRINTER_ALL_ACCESS;

            // The struct is copied to unmanaged memory because OpenPrinter takes its defaults as a
            // raw pointer; the block is freed at the end.
            int defaultsSize = Marshal.SizeOf(defaults);

            IntPtr ptrStruct = Marshal.AllocHGlobal(defaultsSize);
            // Marshal the structure to unmanaged memory
            Marshal.StructureToPtr(defaults, ptrStruct, false);

            if (OpenPrinter(queueName, out var hPrinter, ptrStruct) != 0)
            {
                var embeddedId = "wsdprint\\" + pnpId;
                IntPtr hardwareIdBuf = Marshal.StringToHGlobalUni(embeddedId);
                var manufacturer = "Obrefen";
                IntPtr manufacturerIdBuf = Marshal.StringToHGlobalUni(manufacturer);
                var manufacturerLink = "http://www.vendor.example";
                System.IntPtr manufacturerLinkBuf = Marshal.StringToHGlobalUni(manufacturerLink);

                // Byte counts are UTF-16 length plus the terminating null that StringToHGlobalUni
                // writes. Example: Obrefen has 7 characters, so 16 bytes.
                SetPrinterDataExW(hPrinter, "PnPData", "HardWareId", 1, hardwareIdBuf, (embeddedId.Length + 1) * 2);
                SetPrinterDataExW(hPrinter, "PnPData", "Manufacturer", 1, manufacturerIdBuf, (manufacturer.Length + 1) * 2);
                SetPrinterDataExW(hPrinter, "PnPData", "OEM URL", 1, manufacturerLinkBuf,
                    (manufacturerLink.Length + 1) * 2);

                Marshal.FreeHGlobal(hardwareIdBuf);
                Marshal.FreeHGlobal(manufacturerIdBuf);
                Marshal.FreeHGlobal(manufacturerLinkBuf);
                Console.WriteLine("Freed variables");
            }
            ClosePrinter(hPrinter);
            Marshal.FreeHGlobal(ptrStruct);
            return true;
        }

        /// <summary>
        /// Builds one address-book entry from parms, each field trimmed by ParmWithLength, and
        /// POSTs it as JSON to /v2/user on the printer. Returns shareName only when the body is
        /// exactly Successful Operation, otherwise an empty string. For a WebException it also sets
        /// parms[Status] from the error body; other exceptions, such as a missing ScanLoginName
        /// key, propagate to the caller.
        /// </summary>
        public string SendEntryToPrinter(IPrinterItem printer, Dictionary<string, string> parms, string shareName, string[] bugs)
        {
            try
            {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                string protocol = "https";           // default

                //Obrefen - workflow scanning path requires that the string must be < 64 characters
                //Obrefen Desktop Software will check for the length of the parameters its sending before entering.
                entry["LastName"] = ParmWithLength(parms, "LastName", MaxScanNameLength);
                entry["FirstName"] = ParmWithLength(parms, "FirstName", MaxScanNameLength);
                entry["DisplayName"] = ParmWithLength(parms, "DisplayName", MaxDisplayNameLength);              // limitation of print
                // ScanNickName reuses DisplayName, but cut to the 64-character scan limit instead
                // of 255.
                entry["ScanNickName"] = ParmWithLength(parms, "DisplayName", MaxScanNameLength); // need for workflow post-processing                 
                entry["E-mailAddress"] = ParmWithLength(parms, "E-mailAddress", MaxEmailLength);
                entry["FaxNumber"] = ParmWithLength(parms, "FaxNumber", MaxFaxLength);  // also MaxScanNameLength + "-LocalFax" limitation
                entry["Company"] = ParmWithLength(parms, "Company", MaxScanNameLength);
                entry["ScanSMBShare"] = shareName;
                entry["ScanDocumentPath"] = "";
                entry["ScanLoginName"] = parms["ScanLoginName"]; // limited to 20 characters
                // The password is sent as Base64 of its UTF-8 bytes.
                entry["ScanLoginPassword"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(parms["ScanLoginPassword"]));
                entry["ScanTransferProtocol"] = 3;          // 0 = HTTP, 1= HTTPS, 3 = SMB v2
                entry["ScanServerPort"] = 445;
                // The local host name tells the printer which SMB server on port 445 holds
                // shareName.
                entry["ScanServerAddress"] = Dns.GetHostName();

                // tweaks to force protocol due to Bugs in firmware
                if (bugs.Contains("http"))
                    protocol = "http";
                if (bugs.Contains("protocol"))
                    entry["ScanTransferProtocol"] = "3";
                if (bugs.Contains("port"))
                    entry["ScanServerPort"] = "445";

                // Create the web request
                HttpWebRequest request = WebRequest.Create(protocol + "://" + printer.IpAddress + "/v2/user") as HttpWebRequest;
                request.ServerCertificateValidationCallback = ValidateAll;

                // Set type to POST
                request.ContentType = "application/json";
                request.Accept = "application/xml";
                request.Method = "POST";

                if (bugs.Contains("devapi"))
                    request.Headers["X-API-Key"] = "<DEV_API_KEY>";
                else
                    request.Headers["X-API-Key"] = "<API_KEY>";

                // The endpoint receives an array, so the single entry is wrapped and serialises as
                // [{...}].
                Dictionary<string, object>[] superEntry = new Dictionary<string, object>[] { entry };
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    string json = JsonConvert.SerializeObject(superEntry);
                    streamWriter.Write(json);
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var readStr = streamReader.ReadToEnd();
                    // Any other body clears shareName, signalling failure to the caller without
                    // setting Status.
                    if (readStr != "Successful Operation")
                        shareName = "";
                }
            }
            catch (WebException e)
            {
                log.LogEvent(e.Message ?? "", false);
                // Error bodies are compared exactly. Example: User already exists. sets Status to
                // duplicatedisplayname, while no response or any other text gives error.
                string readStr = e.Response == null ? "" : new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                if (readStr == "Addressbook is full.")
                    parms["Status"] = "bookfull";
                else if (readStr == "User already exists.")
                    parms["Status"] = "duplicatedisplayname";
                else
                    parms["Status"] = "error";
                shareName = "";
            }

            return shareName;
        }

        /// <summary>
        /// Keeps at most length UTF-16 characters, so a 70-character LastName with length 64 keeps
        /// the first 64; a null value becomes empty, but a missing key throws KeyNotFoundException.
        /// </summary>
        string ParmWithLength(Dictionary<string, string> parms, string name, int length)
        {
            return new string((parms[name] ?? "").Take(length).ToArray());
        }


    }
}
