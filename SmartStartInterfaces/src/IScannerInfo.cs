/*
 * A scanner's name, executable, installed and required versions, install flag and its source XML
 * element.
 */
using System;
using System.Xml.Linq;

namespace SmartStartInterfaces
{
    public interface IScannerInfo
    {
        string Name { get; set; }
        Version VersionInstalled { get; set; }
        Version VersionRequired { get; set; }
        string Executable { get; set; }
        bool IsInstalled { get; set; }

        XElement Source { get; set; }
    }
}
