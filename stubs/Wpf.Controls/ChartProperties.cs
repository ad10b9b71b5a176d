// Stand-in for the Wpf.Controls library (no registry serves it): what a Chart draws, its lines,
// points, Y axes and markers, and the scaling of its axes to the data.
using System.Collections.Concurrent;
using System.Windows.Media;

namespace Wpf.Controls;

public class ChartProperties
{
    public string Title { get; set; } = "";
    public string XAxisLegend { get; set; } = "";
    public bool ShowLegendsBox { get; set; }
    public bool EnableMeasurement { get; set; }
    public int XMin { get; set; }
    public int XMax { get; set; } = 100;
    public List<ChartLine> ChartLines { get; set; } = [];
    public List<ChartMarker> Markers { get; set; } = [];
    /// <summary>
    /// Starts with axis 1; a line finds its axis by YAxisNumber.
    /// </summary>
    public List<ChartYAxis> YAxes { get; set; } = [new(1, 0, 100)];
    public ChartYAxis MainYAxis => YAxes[0];

    public void SetYAxisMax(int max, int yAxisNumber) => YAxes.First(a => a.Number == yAxisNumber).Max = max;

    /// <summary>
    /// Fits XMin and/or XMax to the points of all lines; no points leave them as they are.
    /// </summary>
    public void AutoScaleX(bool min, bool max, bool round)
    {
        List<double> xs = ChartLines.SelectMany(l => l.ChartPoints).Select(c => c.X).ToList();
        if (xs.Count == 0)
            return;
        (double lo, double hi) = Fit(xs.Min(), xs.Max(), round);
        if (min)
            XMin = (int)Math.Floor(lo);
        if (max)
            XMax = (int)Math.Ceiling(hi);
    }

    /// <summary>
    /// Fits the axis's Min and/or Max to the points of the lines drawn on it.
    /// </summary>
    public void AutoScaleY(int yAxisNumber, bool min, bool max, bool round)
    {
        List<double> ys = ChartLines.Where(l => l.YAxisNumber == yAxisNumber)
            .SelectMany(l => l.ChartPoints).Select(c => c.Y).ToList();
        if (ys.Count == 0)
            return;
        ChartYAxis axis = YAxes.First(a => a.Number == yAxisNumber);
        (double lo, double hi) = Fit(ys.Min(), ys.Max(), round);
        if (min)
            axis.Min = lo;
        if (max)
            axis.Max = hi;
    }

    /// <summary>
    /// With round, both ends move outward to a whole step, a power of ten between a hundredth and
    /// a tenth of the range: 3.2..187 gives 0..190.
    /// </summary>
    static (double, double) Fit(double lo, double hi, bool round)
    {
        if (!round || hi <= lo)
            return (lo, hi);
        double step = Math.Pow(10, Math.Floor(Math.Log10(hi - lo)) - 1);
        return (Math.Floor(lo / step) * step, Math.Ceiling(hi / step) * step);
    }
}

public class ChartLine
{
    public string Name { get; set; } = "";
    public Color Color { get; set; } = Colors.White;
    public int YAxisNumber { get; set; } = 1;
    public double Thickness { get; set; } = 1;
    public bool ShowLegend { get; set; } = true;
    /// <summary>
    /// Dash and gap lengths in line thicknesses; null draws a solid line.
    /// </summary>
    public DoubleCollection? LineDashPattern { get; set; }
    public ConcurrentQueue<ChartPoint> ChartPoints { get; set; } = new();
}

public class ChartPoint(double x, double y)
{
    public ChartPoint(decimal x, decimal y) : this((double)x, (double)y) { }
    public ChartPoint(int x, int y) : this((double)x, (double)y) { }

    public double X { get; set; } = x;
    public double Y { get; set; } = y;
}

public class ChartYAxis(int number, double min, double max)
{
    public int Number { get; set; } = number;
    public double Min { get; set; } = min;
    public double Max { get; set; } = max;
}

public class ChartMarker
{
    public ChartPoint Point { get; set; } = new(0, 0);
    public Color Color { get; set; } = Colors.Red;
}
