/*
 * Turns a bool binding into a Visibility, either directly or inverted when the converter parameter
 * asks for it, and converts one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MeldeBex.View.Converters
{
    class ActivityVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Visibility visibility = System.Windows.Visibility.Collapsed;
            // The parameter is compared in lower case, so "Not" or "DiscoveryComplete" in any
            // casing selects the inverted mode, where false gives Visible and true gives
            // Collapsed.
            var param = parameter?.ToString().ToLowerInvariant();
            if (param == "discoverycomplete" || param == "not")
            {
                // A null value gives Collapsed in both modes; a non-null value that is not a bool
                // throws on the cast.
                if (value != null && (bool)value == false)
                {
                    visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (value != null && (bool)value == true)
                {
                    visibility = System.Windows.Visibility.Visible;
                }
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
