/*
 * Modal window that gathers candidate manifests from several places and lets the user inspect one
 * or choose one to use. On initialization it builds the list synchronously: the manifest currently
 * loaded comes first, then a local copy, the entries of a network manifest list, and any sources
 * named in an environment variable. A source may be an XML file, a URL, a folder (flat or
 * recursive) or a list file whose lines name further sources, and those lines feed back through
 * InterpretLine and ListManifests. infoDictionary is shared by all of these as a visited set, so
 * each source is read once, and failures are appended to ErrorSB instead of thrown, then shown as
 * text after loading.
 */
using SmartStartInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for ManifestPicker.xaml
    /// </summary>
    public partial class ManifestPicker : Window
    {
        private IServices _svc;
        /// <summary>
        /// Set only by Use_Click; stays null when the window closes any other way.
        /// </summary>
        public ManifestInfo SelectedManifest { get; private set; }
        /// <summary>
        /// Collects messages from every loader; copied into the Errors text once, after loading in
        /// OnInitialized.
        /// </summary>
        public StringBuilder ErrorSB { get; private set; } = new StringBuilder();
        public string ErrorList { get { return ErrorSB.ToString(); } }
        public IEnumerable<ManifestInfo> Manifests { get; set; }

        /// <summary>
        /// Keys are the sources already visited; folders and lists are stored with null, summarized
        /// XML documents with their ManifestInfo. It is checked before each read, so a list that
        /// names itself or a folder seen twice is not loaded again.
        /// </summary>
        public Dictionary<string, ManifestInfo> infoDictionary = new Dictionary<string, ManifestInfo>();
        /// <summary>
        /// Network list read each time the picker opens, always treated as a URL without asking
        /// DefaultSource.
        /// </summary>
        private string manifestListUrl = @"http://drivers.example/pub/drivers/V4INSTALLER/drivers/win81/en/dradatia.manifestlist";

        public ManifestPicker(IServices svc)
        {
            _svc = svc;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manifests is bound to the same list instance that is then filled; all loading,
            // network calls included, runs here on the UI thread before the window is shown.
            List<ManifestInfo> list = new List<ManifestInfo>();
            Manifests = list;
            list.AddRange(FillManifests());
            Container.ItemsSource = Manifests;
            Errors.Text = ErrorList;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            // Each row's buttons inherit that row's ManifestInfo as DataContext; clicks from
            // anything else are ignored.
            var mi = (e.Source as Button)?.DataContext as ManifestInfo;
            if (mi != null)
            {
                var viewer = new ManifestViewer(mi, _svc);
                // Owned by the main window and shown modally, so this picker waits until the
                // viewer closes.
                viewer.Owner = Application.Current.MainWindow;
                viewer.ShowDialog();
            }
        }

        private void Use_Click(object sender, RoutedEventArgs e)
        {
            var mi = (e.Source as Button)?.DataContext as ManifestInfo;
            if (mi != null)
            {
                SelectedManifest = mi;
                // Setting DialogResult is only allowed when this window was opened with
                // ShowDialog.
                DialogResult = true;
                Close();
            }
        }

        public IEnumerable<ManifestInfo> FillManifests()
        {
            List<ManifestInfo> returnList = new List<ManifestInfo>();

            string currentLocation = _svc.Manifest.ManifestSource;
            // > > if no manifest definitions, default to network
            if (currentLocation == null)
            {
                // With no source yet, the manifest service is initialized from the network so
                // currentInfo has a document to read; its root must contain ManifestCreated or
                // this method throws.
                _svc.Manifest.InitializePrinterDefinitions(_svc.Network);
                currentLocation = _svc.Manifest.ManifestSource;
            }
            // Collapsed usability marks the entry already in use; SummarizeXml applies the same
            // rule to other sources by comparing locations.
            ManifestInfo currentInfo = new ManifestInfo() {
                Description = _svc.Manifest.ManifestDescription(),
                Location = currentLocation,
                Name = Path.GetFileNameWithoutExtension(currentLocation),
                Created = _svc.Manifest.Xml.Root.Element("ManifestCreated").Value,
                Xml = _svc.Manifest.Xml,
                Usability = Visibility.Collapsed
            };

            // > > look for local copy
            var localInfo = SummarizeUrl(_svc.Manifest.RootManifestFolder + "DRADATIAManifest.xml").FirstOrDefault();
            // The local copy is added only when it is not the manifest already loaded, compared
            // ignoring case; e.g. C:\M\a.xml and c:\m\A.XML count as the same.
            if (localInfo != null && localInfo.Location.ToLower() != currentLocation.ToLower())
            {
                returnList.Add(localInfo);
            }

            returnList.AddRange(ListManifests(manifestListUrl, ManifestSource.Url));

            // Entries are separated by ';' and each is parsed by InterpretLine; e.g.
            // "Folder=C:\m;#note;C:\a.xml" adds a flat folder, skips the comment and resolves the
            // bare path through DefaultSource.
            string additional = Environment.GetEnvironmentVariable("DRADATIA_MANIFESTPATH");
            if(!string.IsNullOrEmpty(additional))
            {
                var entries = additional.Split(';');
                foreach (var item in entries)
                {
                    InterpretLine(returnList, item);
                }
            }

            // > > build return list minus already current
            var list = returnList.Where(m => m.Location != currentLocation).ToList();
            list.Insert(0, currentInfo);

            return list;
        }

        private void InterpretLine(List<ManifestInfo> manifests, string item)
        {
            // Parses one source line: '#' lines are comments, a bare value lets ListManifests work
            // out its kind, and "Kind=value" names a ManifestSource member explicitly; values
            // already in infoDictionary are skipped.
            if(item.StartsWith("#"))
            {
                return;
            }

            var line = item.Split(new[] { '=' }, 2);
            if(line.Length == 1)
            {
                if(!infoDictionary.ContainsKey(item))
                {
                    manifests.AddRange(ListManifests(item, ManifestSource.Unknown));
                }
            }
            else
            {
                ManifestSource result;
                // This Enum.TryParse overload matches member names case-sensitively, so
                // "folder=..." is reported as a bad source rather than loaded.
                if (Enum.TryParse(line[0], out result))
                {
                    if (!infoDictionary.ContainsKey(line[1]))
                    {
                        manifests.AddRange(ListManifests(line[1], result));
                    }
                }
                else
                {
                    ErrorSB.AppendLine("Bad Manifest Source:" + line[0] + "; ");
                }
            }
        }

        private IEnumerable<ManifestInfo> ListManifests(string src, ManifestSource source)
        {
            List<ManifestInfo> list = new List<ManifestInfo>();

            // Empty or already visited sources yield nothing; Unknown is resolved by DefaultSource
            // and gives an error entry if it stays Unknown.
            if (string.IsNullOrEmpty(src))
            {
                return list;
            }

            if (infoDictionary.ContainsKey(src))
            {
                return list;
            }

            if(source == ManifestSource.Unknown)
            {
                source = DefaultSource(src);
            }

            if(source == ManifestSource.Unknown)
            {
                ErrorSB.Append("Unknown:" + src + "; ");
                return list;
            }

            // Folder reads only the top level, FolderAll every subfolder; List sources recurse
            // back through InterpretLine.
            switch (source)
            {
                case ManifestSource.File:
                    var fmi = SummarizeFile(src);
                    if (fmi != null)
                    {
                        list.Add(fmi);
                    }
                    break;

                case ManifestSource.Url:
                    list.AddRange(SummarizeUrl(src));
                    break;

                case ManifestSource.Folder:
                    list.AddRange(SummarizeFolder(src, false));
                    break;

                case ManifestSource.FolderAll:
                    list.AddRange(SummarizeFolder(src, true));
                    break;
                case ManifestSource.List:
                    list.AddRange(SummarizeList(src));
                    break;
            }

            return list;
        }

        private IEnumerable<ManifestInfo> SummarizeList(string source)
        {
            // Marked visited before reading, so a list that names itself, directly or through
            // another list, stops on the second visit.
            infoDictionary[source] = null;
            List<ManifestInfo> list = new List<ManifestInfo>();

            try
            {
                // Any read failure, such as a missing file, ends this list with an error message
                // and no entries.
                string[] lines = File.ReadAllLines(source);
                list.AddRange(SummarizeList(lines));
            }
            catch (Exception ex)
            {
                ErrorSB.Append("Error: " + ex.Message + "; ");
            }

            return list;
        }

        private IEnumerable<ManifestInfo> SummarizeList(string[] lines)
        {
            List<ManifestInfo> list = new List<ManifestInfo>();

            foreach (var line in lines)
            {
                InterpretLine(list, line);
            }

            return list;
        }

        private IEnumerable<ManifestInfo> SummarizeFolder(string source, bool recurse)
        {
            infoDictionary[source] = null;
            List<ManifestInfo> list = new List<ManifestInfo>();

            try
            {
                // Directory.Exists returns false for a missing path, so that case becomes an error
                // message rather than an exception.
                if (!Directory.Exists(source))
                {
                    ErrorSB.Append("Not folder: " + source + "; ");
                    return list;
                }
                var files = Directory.EnumerateFiles(source, "*.*", recurse 
                                                             ? SearchOption.AllDirectories 
                                                             : SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    // Files already visited through another list or folder are skipped; only .xml
                    // (summarized) and .manifestlist (expanded) count, compared ignoring case, and
                    // other files are ignored.
                    if (!infoDictionary.ContainsKey(file))
                    {
                        string ext = Path.GetExtension(file).ToLower();
                        if (ext == ".xml")
                        {
                            var fmi = SummarizeFile(file);
                            if (fmi != null)
                            {
                                list.Add(fmi);
                            }
                        }
                        else if (ext == ".manifestlist")
                        {
                            list.AddRange(SummarizeList(file));
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the enumeration, but entries gathered before it are still
                // returned.
                ErrorSB.Append("Error: " + ex.Message + "; ");
            }

            return list;
        }

        private IEnumerable<ManifestInfo> SummarizeUrl(string source)
        {
            try
            {
                // The whole body is fetched first; the URL's ending, not the content, decides how
                // it is read.
                var response = _svc.Network.GetResponse("", source);
                if (source.ToLower().EndsWith(".manifestlist"))
                {
                    // Carriage returns are removed before splitting on newline, so CRLF and LF
                    // lists give the same lines; each line then goes through InterpretLine.
                    var lines = response.Replace("\r","").Split('\n');
                    return SummarizeList(lines);
                }
                if (string.IsNullOrEmpty(response))
                {
                    ErrorSB.AppendLine("Not found: " + source + "; ");
                }
                else
                {
                    // Malformed XML throws here and lands in the catch below, adding no entry.
                    var xml = XDocument.Parse(response);
                    var info = SummarizeXml(source, xml);

                    if (info != null)
                    {
                        return new[] { info };
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorSB.AppendLine("Error: " + ex.Message + "; ");
            }

            // Every failure path ends with an empty array, so callers can always AddRange the
            // result.
            return new ManifestInfo[0];
        }

        private ManifestInfo SummarizeFile(string source)
        {
            try
            {
                // A missing or malformed file gives null and an error line.
                var xml = XDocument.Load(source);
                return SummarizeXml(source, xml);
            }
            catch (Exception ex)
            {
                ErrorSB.AppendLine("Error: " + ex.Message + "; ");
            }

            return null;
        }

        private ManifestInfo SummarizeXml(string source, XDocument xml)
        {
            try
            {
                // ManifestCreated and ManifestDescription must both be child elements of the root;
                // if either is missing, .Value throws and the catch returns null.
                var root = xml.Document.Root;
                ManifestInfo result = new ManifestInfo { Name = Path.GetFileNameWithoutExtension(source),
                    Created = root.Element("ManifestCreated").Value,
                    Description = root.Element("ManifestDescription").Value,
                    Location = source,
                    Xml = xml,
                    Usability = (source.ToLower() == _svc.Manifest.ManifestSource.ToLower()
                                 ? Visibility.Collapsed
                                 : Visibility.Visible)
                };

                // Recording the summary marks the source visited, so a later line naming it is
                // skipped.
                infoDictionary[source] = result;
                return result;
            }
            catch (Exception ex)
            {
                ErrorSB.Append("Error: " + ex.Message + "; ");
                return null;
            }
        }

        private ManifestSource DefaultSource(string src)
        {
            // Existing folders default to a flat Folder scan; recursion needs an explicit
            // FolderAll= prefix.
            if (Directory.Exists(src))
            {
                return ManifestSource.Folder;
            }

            if (File.Exists(src))
            {
                // These extension checks are case-sensitive, so an existing file named A.XML falls
                // through to Unknown, as does an existing file with any other extension.
                if (src.EndsWith(".xml"))
                {
                    return ManifestSource.File;
                }

                if (src.EndsWith(".manifestlist"))
                {
                    return ManifestSource.List;
                }
            }
            else
            {
                string item = src.ToLower();
                if(item.StartsWith("http:")
                || item.StartsWith("https:")
                || item.StartsWith("ftp:"))
                {
                    return ManifestSource.Url;
                }
            }
            return ManifestSource.Unknown;
        }
    }
}
