/*
 * Exercises the manifest service: loading through the DRADATIA_MANIFEST setting, looking up a
 * model by model OID, name and USB PnP id, building driver URLs, checking with Verify that every
 * named file exists on a loopback HTTP server, comparing the manifest's program version with the
 * running one, handing the telemetry policy on, and ending EUWManager's run when a newer program
 * is named. The class's tests share a collection, so they run one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using SmartStartInterfaces;
using Xunit;

namespace MeldeBex.Tests
{
    [Collection("Manifest temp file")]
    public class ModelManifestTests
    {
        [Fact]
        public void SampleManifestLoadsThroughTheManifestSettingAndFindsTheModel()
        {
            // Without the usual load, the manifest can come only from the path in the environment
            // setting.
            var svc = ModelServices.Create(loadManifest: false).Svc;
            Environment.SetEnvironmentVariable("DRADATIA_MANIFEST", new Uri(ModelServices.SampleManifest).AbsoluteUri);
            IManifestResult result;
            try
            {
                result = svc.Manifest.InitializePrinterDefinitions(svc.Network);
            }
            finally
            {
                // Clearing the setting in finally keeps later loads from picking it up, even if
                // the load throws.
                Environment.SetEnvironmentVariable("DRADATIA_MANIFEST", null);
            }
            Assert.Equal(ManifestSuccess.Success, result.Result);
            Assert.Equal(">Sample manifest", result.DebugText);

            // The first OID is expected to resolve to the X100 entry and the second to none.
            var model = svc.Manifest.GetPrinterDefinitionForModel("1.3.6.1.4.1.253.8.62.1.1.7", null);
            Assert.Equal("Obrefen X100", svc.Manifest.GetNameFromModelDefinition(model));
            Assert.Null(svc.Manifest.GetPrinterDefinitionForModel("1.3.6.1.4.1.253.8.62.2", null));
            // Assert.Same shows the name and the USB id return the very element the OID lookup
            // returned.
            Assert.Same(model, svc.Manifest.GetPrinterDefinitionForModel(null, "Obrefen X100"));
            Assert.Same(model, svc.Manifest.GetModelDefinitionByUsbPnpId("OBREFENX100C1D2"));

            string arch = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            var drivers = model.Element("Drivers");
            // A URL is a base folder plus the architecture's file name, for example the V4 base
            // followed by X100_V4_PCL6_x64.zip.
            Assert.Equal($"http://127.0.0.1:8080/v4/X100_V4_PCL6_{arch}.zip", svc.Manifest.GetDriverUrl(drivers.Element("V4")));
            Assert.Equal($"http://127.0.0.1:8080/v3/X100_V3_PCL6_{arch}.zip", svc.Manifest.GetDriverUrl(drivers.Element("V3")));
        }

        [Fact]
        public void AModelNotInTheManifestHasNoImage()
        {
            var svc = ModelServices.Create().Svc;
            Assert.Null(svc.Manifest.GetLargeImageFromModelDefinition(null, "Obrefen Z900"));
        }

        [Fact]
        public void VerifyFindsEveryFileTheManifestNamesOnItsServer()
        {
            // The loopback server holds each file under the base folder of its kind, V4 drivers under BaseDirV4.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, which is freed again for HttpListener to
            // use.
            listener.Start();
            string root = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            var xml = XDocument.Load(ModelServices.SampleManifest);
            // Each kind gets its own folder, so a file requested under the wrong base gets a 404.
            xml.Root.Element("BaseDirV4").Value = root + "v4/";
            xml.Root.Element("BaseDirV3").Value = root + "v3/";
            xml.Root.Element("BaseDirScan").Value = root + "scan/";
            xml.Root.Element("BaseDirGraphics").Value = root + "img/";
            // With this element added, the V3 arm64 zip is one of the names Verify must find, and
            // it appears in the served list.
            xml.Root.Descendants("V3").Single().Add(new XElement("Arm64Driver", "X100_V3_PCL6_arm64.zip"));
            var svc = ModelServices.Create(loadManifest: false).Svc;
            svc.Manifest.InitializeFromXml(xml);
            var files = new[] { "v4/Desktop32.msi", "v4/Desktop64.msi", "scan/ScanMgr_x64.exe", "scan/ScanMgr_x86.exe",
                "img/x100_small.png", "img/x100_large.png", "v4/X100_V4_PCL6_x64.zip", "v4/X100_V4_PCL6_x86.zip",
                "v4/X100_V4_PCL6_arm64.zip", "v3/X100_V3_PCL6_x64.zip", "v3/X100_V3_PCL6_x86.zip", "v3/X100_V3_PCL6_arm64.zip" };
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(root);
                server.Start();
                void Serve(HttpListenerContext ctx)
                {
                    // Substring(1) drops the leading slash, so /v4/Desktop32.msi matches
                    // v4/Desktop32.msi; any other path gets 404.
                    ctx.Response.StatusCode = files.Contains(ctx.Request.Url.AbsolutePath.Substring(1)) ? 200 : 404;
                    ctx.Response.Close();
                    // Each answer asks for the next request; OnlyOnRanToCompletion ends the chain
                    // once a wait does not finish normally, as when the listener is disposed.
                    server.GetContextAsync().ContinueWith(t => Serve(t.Result), TaskContinuationOptions.OnlyOnRanToCompletion);
                }
                server.GetContextAsync().ContinueWith(t => Serve(t.Result), TaskContinuationOptions.OnlyOnRanToCompletion);

                var output = new StringBuilder();
                // Verify's report is the assertion message, so a failure shows which files it did
                // not find.
                Assert.True(svc.Manifest.Verify(output), output.ToString());
            }
        }

        [Theory]
        [InlineData("99.0.0.0", ManifestSuccess.NewSoftwareAvailable)]
        [InlineData("1.0.0.0", ManifestSuccess.OlderSoftwareAvailable)]
        public void ManifestVersionIsComparedWithTheProgramsVersion(string manifestVersion, ManifestSuccess expected)
        {
            var svc = ModelServices.Create(loadManifest: false).Svc;
            var xml = XDocument.Load(ModelServices.SampleManifest);
            xml.Root.Element("CurrentSmartStartVersion").Value = manifestVersion;
            Assert.Equal(expected, svc.Manifest.InitializeFromXml(xml).Result);
        }

        [Fact]
        public void AnOrdinaryLoadHandsTheManifestsTelemetryPolicyToTelemetry()
        {
            // ObrefenTelemetry's Telemetry needs WMI, which Mono lacks: a stand-in records what it is handed.
            var svc = ModelServices.Create(loadManifest: false).Svc;
            XElement policy = null;
            // Setters reach StandIn under their set_ name, as only the get_ prefix is removed, so
            // the key is set_Context.
            svc.Telemetry = StandIn.Of<ITelemetry>(new Dictionary<string, object> { ["set_Context"] = (Action<XElement>)(c => policy = c) });
            Assert.Equal(ManifestSuccess.Success, svc.Manifest.InitializeFromFile(ModelServices.SampleManifest).Result);
            // The element handed on is expected to hold Telemetry/event with enabled="y".
            Assert.Equal("y", policy.Element("Telemetry").Element("event").Attribute("enabled").Value);
        }

        [Fact]
        public void AManifestNamingANewerProgramEndsTheRunWithItsPromptAndDownloadPage()
        {
            var svc = AppPrintersTests.Manager(ModelServices.Create(loadManifest: false));
            svc.Network = StandIn.Of<INetworkSvc>(new Dictionary<string, object>
            {
                ["LoadFileFromUri"] = (Func<string, string, EventHandler<DownloadProgressChangedEventArgs>, bool>)((url, target, progress) =>
                {
                    var xml = XDocument.Load(ModelServices.SampleManifest);
                    xml.Root.Element("CurrentSmartStartVersion").Value = "99.0.0.0";
                    xml.Save(target);
                    return true;
                }),
            });
            // MainProcessing returns false, and the prompt holds the new-version header and the
            // manifest's setup link.
            Assert.False(svc.MainProcessing());
            Assert.Equal(MeldeBex.TextResources.TextResources.IDS_NEW_VERSION_AVAILABLE, svc.NewVersionPrompt.HeaderText);
            Assert.Equal("http://127.0.0.1:8080/app/Setup.msi", svc.NewVersionPrompt.HyperlinkText);
        }
    }
}
