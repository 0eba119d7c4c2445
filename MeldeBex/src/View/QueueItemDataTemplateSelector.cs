using System.Windows;
using System.Windows.Controls;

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
        /// Picks one of four row templates from the item's status. New, recommended, incomplete and
        /// new-or-update queues share the new-queue row. Just and previously installed share the installed row.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            IQueueItem qItem = item as IQueueItem;

            if (qItem != null)
            {
                switch (qItem.Status)
                {
                    case QueueItemStatus.NEW_QUEUE:
                    case QueueItemStatus.NEW_SOFTWARE_RECOMMENDED:
                    case QueueItemStatus.MISSING_COMPONENTS:
                    case QueueItemStatus.NEW_OR_UPDATE_AVAILABLE:
                        return NewQueueListItemTemplate;
                    case QueueItemStatus.JUST_INSTALLED:
                    case QueueItemStatus.PREVIOUSLY_INSTALLED:
                        return InstalledQueueListItemTemplate;
                    case QueueItemStatus.NO_SCAN_DRIVER:
                        return ScanListItemTemplate;
                    case QueueItemStatus.UPDATES_AVAILABLE:
                        return UpdateQueueListItemTemplate;
                }
            }

            // Items that aren't a queue item, and statuses not listed above, get null, so no
            // template is chosen here.
            return null;
        }         
    }
}
