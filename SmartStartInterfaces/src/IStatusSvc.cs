using System.Xml.Linq;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for printer status 
    /// </summary>
    public interface IStatusSvc
    {
        /// <summary>
        /// Determine the status of the current printer in terms of its ability to be updated
        /// </summary>
        void AssociateQueues(IPrinterItem printer, XElement modelInfo);

        /// <summary>
        /// Driver name for the named queue.
        /// </summary>
        string GetDriverForQueue(string sQueueName);

        /// <summary>
        /// Scan status of the printer.
        /// </summary>
        ScanStatus GetScanStatus(IPrinterItem printer);

        /// <summary>
        /// Compares version against the manifest to give a ComponentStatus.
        /// </summary>
        ComponentStatus GetComponentStatus(string version);

        /// <summary>
        /// Counts the printer's queues by status for the summary.
        /// </summary>
        void CountQueues(IPrinterItem printer, out int updateCount, out int replaceCount, out int choiceCount, out int installedCount, out bool recommendedInstalled, out bool componentUpdateNeeded);

        /// <summary>
        /// Clears queue state before AssociateQueues runs again.
        /// </summary>
        void ResetQueuesForPrinter(IPrinterItem printer);

        /// <summary>
        /// Sets queue status from the driver and component state.
        /// </summary>
        void CalculateQueueStatus(IPrinterItem printerItem, IQueueInfo queue, ComponentStatus componentStatus);
    }
}
