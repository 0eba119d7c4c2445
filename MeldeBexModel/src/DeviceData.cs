
/*
 * Holds a device's model name and printer mimic file name, both settable.
 */
namespace MeldeBex.Model
{
    public class DeviceData : IDeviceData
    {
        public string Model { get; set; }
        public string PrinterMimicFilename { get; set; }
    }
}
