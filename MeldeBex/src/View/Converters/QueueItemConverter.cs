/*
 * Turns a bound queue item into either display text or a Visibility value for WPF bindings, with
 * the ConverterParameter string choosing which. Convert compares the parameter's ToString against
 * a fixed set of keys. For most keys it builds text from the item's status, name and device, using
 * GetStatusString for the status wording. A missing item yields an empty string or Collapsed,
 * while a null or unrecognised parameter yields null. Conversion runs one way only, since
 * ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MeldeBex.View.Converters
{
    using TextResources = MeldeBex.TextResources.TextResources;

    public class QueueItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,    CultureInfo culture)
        {
            // The as-cast gives null for any value that is not an IQueueItem, and each branch
            // treats that the same as a missing item.
            IQueueItem queue = value as IQueueItem;
            // Every branch repeats the null check on parameter, so a null parameter falls through
            // all of them to the final return null.
            if ((parameter != null) && (parameter.ToString() == "UpdateQueueStatus"))
            {
                if (queue != null)
                {

                    if (queue.Status == QueueItemStatus.UPDATES_AVAILABLE)
                    {
                        return TextResources.IDS_NEW_VERSION_AVAILABLE;
                    }
                    return "";
                }

                return "";

            }
            else if ((parameter != null) && ( parameter.ToString() == "InstalledStatus"))
            {
                if (queue != null)
                {
                    // JUST_INSTALLED maps to IDS_JUST_INSTALLED here but to IDS_INSTALLED in
                    // GetStatusString, so this key and NewQueueStatusString word the same status
                    // differently.
                    if (queue.Status == QueueItemStatus.PREVIOUSLY_INSTALLED)
                    {
                        return TextResources.IDS_PREVIOUSLY_INSTALLED;
                    }
                    else if (queue.Status == QueueItemStatus.JUST_INSTALLED)
                    {
                        return TextResources.IDS_JUST_INSTALLED;
                    }

                    return "";
                }

                return "";

            }
            else if ( (parameter != null) && ( (parameter.ToString() == "NewQueueStatusVisibility") ) )
            {
                if (queue != null)
                {
                    // Only these two statuses show the status element; every other status, and a
                    // missing item, fall through to Collapsed.
                    if(queue.Status == QueueItemStatus.MISSING_COMPONENTS ||
                        queue.Status == QueueItemStatus.NEW_SOFTWARE_RECOMMENDED)
                    {
                        return System.Windows.Visibility.Visible;
                    }
                }

                return System.Windows.Visibility.Collapsed;
            }
            else if ((parameter != null) && (parameter.ToString() == "NewQueueAutomationString"))
            {
                if (queue != null)
                {
                    // Device is dereferenced without a null check, so an item reaching this branch
                    // must have one. Example: with status WAITING_TO_INSTALL, GetStatusString
                    // gives an empty string, so the result is the model, a space, the display
                    // name, two spaces, then the quick-install text.
                    var device = queue.Device;

                    return device.ModelName + " " +
                           device.DisplayName + " " +
                           GetStatusString(queue.Status) + " "+
                           TextResources.IDS_QUICK_INSTALL;
                }

                return "";
            }
            else if ((parameter != null) && (parameter.ToString() == "AdvancedQueueAutomationString"))
            {
                if (queue != null)
                {
                    var device = queue.Device;

                    return device.ModelName + " " +
                           device.DisplayName + " " +
                           GetStatusString(queue.Status) + " " +
                           TextResources.IDS_ADVANCED_INSTALL;
                    
                }

                return "";
            }
            else if ((parameter != null) && (parameter.ToString() == "InstalledFakeAutomationString"))
            {
                if (queue != null)
                {
                    var device = queue.Device;

                    // Unlike the other automation strings, this one ends at the status text with
                    // no action wording after it.
                    return device.ModelName + " " +
                           device.DisplayName + " " +
                           GetStatusString(queue.Status);
                    
                }

                return "";
            }
            else if ((parameter != null) && (parameter.ToString() == "AddQueueAutomationString"))
            {
                if (queue != null)
                {
                    var device = queue.Device;

                    return device.ModelName + " " +
                           device.DisplayName + " " +
                           GetStatusString(queue.Status) + " " +
                           TextResources.IDS_ADD_QUEUE;
                }

                return "";
            }
            else if ((parameter != null) && (parameter.ToString() == "NoScanAutomationString"))
            {
                if (queue != null)
                {
                    var device = queue.Device;

                    // This label ignores the status entirely and always names the missing scan
                    // driver.
                    return device.ModelName + " " +
                           device.DisplayName + " " +
                           TextResources.IDS_MISSING_SCAN_DRIVER + " " +
                           TextResources.IDS_INSTALL_SCAN_DRIVER;
                }

                return "";
            }
            else if ((parameter != null) && (parameter.ToString() == "UpdateAutomationString"))
            {
                if (queue != null)
                {
                    var device = queue.Device;

                    // For any status other than UPDATES_AVAILABLE the update text is empty, which
                    // leaves a double space between the queue name and the update label.
                    var update_string = queue.Status == QueueItemStatus.UPDATES_AVAILABLE ? TextResources.IDS_NEW_VERSION_AVAILABLE : "";

                    return device.ModelName + " " +
                           device.DisplayName + " " +
                           queue.Name + " " +
                           update_string + " " +
                           TextResources.IDS_UPDATE;
                }

                return "";

            }
            else if (parameter != null && (parameter.ToString() == "NewQueueNameVisibility") )
            {
                // Returns Collapsed whatever the value, so an element bound with this key never
                // shows.
                return System.Windows.Visibility.Collapsed;
            }
            else if (parameter != null && (parameter.ToString() == "NewQueueStatusString"))
            {
                if (queue != null)
                {
                    return GetStatusString(queue.Status);
                }

                return "";
            }
            
            // Unknown or null parameters reach here, and the binding receives null rather than an
            // empty string.
            return null;
        }


        /// <summary>
        /// Maps a status to its display text; the waiting statuses and any unlisted value
        /// give "", so callers always get a non-null string.
        /// </summary>
        private string GetStatusString(QueueItemStatus status)
        {
            switch (status)
            {
                case QueueItemStatus.NEW_SOFTWARE_RECOMMENDED:
                    return TextResources.IDS_NEW_SOFTWARE_RECOMMENDED;

                case QueueItemStatus.MISSING_COMPONENTS:
                    return TextResources.IDS_MISSING_COMPONENTS;

                case QueueItemStatus.JUST_INSTALLED:
                    return TextResources.IDS_INSTALLED;

                case QueueItemStatus.WAITING_TO_UPDATE:
                case QueueItemStatus.WAITING_TO_INSTALL:
                    return  "";

                case QueueItemStatus.PREVIOUSLY_INSTALLED:
                    return TextResources.IDS_ALREADY_INSTALLED;

                case QueueItemStatus.UPDATES_AVAILABLE:
                    return TextResources.IDS_UPDATES_AVAILABLE;

                default:
                    return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one way, so any binding that pushes a value back through this
            // converter gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
