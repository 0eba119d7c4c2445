/*
 * Window that renders a manifest as HTML: it fetches an XSL stylesheet through the network
 * service, transforms the manifest XML with it into a new XDocument, and shows the result in the
 * browser control.
 */
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using MeldeBex.ViewModel;
using SmartStartInterfaces;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for ManifestViewer.xaml
    /// </summary>
    public partial class ManifestViewer : Window
    {
        public ManifestViewer(ManifestInfo info, IServices svc)
        {
            InitializeComponent();
            text.Text = info.Location;
            // The stylesheet location comes from the operating-system service's environment
            // lookup, else ManifestXsl; field initializers run before the constructor body, so
            // that fallback is already set here.
            var xsl = svc.Network.GetResponse("", svc.OperatingSystem.Environmental("_MANIFESTXSL") ?? ManifestXsl);
            var xml = info.Xml.Root.ToString();
            var target = new XDocument();
            using (var writer = target.CreateWriter())
            {
                XslCompiledTransform xslt = new XslCompiledTransform();
                xslt.Load(XmlReader.Create(new StringReader(xsl)));
                xslt.Transform(info.Xml.CreateReader(), writer);
            }
            // Only the root element of the transform's output is handed to the browser, as a
            // string.
            browser.NavigateToString(target.Root.ToString());
        }

        /// <summary>
        /// The maker's stylesheet; the DRADATIA_MANIFESTXSL setting names another (a URL or file URL).
        /// </summary>
        public string ManifestXsl = @"http://drivers.example/pub/drivers/V4INSTALLER/drivers/win81/en/DRADATIAManifest.xsl";
    }
}
