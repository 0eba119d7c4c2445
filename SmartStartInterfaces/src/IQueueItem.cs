using System.ComponentModel;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Contains the application name of the queue but also the 
    /// driver associated with the queue. Since these things can change
    /// independently it is noted sperately in the Installed Driver
    /// and the name reflect what is in the printer properties.
    /// </summary>
    public interface IQueueItem
    {
        /// <summary>
        /// Printer that owns this queue.
        /// </summary>
        IPrinterItem Device { get; }

        IDriverItem InstalledDriver { get; set; }

        string Name { get; set; }

        /// <summary>
        /// Port the queue uses.
        /// </summary>
        string QueuePortName { get; set; }

        /// <summary>
        /// Name of driver this queue references
        /// </summary>
        string DriverName { get; set; }

        /// <summary>
        /// State of the queue compared with the recommended driver.
        /// </summary>
        QueueItemStatus Status { get; set; }

        /// <summary>
        /// Keeps track of the user's desired action.
        /// </summary>
        UpdateType UserAction { get; set; }

        /// <summary>
        /// Set when the user typed a name, so automatic renames must leave it alone.
        /// </summary>
        bool UserUpdatedQueueName { get; set; }

        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Outputs the user action as string
        /// </summary>
        string GetUserActionString();

        /// <summary>
        /// Text shown for the queue in the view.
        /// </summary>
        string ToString();
    }
}
