namespace SmartStartInterfaces
{
    /// <summary>
    /// Gets notified when a printer's details change in a way that must reach the main list.
    /// </summary>
    public interface IPrinterItemsChangedListener
    {
        /// <summary>
        /// Called when the items from a details view change on a printer that dictates a change to the main display.
        /// A printer with changes can include a driver installation, a scan driver installation or a queue change.
        /// </summary>
        /// <param name="item">the printer item that changed</param>
        /// <param name="reason">Why the printer changed</param>
        void OnPrinterItemsChanged(IPrinterItem item, PrinterItemsChangedReason reason);
    }
}
