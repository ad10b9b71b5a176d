// Stand-in for the Wpf.Controls library (no registry serves it): a dial gauge drawn in its plainest
// form, a disc with the needle(s), label, units and value text.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Controls;

public class Gauge : FrameworkElement
{
    decimal _value;

    public GaugeProperties Properties { get; set { field = value; InvalidateVisual(); } } = new();
    /// <summary>
    /// The indicator number its panel maps to a channel.
    /// </summary>
    public int Number { get; set; }
    public bool ShowNumber { get; set { field = value; InvalidateVisual(); } }
    public decimal Needle2Value { get; set { field = value; InvalidateVisual(); } }
    public bool EnableNeedle2 { get; set { field = value; InvalidateVisual(); } }

    /// <summary>
    /// Redraws with the current Properties.
    /// </summary>
    public void DrawGauge() => InvalidateVisual();

    public void SetValue(decimal value)
    {
        _value = value;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        GaugeProperties p = Properties;
        double size = Math.Min(ActualWidth, ActualHeight), r = size / 2;
        if (size <= 0)
            return;
        var centre = new Point(ActualWidth / 2, ActualHeight / 2);
        double top = centre.Y - r;
        var text = new SolidColorBrush(p.ScaleColor);

        dc.DrawEllipse(new SolidColorBrush(p.BackgroundColor), null, centre, r, r);
        if (EnableNeedle2)
            DrawNeedle(dc, p, centre, r, Needle2Value, p.Needle2Color);
        DrawNeedle(dc, p, centre, r, _value, p.NeedleColor);

        Draw.Text(dc, this, p.MainLabel, p.MainLabelFontSize, text, new Point(centre.X, top + size * p.MainLabelPosition));
        Draw.Text(dc, this, p.Units, p.UnitsFontSize, text, new Point(centre.X, top + size * p.UnitsPosition));
        Draw.Text(dc, this, _value.ToString("0"), p.ValueFontSize, text, new Point(centre.X, top + size * p.ValuePosition));
        if (ShowNumber)
            Draw.Text(dc, this, Number.ToString(), p.UnitsFontSize, text, new Point(centre.X, top + size * 0.9));
    }

    /// <summary>
    /// The needle turns clockwise from MinValue to MaxValue over SweepAngle; values out of range
    /// stop at the ends.
    /// </summary>
    static void DrawNeedle(DrawingContext dc, GaugeProperties p, Point centre, double r, decimal value, Color color)
    {
        double share = Math.Clamp(((double)value - p.MinValue) / Math.Max(p.MaxValue - p.MinValue, 1), 0, 1);
        double angle = (share - 0.5) * p.SweepAngle * Math.PI / 180, length = r * p.ScalePosition;
        var tip = new Point(centre.X + length * Math.Sin(angle), centre.Y - length * Math.Cos(angle));
        dc.DrawLine(new Pen(new SolidColorBrush(color), p.NeedleWidth), centre, tip);
    }
}
