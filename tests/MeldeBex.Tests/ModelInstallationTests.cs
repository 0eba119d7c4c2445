/*
 * Drives InstallationSvc through whole operations and waits on its completion events for up to 30
 * s. The download test builds a driver zip in a temp folder and points the loaded manifest's
 * BaseDirV4 at that folder as a file URI, so the download step reads from disk. Other tests check
 * that state and completion events pass through IServices.EnsureDispatch, that an offline printer
 * installs with no queue, that scan-to setup makes its folder, and that an address-book entry is
 * posted to a loopback HttpListener whose status code sets the entry's Status. The reboot test
 * writes a registry key and reads NeedsReboot before and after removing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MeldeBex.Model;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SmartStartInterfaces;
using Xunit;

namespace MeldeBex.Tests
{
    public class ModelInstallationTests
    {
        /// <summary>
        /// Puts the X100 V4 driver package in a new folder and points the manifest's BaseDirV4 at it;
        /// returns the package file.
        /// </summary>
        private static string ServeDriverPackage(ModelServices s)
        {
            // A Guid-named folder gives every call its own files, and each caller deletes this
            // folder when it is done.
            string source = Path.Combine(Path.GetTempPath(), "ModelInstall-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(source);
            // On a 64-bit system the name is X100_V4_PCL6_x64.zip, the same file name the manifest
            // tests expect GetDriverUrl to place after BaseDirV4.
            string zip = Path.Combine(source, "X100_V4_PCL6_" + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + ".zip");
            // Only this folder's contents are zipped, so x100.inf sits at the archive's root and
            // is expected straight under the unpack folder.
            string package = Directory.CreateDirectory(Path.Combine(source, "package")).FullName;
            File.WriteAllText(Path.Combine(package, "x100.inf"), "[Version]");
            // The tests reference no compression assembly of their own, so the framework's ZipFile is reached by name.
            Type.GetType("System.IO.Compression.ZipFile, System.IO.Compression.FileSystem, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")
                .GetMethod("CreateFromDirectory", new[] { typeof(string), typeof(string) }).Invoke(null, new object[] { package, zip });
            s.Svc.Manifest.Xml.Root.Element("BaseDirV4").Value = new Uri(source).AbsoluteUri + "/";
            return zip;
        }

        [Fact]
        public void InstallationDownloadsAndUnpacksTheDriverFromTheManifestsUrl()
        {
            var s = ModelServices.Create();
            string zip = ServeDriverPackage(s);

            var item = s.Svc.Installation.InitializeInstallationItem(s.X100());
            // With no queue and no scan driver requested, the operation is left with the driver's
            // download and unpacking.
            item.CurrentInstallationData.InstallQueue = false;
            item.CurrentInstallationData.ScanDriverInstallation = ScanInstallRequestStatus.NO_INSTALL_REQUESTED;
            var states = new List<InstallationState>();
            // States are recorded under a lock because the test only learns of the end through an
            // event it waits on, so changes may be raised from another thread.
            item.PropertyChanged += (o, e) => { if (e.PropertyName == "InstallationState") lock (states) states.Add(item.InstallationState); };
            var done = new ManualResetEventSlim();
            s.Svc.Installation.PrinterInstallationComplete += (o, e) => done.Set();

            s.Svc.Installation.PerformInstallationOperation(item, null);

            Assert.True(done.Wait(30000));
            // With the zip named X100_V4_PCL6_x64.zip, the file is expected at
            // DownloadDirectory/X100_V4_PCL6_x64/x100.inf.
            string unpacked = Path.Combine(s.Svc.OperatingSystem.DownloadDirectory, Path.GetFileNameWithoutExtension(zip), "x100.inf");
            Assert.True(File.Exists(unpacked));
            // Contains checks only that Downloaded was reached at some point, not where it came in
            // the sequence.
            Assert.Contains(InstallationState.Downloaded, states);
            Directory.Delete(Path.GetDirectoryName(zip), true);
        }

        [Fact]
        public void InstallationEventsReachTheScreensThroughEnsureDispatch()
        {
            var s = ModelServices.Create();
            bool dispatching = false;
            var seen = new List<bool>();
            // The screens' IServices hands these to the UI thread; this one marks what it is handed.
            var installation = new InstallationSvc(s.Provider, StandIn.Of<IServices>(new Dictionary<string, object>
            {
                ["EnsureDispatch"] = (Action<Action>)(a => { dispatching = true; a(); dispatching = false; }),
                ["Manifest"] = s.Svc.Manifest, ["DriverSelection"] = s.Svc.DriverSelection,
                ["OperatingSystem"] = s.Svc.OperatingSystem, ["Network"] = s.Svc.Network,
            }));
            // The item is made by the program's own installation service and then driven by the
            // separately built one.
            var item = s.Svc.Installation.InitializeInstallationItem(s.X100());
            item.CurrentInstallationData.ScanDriverInstallation = ScanInstallRequestStatus.NO_INSTALL_REQUESTED;
            item.PropertyChanged += (o, e) => { if (e.PropertyName == "InstallationState") seen.Add(dispatching); };
            // An AutoResetEvent clears itself after each wait, so the second wait needs a second
            // event, here ScanInstallationComplete.
            var done = new AutoResetEvent(false);
            installation.PrinterInstallationComplete += (o, e) => { seen.Add(dispatching); done.Set(); };
            installation.ScanInstallationComplete += (o, e) => { seen.Add(dispatching); done.Set(); };

            installation.PerformInstallationOperation(item, null);
            Assert.True(done.WaitOne(30000));
            installation.InstallScanDriver(item);
            Assert.True(done.WaitOne(30000));

            // Every state change and both completion events must have arrived while EnsureDispatch
            // was running its action.
            Assert.All(seen, Assert.True);
        }

        [Fact]
        public void OfflineInstallInstallsTheDriverAndSucceedsWithNoQueue()
        {
            var s = ModelServices.Create();
            string zip = ServeDriverPackage(s);
            // pnputil and WMI need Windows: every install function answers as it does on success.
            var functions = StandIn.Of<IInstallFunctions>();
            // Only IInstallFunctions is swapped; every other service still comes from the
            // program's provider, so manifest and download work as in the first test.
            var provider = StandIn.Of<IServiceProvider>(new Dictionary<string, object>
            {
                ["GetService"] = (Func<Type, object>)(type => type == typeof(IInstallFunctions) ? functions : s.Provider.GetService(type)),
            });
            var installation = new InstallationSvc(provider, s.Svc);
            // An empty address with Offline set: the test expects success and no created queue
            // even though InstallQueue is true.
            var printer = s.X100("");
            printer.Offline = true;
            var item = installation.InitializeInstallationItem(printer);
            item.CurrentInstallationData.InstallQueue = true;
            item.CurrentInstallationData.ScanDriverInstallation = ScanInstallRequestStatus.NO_INSTALL_REQUESTED;
            var done = new ManualResetEventSlim();
            installation.PrinterInstallationComplete += (o, e) => done.Set();

            installation.PerformInstallationOperation(item, null);

            Assert.True(done.Wait(30000));
            Assert.Equal(InstallationState.SUCCESSFULLY_COMPLETED, item.InstallationState);
            Assert.Null(item.CreatedQueue);
            Directory.Delete(Path.GetDirectoryName(zip), true);
        }

        [Fact]
        public void ScanToSetupCreatesTheFolderTheScreenShows()
        {
            var s = ModelServices.Create();
            string root = Path.Combine(Path.GetTempPath(), "ScanTo-" + Guid.NewGuid().ToString("N"));
            // The picked folder does not exist yet, so Directory.Exists shows that SetupSmbScan
            // created it; deleting root removes both.
            string picked = Path.Combine(root, "Obrefen Scans");

            s.Svc.Installation.SetupSmbScan(s.X100(), new Dictionary<string, string> { ["ScanDocumentRoot"] = root, ["ScanDocumentPath"] = picked });

            Assert.True(Directory.Exists(picked));
            Directory.Delete(root, true);
        }

        [Theory]
        [InlineData(200, "Successful Operation", "Scans", "init")]
        [InlineData(400, "Addressbook is full.", "", "bookfull")]
        [InlineData(409, "User already exists.", "", "duplicatedisplayname")]
        public void ScanToEntryIsPostedToThePrinterAndItsAnswerRead(int code, string answer, string share, string status)
        {
            var s = ModelServices.Create();
            var functions = (IInstallFunctions)s.Provider.GetService(typeof(IInstallFunctions));
            // Binding port 0 makes the system pick a free port, which is released at once so
            // HttpListener can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var printer = new HttpListener())
            {
                printer.Prefixes.Add($"http://127.0.0.1:{port}/");
                printer.Start();
                string posted = null;
                bool anyCertificateTaken = true;
                // Only the first request is answered; the handler fills posted and
                // anyCertificateTaken before replying.
                var serve = printer.GetContextAsync().ContinueWith(t =>
                {
                    var ctx = t.Result;
                    // While the entry is posted, the program's other https requests still check certificates.
                    anyCertificateTaken = ServicePointManager.ServerCertificateValidationCallback?.Invoke(this, null, null, SslPolicyErrors.RemoteCertificateChainErrors) == true;
                    // posted reads "<body> <method> <path>", for example "[{...}] POST /v2/user",
                    // and is split again at the last " POST".
                    posted = new StreamReader(ctx.Request.InputStream).ReadToEnd() + " " + ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath;
                    ctx.Response.StatusCode = code;
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                });
                // Mail and fax are both 100 characters: the test expects the mail kept whole and
                // the fax cut to 50.
                var parms = new Dictionary<string, string>
                {
                    ["FirstName"] = "Ada", ["LastName"] = "Lovelace", ["DisplayName"] = "Ada", ["Company"] = "",
                    ["E-mailAddress"] = new string('e', 100), ["FaxNumber"] = new string('1', 100),
                    ["ScanLoginName"] = "DOMAIN\\ada", ["ScanLoginPassword"] = "secret", ["Status"] = "init"
                };
                var device = s.X100($"127.0.0.1:{port}");

                // The manifest's bugs element is split at commas into the list handed to the call.
                string result = functions.SendEntryToPrinter(device, parms, "Scans", s.Svc.Manifest.Xml.Root.Element("bugs").Value.Split(','));

                // Waiting for the handler makes sure posted and anyCertificateTaken are written
                // before they are read.
                serve.Wait(10000);
                Assert.Equal(share, result);
                // A 200 keeps Status at init and returns the share; a 400 or 409 returns an empty
                // share and sets bookfull or duplicatedisplayname from the body text.
                Assert.Equal(status, parms["Status"]);
                Assert.EndsWith(" POST /v2/user", posted);
                var entry = (JObject)JArray.Parse(posted.Substring(0, posted.LastIndexOf(" POST")))[0];
                Assert.Equal(100, entry["E-mailAddress"].ToString().Length);
                Assert.Equal(50, entry["FaxNumber"].ToString().Length);
                Assert.Equal("Scans", entry["ScanSMBShare"].ToString());
                Assert.False(anyCertificateTaken);
            }
        }
    }

    // Mono's registry is not safe while other tests read it, so the test that writes it runs alone.
    [Collection("Alone")]
    public class ModelRebootTests
    {
        [Fact]
        public void RebootIsNeededWhileWindowsUpdatesRebootRequiredKeyIsThere()
        {
            var s = ModelServices.Create();
            const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired";
            // Only the key's existence is checked, so the opened key is closed at once.
            Registry.LocalMachine.CreateSubKey(key).Dispose();
            Assert.True(s.Svc.Installation.NeedsReboot);
            Registry.LocalMachine.DeleteSubKeyTree(key);
            // After the key is removed the property turns false, so the key is checked on each
            // read.
            Assert.False(s.Svc.Installation.NeedsReboot);
        }
    }
}
