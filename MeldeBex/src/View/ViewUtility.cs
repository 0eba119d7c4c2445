/*
 * Holds static services, a service provider and a logger that the views share, plus colour
 * helpers. The accent brush comes from the window glass colour on Windows 10 and 11 and is null on
 * other systems. Three uxtheme functions are bound by export ordinal instead of by name.
 * GetBackgroundColor walks up the logical parent chain until it finds a control whose background
 * is a solid brush with non-zero alpha, and it falls back to black.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace MeldeBex.View;

public class ViewUtility
{
    public static IServices Svcs { get; set; }

    public static IServiceProvider ServiceProvider { get; set; }
    /// <summary>
    /// The template selector writes its selection log through this logger without a null check, so
    /// it has to be assigned before any templates are selected.
    /// </summary>
    public static ILogEvent Logger { get; set; }

    public static Brush GetAccentColorBrush()
    {
        switch (App.OSType)
        {
            case OSTypes.Windows10:
            case OSTypes.Windows11:

                return new SolidColorBrush(SystemParameters.WindowGlassColor);
            default:
                return null;
        }
    }

    /// <summary>
    /// These entry points are export ordinals, not names, and each MarshalAs Bool parameter is
    /// passed as a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport("uxtheme.dll", EntryPoint = "#98")]
    public static extern int GetImmersiveUserColorSetPreference(
    [MarshalAs(UnmanagedType.Bool)] bool bForceCheckRegistry,
    [MarshalAs(UnmanagedType.Bool)] bool bSkipCheckOnFail);

    [DllImport("uxtheme.dll", EntryPoint = "#95")]
    public static extern uint GetImmersiveColorFromColorSetEx(
        uint dwImmersiveColorSet,
        uint dwImmersiveColorType,
        [MarshalAs(UnmanagedType.Bool)] bool bIgnoreHighContrast,
        uint dwHighContrastCacheMode);

    [DllImport("uxtheme.dll", EntryPoint = "#96")]
    public static extern uint GetImmersiveColorTypeFromName(IntPtr pName);

    /// <summary>
    /// https://stackoverflow.com/questions/5556910/is-there-a-reliable-way-to-get-the-background-color-for-a-wpf-frameworkelement
    /// </summary>
    public static Color GetBackgroundColor(FrameworkElement element)
    {
        // Reaching a null element, which includes stepping past the root of the tree, ends the
        // search with black.
        if (element == null)
        {
            return Colors.Black;
        }

        var control = element as System.Windows.Controls.Control;
        if (null != control)
        {
            var solidColorBrush = control.Background as SolidColorBrush;
            if (null == solidColorBrush)
            {
                // non SolidColorBrush found, try finding in parents
                return GetBackgroundColor(element.Parent as FrameworkElement);
            }
            else
            {
                // Only an alpha of 0 counts as no background. For example, alpha 0 moves the
                // search to the parent, while alpha 1 is returned as it is.
                if (solidColorBrush.Color.A > 0)
                {
                    return solidColorBrush.Color;
                }
                else
                {
                    // transparent SolidColorBrush found, try finding in parents
                    return GetBackgroundColor(control.Parent as FrameworkElement);
                }
            }
        }
        else
        {
            // non Control found, looking in Parent element
            return GetBackgroundColor(element.Parent as FrameworkElement);
        }
    }
}
