/*
 * Supplies many small view values for printer list items from one converter, with the converter
 * parameter naming which value is wanted. A few parameters are answered before the bound value is
 * examined. The rest require an IPrinterItem and return visibilities, glyph strings, brushes from
 * application resources, or accessible names built from the item's fields and localised texts. A
 * bound IPrinterModel yields its select-this-model label, and the binding is one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using MeldeBex.TextResources;

namespace MeldeBex.View.Converters
{

    public class PrinterConverter : IValueConverter
    {
        const int MAX_INSTALL_STATUS_WIDTH = 800;


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every binding using this converter must pass a ConverterParameter, because a null
            // parameter makes this call throw. Matching against the names below is exact and
            // case-sensitive.
            string parm = parameter.ToString();

            // Custom Device install button
            if (parm == "CustomInstallButtonVisibility")
                return System.Windows.Visibility.Visible;

            //Visibility MatchesVisibility used for UI find
            if (parm == "DetailVisibility" || parm == "MatchesVisibility")
            {
                // A bool value maps directly. A null or non-bool value fails the as-cast and falls
                // through to Visible, so a bound IPrinterItem, for example, shows these parts.
                var result = value as bool?;
                if (result != null)
                {
                    if((bool)result)
                        return System.Windows.Visibility.Visible;
                    else
                        return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }

            if(value is IPrinterItem printerItem)
            {
                if (parm == "MoreActionVisibility")
                {
                    // Collapsed on Arm64 devices whatever the item's state. ViewUtility.Svcs must
                    // be set before any binding asks for this parameter.
                    if (ViewUtility.Svcs!.Env.IsArm64Device())
                    {
                        return System.Windows.Visibility.Collapsed;
                    }
                    return System.Windows.Visibility.Visible;
                }
                if (parm == "ShieldIconVisibility")
                {
                    if (printerItem.RecommendedDriverFound)
                    {
                        return System.Windows.Visibility.Collapsed;
                    }
                    return System.Windows.Visibility.Visible;
                }

                // Returns one of two icon-font glyphs, chosen by whether the item's details are
                // shown.
                if (parm == "ExpandCollapseImageGlyph")
                {
                    if (printerItem.ShowDetails)
                        return "\uE13C";
                    return "\uE1B0";
                }

                if (parm == "ExpandCollapseImageVisibility")
                {
                    if (printerItem.ShowDetailsButton)
                        return System.Windows.Visibility.Visible;
                    return System.Windows.Visibility.Collapsed;
                }

                // These parameters are true for every item.
                if (parm == "UpdateMoreInfoEnable" || parm == "UpdateAutomationEnable")
                    return true;

                // Accessible names are plain concatenations with single spaces. A null
                // concatenates as empty, so DisplayName "Office", Location null and ModelName "M1"
                // give "Office  M1 " followed by the localised text.
                if (parm == "AdvancedAutomationString")
                    return printerItem.DisplayName + " " +  printerItem.Location + " " + printerItem.ModelName + " " + TextResources.TextResources.IDS_ADVANCED_INSTALL;

                if (parm == "ItemBackground")
                {
                    ViewUtility.Svcs!.Status.CountQueues(printerItem, out int updateCount, out int replaceCount, out int choiceCount, out int installedCount, out bool recommendedInstalled, out bool componentUpdateNeeded);

                    // A list with no queues, or any queue with an update, one to replace or one
                    // offering a choice of new or update, gets the main background. Every other
                    // case is grey, and a null AllQueues counts as non-empty here. The other counts from
                    // CountQueues are not used.
                    if ((printerItem.AllQueues?.Count == 0) ||(updateCount > 0) || (replaceCount > 0 ) || choiceCount > 0)
                        return System.Windows.Application.Current.Resources["MainBackgroundColor"];
                    else
                        return System.Windows.Application.Current.Resources["GrayBackgroundColor"];
                }

                if (parm == "MoreInfoString")
                    return printerItem.DisplayName + " " + TextResources.TextResources.IDS_MORE_INFORMATION;

                if (parm == "MoreInfoStringPrintSystem")
                    return printerItem.DisplayName + " " + TextResources.TextResources.IDS_PRINT_SYSTEM + " " + TextResources.TextResources.IDS_MORE_INFORMATION;

                if (parm == "MoreInfoStringPDL")
                    return printerItem.DisplayName + " " + TextResources.TextResources.IDS_DRIVER_PDL + " " + TextResources.TextResources.IDS_MORE_INFORMATION;
 
                if (parm == "MoreInfoStringScanDrivers")
                    return printerItem.DisplayName + " " + TextResources.TextResources.IDS_TWWI_SCAN_DRIVERS + " " + TextResources.TextResources.IDS_MORE_INFORMATION;

                if (parm == "InstalledFakeAutomationString")
                    return printerItem.DisplayName + " " + printerItem.Location + " " + printerItem.ModelName + " " + TextResources.TextResources.IDS_ALREADY_INSTALLED;

                if (parm == "UpdateAutomationString")
                    return printerItem.DisplayName + " " + printerItem.Location + " " + printerItem.ModelName + " " + TextResources.TextResources.IDS_UPDATE;

                if (parm == "NewQueueAutomationString")
                    return printerItem.DisplayName + " " + printerItem.Location + " " + printerItem.ModelName + " " + TextResources.TextResources.IDS_QUICK_INSTALL;

                if (parm == "NewQueueStatusVisibility")
                    return System.Windows.Visibility.Visible;

                if (parm == "AdvancedQueueAutomationString")
                    return printerItem.DisplayName + " " + printerItem.Location + " " + printerItem.ModelName + " " + TextResources.TextResources.IDS_ADVANCED_INSTALL;

                if (parm == "AddQueueAutomationString")
                    return printerItem.DisplayName + " " + printerItem.Location + " " + printerItem.ModelName + " " + TextResources.TextResources.IDS_ADD_QUEUE;

                if (parm == "NoScanAutomationString")
                    return printerItem.DisplayName + " " + printerItem.Location + " " + printerItem.ModelName + " " + TextResources.TextResources.IDS_MISSING_SCAN_DRIVER + " " + TextResources.TextResources.IDS_INSTALL_SCAN_DRIVER;
                
                // An unrecognised parameter for a printer item yields an empty string rather than
                // null.
                return "";
            }
            if (value is IPrinterModel model)
                return model.Name + " " + TextResources.TextResources.IDS_SELECT_THIS_MODEL;
            // Without an item or model, this parameter passes a bound string through unchanged, so
            // a glyph can also be bound directly.
            if (parm == "ExpandCollapseImageGlyph")
                if (value is string validString)
                    return validString;

            // Any other combination of parameter and value, including a null value here, returns
            // null.
            return null;
        }

        /// <summary>
        /// Values never flow back from the view; a two-way binding would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
