using System.Windows;
using System.Windows.Controls;
using MeldeBex.Model;

namespace MeldeBex.View
{
    public class QueueItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NewQueueListItemTemplate
        {
            get;
            set;
        }

        public DataTemplate InstalledQueueListItemTemplate
        {
            get;
            set;
        }

        public DataTemplate ScanListItemTemplate
        {
            get;
            set;
        }

        public DataTemplate UpdateQueueListItemTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Picks one of four row templates from the item's status. Searching, found and not-found
        /// states share the new-driver row. Completed and failed installs share the installed row.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            QueueItem qItem = item as QueueItem;

            if (qItem != null)
            {
                switch (qItem.Status)
                {
                    case QueueItem.QueueItemStatus.NewDriver:
                    case QueueItem.QueueItemStatus.FindingDrivers:
                    case QueueItem.QueueItemStatus.UnableToLocateDriver:
                    case QueueItem.QueueItemStatus.DriversFound:
                        return NewQueueListItemTemplate;
                    case QueueItem.QueueItemStatus.DriverInstallationComplete:
                    case QueueItem.QueueItemStatus.DriverFailedInstallation:
                        return InstalledQueueListItemTemplate;
                    case QueueItem.QueueItemStatus.ScanSetupAvailable:
                        return ScanListItemTemplate;
                    case QueueItem.QueueItemStatus.DriverUpdateAvailable:
                        return UpdateQueueListItemTemplate;
                }
            }

            // Items that aren't a QueueItem, and statuses not listed above, get null, so no
            // template is chosen here.
            return null;
        }         
    }
}
