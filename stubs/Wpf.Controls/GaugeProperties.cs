// Stand-in for the Wpf.Controls library (no registry serves it): the settings of a Gauge. A record,
// since its users copy it with `with`; its members are settable, since they also change it in place.
using System.Windows.Media;

namespace Wpf.Controls;

public record GaugeProperties
{
    public Color BackgroundColor { get; set; } = Colors.Black;
    public Color NeedleColor { get; set; } = Colors.Red;
    public Color Needle2Color { get; set; } = Colors.Orange;
    public Color ScaleColor { get; set; } = Colors.White;
    public Color TicksColor { get; set; } = Colors.White;

    public string MainLabel { get; set; } = "";
    public string Units { get; set; } = "";

    public int MinValue { get; set; }
    public int MaxValue { get; set; } = 100;
    public int ScaleValueDevider { get; set; } = 1;
    public int NumberOfMajorTicks { get; set; } = 10;
    public int NumberOfMinorTicks { get; set; } = 4;
    public int MajorTicksLength { get; set; } = 10;
    public int MajorTicksWidth { get; set; } = 2;
    public int MinorTicksLength { get; set; } = 5;
    public int MinorTicksWidth { get; set; } = 1;

    /// <summary>
    /// Degrees the scale spans, symmetric about the top of the dial.
    /// </summary>
    public double SweepAngle { get; set; } = 270;
    /// <summary>
    /// Scale radius (so needle length) as a share of the dial radius.
    /// </summary>
    public double ScalePosition { get; set; } = 0.8;
    /// <summary>
    /// Text positions: distance of the text centre from the dial top, as a share of the diameter.
    /// </summary>
    public double MainLabelPosition { get; set; } = 0.3;
    public double UnitsPosition { get; set; } = 0.38;
    public double ValuePosition { get; set; } = 0.7;

    public double MainLabelFontSize { get; set; } = 16;
    public double UnitsFontSize { get; set; } = 12;
    public double ScaleFontSize { get; set; } = 12;
    public double ValueFontSize { get; set; } = 24;
    public double NeedleWidth { get; set; } = 3;

    public bool UseNeedleAnimation { get; set; }
    public int NeedleAnimationDuration { get; set; }
}
