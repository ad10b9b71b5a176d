// Stand-in for the Wpf.Controls library (no registry serves it): the numeric indicators, drawn in
// their plainest form, label above value and units, and a bar for ValueBarIndicator.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Controls;

/// <summary>
/// What the three indicators share; each stays its own type, since panels look them up by type.
/// </summary>
public abstract class ValueIndicatorBase : FrameworkElement
{
    /// <summary>
    /// The indicator number its panel maps to a channel.
    /// </summary>
    public int Number { get; set; }
    public decimal Value { get; set { field = value; InvalidateVisual(); } }
    public string Label { get; set { field = value; InvalidateVisual(); } } = "";
    public string Units { get; set { field = value; InvalidateVisual(); } } = "";
    public bool ShowNumber { get; set { field = value; InvalidateVisual(); } }

    protected virtual Brush ValueBrush => Brushes.White;

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;
        string label = ShowNumber ? $"{Number} {Label}" : Label;
        Draw.Text(dc, this, label, Math.Max(h * 0.15, 8), Brushes.Gray, new Point(w / 2, h * 0.15));
        Draw.Text(dc, this, $"{Value:0.##} {Units}", Math.Max(h * 0.35, 8), ValueBrush, new Point(w / 2, h * 0.55));
    }
}

public class ValueIndicator : ValueIndicatorBase
{
    /// <summary>
    /// Its panel reads it back as a SolidColorBrush, so it starts as one.
    /// </summary>
    public Brush ValueForeGround { get; set { field = value; InvalidateVisual(); } } = new SolidColorBrush(Colors.White);

    protected override Brush ValueBrush => ValueForeGround;
}

public class ValueIndicator2 : ValueIndicatorBase
{
    public Brush ValueForeGround { get; set { field = value; InvalidateVisual(); } } = new SolidColorBrush(Colors.White);

    protected override Brush ValueBrush => ValueForeGround;
}

public class ValueBarIndicator : ValueIndicatorBase
{
    public decimal MaxValue { get; set { field = value; InvalidateVisual(); } } = 100;

    /// <summary>
    /// Adds a bar along the bottom, filled by the share of Value in 0..MaxValue.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        double share = MaxValue > 0 ? Math.Clamp((double)(Value / MaxValue), 0, 1) : 0;
        var bar = new Rect(0, ActualHeight * 0.85, ActualWidth, ActualHeight * 0.15);
        dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), bar);
        dc.DrawRectangle(Brushes.SteelBlue, null, new Rect(bar.X, bar.Y, bar.Width * share, bar.Height));
    }
}
