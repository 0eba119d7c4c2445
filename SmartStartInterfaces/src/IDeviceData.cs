/*
 * Pairs a printer model name with its printer mimic file name.
 */
namespace SmartStartInterfaces
{
    public interface IDeviceData
    {
        string Model { get; set; }

        string PrinterMimicFilename { get; set; }
    }
}
