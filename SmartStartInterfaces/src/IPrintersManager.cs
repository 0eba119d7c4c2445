using System.Collections.ObjectModel;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Owns the printer list shown in the main view and notifies the registered listeners.
    /// </summary>
    public interface IPrintersManager
    {
        /// <summary>
        /// Settings for manual search entered by the user.
        /// </summary>
        string ManualSearchDeviceType { get; set; }
        string ManualSearchString { get; set; }
        
        /// <summary>
        /// Adds an offline printer
        /// </summary>
        void AddOfflinePrinter(IPrinterModel model);

        /// <summary>
        /// To be used to add a printer to the list in a SmartStart-way
        /// </summary>
        /// <param name="discoveredPrinter">Printer to add</param>
        void AddDiscoveredPrinter(IPrinterItem discoveredPrinter);

        /// <summary>
        /// Selects a printer, together with one of its queues.
        /// </summary>
        void AddSelectedPrinter(IPrinterItem printer, IQueueItem queueItem);
        void ClearAllPrinters();
        /// <summary>
        /// Removes printers that have no installed queue and keeps the queue-backed ones.
        /// </summary>
        void ClearNonQueuePrinters();
        /// <summary>
        /// Returns null when no discovered printer has that address.
        /// </summary>
        IPrinterItem GetDiscoveredPrinterByIp(string ipAddress);
        ObservableCollection<IPrinterItem> GetPrinters();
        IPrinterItem GetSelectedPrinter();
        void RegisterPrintersChangedListener(IPrinterItemsChangedListener listener);
        void RegisterPrinterSelectionChangedListener(IPrinterSelectionChangedListener listener);
        /// <summary>
        /// Finds the printer targeted from the command line; prompt receives any dialog to show.
        /// </summary>
        IPrinterItem GetTargetedDeviceForConnectToMe(out IPromptDialogData prompt);
        /// <summary>
        /// Starts a search for the printer given on the command line.
        /// </summary>
        bool SearchForSpecificDevice();
        /// <summary>
        /// Re-reads the installed drivers and queues of the listed printers after an installation.
        /// </summary>
        void RefreshDiscoveredPrinterDriverState();
        /// <summary>
        /// Reports the accepted licence to telemetry.
        /// </summary>
        void TrackUserEulaAction();
    }
}
