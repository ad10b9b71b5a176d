// Stand-in for the Wpf.Controls library (no registry serves it): text drawing shared by the
// stand-in controls.
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Wpf.Controls;

internal static class Draw
{
    /// <summary>
    /// Draws the text centred on the point; empty text draws nothing.
    /// </summary>
    public static void Text(DrawingContext dc, Visual visual, string? text, double size, Brush brush, Point centre)
    {
        if (string.IsNullOrEmpty(text))
            return;
        var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            new Typeface("Segoe UI"), Math.Max(size, 1), brush, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
        dc.DrawText(formatted, new Point(centre.X - formatted.Width / 2, centre.Y - formatted.Height / 2));
    }
}
