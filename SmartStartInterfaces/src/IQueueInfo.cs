/*
 * Links an installed print queue's name, port and driver to a printer item and printer name.
 */
namespace SmartStartInterfaces
{
    public interface IQueueInfo
    {
        string DriverName { get; set; }

        /// <summary>
        /// Name of the queue
        /// </summary>
        string QueueName { get; set; }

        string QueuePortName { get; set; }

        IPrinterItem PrinterItem { get; set; }

        string PrinterName { get; set; }
    }
}
