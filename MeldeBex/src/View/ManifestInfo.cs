using System.Windows;
using System.Xml.Linq;

namespace MeldeBex.View
{
    /// <summary>
    /// One manifest offered by the manifest picker: its summary, where it was read from, its
    /// document, and whether the Use button shows (collapsed for the manifest in use).
    /// </summary>
    public class ManifestInfo
    {
        public string Name { get; set; }
        public string Created { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public XDocument Xml { get; set; }
        public Visibility Usability { get; set; }
    }
}
