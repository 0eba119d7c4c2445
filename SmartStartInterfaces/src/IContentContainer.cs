using System;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Host window shell that swaps page content and keeps the search and discovery elements in
    /// step with discovery state.
    /// </summary>
    public interface IContentContainer
    {
        /// <summary>
        /// Set the content currently being shown in the control area underneath the window shell
        /// (e.g Title and Search Button)
        /// </summary>
        void SetContent(IView content);

        /// <summary>
        /// Resets the control limitations on the container back to default 
        /// </summary>
        void ResetContentSize();

        /// <summary>
        /// Handle a Close Request
        /// Allow for cleanup if appropriate... must know what caused the close requeust
        /// Make sure it is the desired behavior that we are going to close the program 
        /// before closing the program.
        /// </summary>
        void ProcessCloseRequest();

        /// <summary>
        /// Instructs view to update search button state
        /// </summary>
        void UpdateDiscoveryState();

        /// <summary>
        /// Instructs the view to insert all the "Printer Not found" elements.
        /// </summary>
        void InsertPrinterNotFoundElements();

        /// <summary>
        /// Instructs the view to remove all the "Printer Not found" elements.
        /// </summary>
        void RemovePrinterNotFoundElements();

        /// <summary>
        /// Instructs the view to insert all the "Discovering Printers" elements.
        /// </summary>
        void InsertDiscoveringPrintersElements();

        /// <summary>
        /// Instructs the view to remove all the "Discovering Printers" elements.
        /// </summary>
        void RemoveDiscoveringPrintersElements();

        /// <summary>
        /// Top level Icon... the more options button
        /// </summary>
        event EventHandler MoreOptionsEvent;
    }
}
