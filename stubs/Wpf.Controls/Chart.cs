// Stand-in for the Wpf.Controls library (no registry serves it): a line chart drawn in its plainest
// form, title, X legend, a frame, one polyline per line and a dot per marker.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Controls;

public class Chart : FrameworkElement
{
    const double Left = 40, Right = 10, Top = 25, Bottom = 25;

    List<ChartMarker> _markers = [];
    int _markersYAxis = 1;

    public ChartProperties? Properties { get; set; }

    /// <summary>
    /// Redraws from the current Properties, without markers.
    /// </summary>
    public void DrawChartArea()
    {
        _markers = [];
        InvalidateVisual();
    }

    /// <summary>
    /// Adds the markers, placed on the given Y axis, to the drawing.
    /// </summary>
    public void DrawChartMarkers(List<ChartMarker> markers, int yAxisNumber)
    {
        _markers = markers;
        _markersYAxis = yAxisNumber;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        ChartProperties? p = Properties;
        if (p == null || ActualWidth <= Left + Right || ActualHeight <= Top + Bottom)
            return;
        var area = new Rect(Left, Top, ActualWidth - Left - Right, ActualHeight - Top - Bottom);

        Draw.Text(dc, this, p.Title, 14, Brushes.Gray, new Point(ActualWidth / 2, Top / 2));
        Draw.Text(dc, this, p.XAxisLegend, 12, Brushes.Gray, new Point(ActualWidth / 2, ActualHeight - Bottom / 2));
        dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), area);

        dc.PushClip(new RectangleGeometry(area));
        foreach (ChartLine line in p.ChartLines.ToArray())
        {
            List<Point> points = line.ChartPoints.Select(c => Map(p, area, c, line.YAxisNumber)).ToList();
            if (points.Count < 2)
                continue;
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], false, false);
                context.PolyLineTo(points.Skip(1).ToList(), true, false);
            }
            var pen = new Pen(new SolidColorBrush(line.Color), line.Thickness);
            if (line.LineDashPattern != null)
                pen.DashStyle = new DashStyle(line.LineDashPattern, 0);
            dc.DrawGeometry(null, pen, geometry);
        }
        foreach (ChartMarker marker in _markers.ToArray())
            dc.DrawEllipse(new SolidColorBrush(marker.Color), null, Map(p, area, marker.Point, _markersYAxis), 3, 3);
        dc.Pop();
    }

    /// <summary>
    /// Chart values to screen; a line whose axis number is missing uses the main axis.
    /// </summary>
    static Point Map(ChartProperties p, Rect area, ChartPoint c, int yAxisNumber)
    {
        ChartYAxis axis = p.YAxes.FirstOrDefault(a => a.Number == yAxisNumber) ?? p.MainYAxis;
        double x = (c.X - p.XMin) / (p.XMax == p.XMin ? 1 : p.XMax - p.XMin);
        double y = (c.Y - axis.Min) / (axis.Max == axis.Min ? 1 : axis.Max - axis.Min);
        return new Point(area.Left + x * area.Width, area.Bottom - y * area.Height);
    }
}
