using System;
using System.Collections.Generic;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for queue service
    /// </summary>
    public interface IQueue
    {
        #region Public Methods

        /// <summary>
        /// Raised for each installed queue found during queue discovery.
        /// </summary>
        event EventHandler<IPrinterDiscoveredEventArgs> QueueDiscovered;

        event EventHandler QueueDiscoveryComplete;

        /// <summary>
        /// Call before queue discovery or any other queue query.
        /// </summary>
        bool Initialize();

        bool QueueDiscoveryInProgress { get; }

        bool Cancel();

        /// <summary>
        /// Blocks until queue discovery has finished; the result reports whether it did.
        /// </summary>
        bool WaitForQueueDiscoveryToFinish();

        IQueueItem CreateQueueItem(string name, QueueItemStatus status, IPrinterItem printer);

        IQueueItem CreateQueueItem(string name, string model, PDL pdl, QueueItemStatus status, IPrinterItem printer);

        /// <summary>
        /// Builds a queue name from the discovered name, model and PDL that does not clash with an
        /// existing queue.
        /// </summary>
        string CreateUniqueQueueName(string discoveredName, string printerModel, PDL pdlType);

        IEnumerable<IQueueInfo> GetCurrentlyInstalledPrintQueues();

        bool IsQueueNameAlreadyUsed(string queueName);
        /// <summary>
        /// True when the queue uses a driver the app does not support.
        /// </summary>
        bool IsUnsupportedDriver(IQueueInfo queue);
        bool IsUnsupportedDriver(string name);

        /// <summary>
        /// Printer address configured on the given port.
        /// </summary>
        string IpAddressForPortname(string portname);

        /// <summary>
        /// Local subnets used for sweep discovery.
        /// </summary>
        string[] GetSubnets();

        /// <summary>
        /// Reloads the installed queue list from the system.
        /// </summary>
        void UpdateInstalledPrintQueues();

        /// <summary>
        /// Adds a queue to the local and installed queues immediately.  Necessary for queues installed in
        /// components which might not have existed at app startup (so might not be in installed queues).
        /// </summary>
        void AddNewlyInstalledPrintQueue(IQueueInfo queueInfo, string address);

        /// <summary>
        /// Hardware ids of the printer behind the queue, for matching against the manifest.
        /// </summary>
        string[] GetHardwareIdsByQueueName(string queueName);

        #endregion Public Methods
    }
}
