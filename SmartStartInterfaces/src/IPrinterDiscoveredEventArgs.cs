/*
 * Carries the printer item for the PrinterDiscovered and QueueDiscovered events.
 */
namespace SmartStartInterfaces
{
    public interface IPrinterDiscoveredEventArgs
    {
        IPrinterItem PrinterItem { get; set; }
    }
}
