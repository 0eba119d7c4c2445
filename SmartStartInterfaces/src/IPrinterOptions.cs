/*
 * User choices for installing a printer: default, shared, PDL and platform version.
 */
namespace SmartStartInterfaces
{
    public interface IPrinterOptions
    {
        bool IsSetPrinterAsDefault { get; set; }
        bool IsSharePrinter { get; set; }

        PDL SelectedPDL { get; set; }

        PlatformVersion SelectedPlatformVersion { get; set; }
    }
}
