/*
 * Picks a list-item template for a printer item from the states of its queues. A printer with no
 * queues gets the new template. A printer with any queue that has missing components or available
 * updates gets the update template, and any other printer gets the installed template. The
 * selector also resets the item's info-button flag, sets it again only for the update template,
 * and clears the recommended-driver flag when the app is not running as admin. A null item yields
 * a null template.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MeldeBex.View;

public class InstallSelectorTemplateSelector : DataTemplateSelector
{
    public DataTemplate NewQueueListItemTemplate { get; set; }
    public DataTemplate InstalledQueueListItemTemplate { get; set; }
    public DataTemplate ScanListItemTemplate { get; set; }
    public DataTemplate UpdateQueueListItemTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        DataTemplate ret = null;

        if (item != null)
        {
            ViewUtility.Logger.LogEvent(string.Format("SelectTemplate for {0} with {1} queues", (item as IPrinterItem).DisplayName,
                (item as IPrinterItem)?.AllQueues?.Count));
            var printerItem = item as IPrinterItem;
            // The flag is cleared first so that it reflects only this selection.
            printerItem.ShowInfoButton = false;

            if (printerItem.AllQueues.Count == 0)
            {
                ViewUtility.Logger.LogEvent("SelectTemplate no queues - new");
                return NewQueueListItemTemplate;
            }

            ret = InstalledQueueListItemTemplate;

            // Update is sticky: once one queue needs it, later queues cannot revert to Installed.
            // Other statuses never change the result.
            foreach (var queue in printerItem.AllQueues.ToArray())
            {
                ViewUtility.Logger.LogEvent(string.Format("SelectTemplate queue={0}", queue.Status));

                switch (queue.Status)
                {
                    case QueueItemStatus.MISSING_COMPONENTS:
                    case QueueItemStatus.UPDATES_AVAILABLE:
                        ViewUtility.Logger.LogEvent("SelectTemplate Update Or ComponentMissingOrOutOfDate");

                        ret = UpdateQueueListItemTemplate;

                        continue;

                    default:
                        continue;
                }
            }

            // For example, queues with statuses other, UPDATES_AVAILABLE and other end here with
            // the update template, so the info button is shown.
            if (ret == UpdateQueueListItemTemplate)
            {
                ViewUtility.Logger.LogEvent("SelectTemplate ShowInfoButton");
                printerItem.ShowInfoButton = true;

                // When the app is not running as admin, the item is marked as having no
                // recommended driver, whatever value it held before.
                if (!App.IsAppRunningAsAdmin)
                {
                    printerItem.RecommendedDriverFound = false;
                }
            }
        }

        return ret;
    }
}
