/*
 * Describes one printer model, filled from an XML element whose document root also supplies the
 * graphics base directory. The XML constructor sets every property once, and the private setters
 * keep them fixed afterwards. The parameterless constructor leaves all properties at their default
 * values. Change notification goes through the protected virtual OnPropertyChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Linq;

namespace MeldeBex.Model
{
    public class PrinterModel : INotifyPropertyChanged, IPrinterModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public PrinterModel()
        {
        }

        // Conversion from XML definition

        public PrinterModel(XElement xml)
        {
            this.Name = xml.Element("Name")?.Value;
            // Gathers the text of each child of every SysObjectIds element, so a missing element
            // gives an empty list.
            this.SysObjectIds = xml.Elements("SysObjectIds").Elements().Select(i => i.Value).ToList();
            this.USBProductId = xml.Element("USBProductId")?.Value;
            this.USBVendor = xml.Element("USBVendor")?.Value;
            this.USBPnpId = xml.Element("USBPnpId")?.Value;
            // The graphic paths are plain string joins of BaseDirGraphics and the file name, so
            // the base must end with its own separator; these elements, unlike the ?.Value ones,
            // throw when missing.
            this.GraphicSmall = xml.Document.Root.Element("BaseDirGraphics").Value + xml.Element("GraphicSmall").Value;
            this.GraphicLarge = xml.Document.Root.Element("BaseDirGraphics").Value + xml.Element("GraphicLarge").Value;
            // Only the exact text PS gives PS, and any other value, "ps" included, gives PCL;
            // likewise only V4 gives V4, else V3.
            this.RecommendedPdl = xml.Element("RecommendedPdl").Value == "PS" ? PDL.PS : PDL.PCL;
            this.RecommendedPlatform = xml.Element("RecommendedPlatform").Value == "V4" ? PlatformVersion.V4 : PlatformVersion.V3;
            this.ScanManager = xml.Element("ScanManager")?.Value;
            // Drivers starts as an empty array, not null.
            this.Drivers = new IDriverItem[] { };
        }

        public string Name { get; private set; }
        public string USBProductId { get; private set; }
        public string USBVendor { get; private set; }
        public string USBPnpId { get; private set; }
        public string GraphicSmall { get; private set; }
        public string GraphicLarge { get; private set; }
        public PDL RecommendedPdl { get; private set; }
        public PlatformVersion RecommendedPlatform { get; private set; }
        public string ScanManager { get; private set; }
        public IEnumerable<string> SysObjectIds { get; private set; }
        public IEnumerable<IDriverItem> Drivers { get; private set; }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
