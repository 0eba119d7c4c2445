using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MeldeBex.View;

/// <summary>
///     Standard TextBlock where tooltip only appears if the text is trimmed due to size constraints
///     https://stackoverflow.com/questions/10717859/how-to-tell-if-a-wpf-textblock-is-being-trimmed-due-to-a-length-too-big-for-the/52540860#52540860
/// </summary>
public class ToolTipTruncationTextBlock : TextBlock
{
    /// <summary>
    ///     Gets invoked whenever the ToolTip of a control is about to be shown.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnToolTipOpening(ToolTipEventArgs e)
    {
        // Tooltip suppression only applies when trimming is on. With no trimming the tooltip
        // always shows.
        if (TextTrimming != TextTrimming.None)
        {
            e.Handled = !IsTextTrimmed();

            return;
        }
    }

    private bool IsTextTrimmed()
    {
        var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        var formattedText = new FormattedText(Text, System.Threading.Thread.CurrentThread.CurrentCulture,
            FlowDirection, typeface, FontSize, Foreground);
        // Widths are rounded to 4 places so tiny layout rounding does not count as trimmed.
        var textWidth = System.Math.Round(formattedText.Width, 4);
        var constraintWidth = System.Math.Round(ActualWidth, 4);
        // Capacity is width times whole visible lines, e.g. 100 wide, 40 high, 16 per line gives 2
        // lines, 200 units. Text wider than that is trimmed.
        var lines = (int)(ActualHeight / formattedText.Height);
        var linesWidth = constraintWidth * lines;

        return textWidth > linesWidth;
    }
}
