using CommInterop;
using System;
using System.Threading;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for discovery service
    /// </summary>
    public interface IDiscoverySvc
    {
        /// <summary>
        /// Event fired when new print device is discovered
        /// </summary>
        event EventHandler<IPrinterDiscoveredEventArgs> PrinterDiscovered;

        /// <summary>
        /// Event fired when the discovery routine is "finished with printer discovery".  It might
        /// still be running, but has ended printer discovery..
        /// </summary>
        event EventHandler PrinterDiscoveryComplete;

        /// <summary>
        /// Initialize the subsystem
        /// </summary>
        /// <returns>Indicator of successful initialization</returns>
        bool Initialize(AutoResetEvent autoReset);

        /// <summary>
        /// Flag to indicate that discovery has actually completed. NOTE - this flag is not reset and will remain
        /// true once discovery has been finished once.
        /// </summary>
        bool DidDiscoveryTakePlace { get; }

        /// <summary>
        /// Flag to indicate discovery has been requested.
        /// </summary>
        bool WasDiscoveryStarted { get; }


        /// <summary>
        /// Flag to indicate discovery is running
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Extends the search to one more subnet, the one of an installed queue's printer
        /// </summary>
        /// <param name="subnet">the subnet as "a.b.c.0"</param>
        void ExtendSearch(string subnet);


        /// <summary>
        /// Callback function for the Device Discovery API
        /// </summary>
        /// <param name="eType">State of discovery:
        ///  DiscoveryCompletionTypeClr.Complete
        /// </param>
        /// <param name="oDeviceFound">New device found</param>
        /// <param name="pVoid">data from query</param>
        void DiscoveryCallback(DeviceDiscoveryClr.DiscoveryCallbackTypeClr eType,
                               PrintingDeviceClr oDeviceFound,
                               IntPtr pVoid);

        /// <summary>
        /// Method to look up device information for manually entered addresses
        /// </summary>
        IPrinterItem GetManual(string searchString, out string errorMessage);

        /// <summary>
        /// Provide a Dispose function to properly cleanup the objects if necessary
        /// </summary>
        void Dispose();

        /// <summary>
        /// Reset service to run again
        /// </summary>
        void Reset();

        /// <summary>
        /// Cancels all discovery processes
        /// </summary>
        void Cancel();
    }
}
