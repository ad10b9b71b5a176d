/*
 * Data classes nested inside ChartConfiguration. A set holds a main chart and an additional chart,
 * a chart holds axis settings and a list of lines, and a line binds one channel to one Y axis.
 * ChartLineConfiguration converts to and from the chart viewer's line view model. It stores the
 * colour as a string and the pattern as its number.
 */
namespace Dyno.UI.Configuration;

public class ChartsConfigurationSet
{
    public bool AdditionalChartEnabled { get; set; }
    /// <summary>
    /// The initialisers give a non-null chart both when a set is built in code and when the JSON
    /// omits it.
    /// </summary>
    public ChartConfigurationSet MainChart { get; set; } = new ChartConfigurationSet();
    public ChartConfigurationSet AdditionalChart { get; set; } = new ChartConfigurationSet();
}

public class ChartConfigurationSet
{
    public int XChannelNumber { get; set; }
    public bool AutoScaleX { get; set; }
    public int ManualXMin { get; set; }
    public int ManualXMax { get; set; }
    public bool AutoScaleY1 { get; set; }
    public double ManualY1Min { get; set; }
    public double ManualY1Max { get; set; }
    public bool AutoScaleY2 { get; set; }
    public double ManualY2Min { get; set; }
    public double ManualY2Max { get; set; }
    public List<ChartLineConfiguration> Lines { get; set; } = new List<ChartLineConfiguration>();
}

public class ChartLineConfiguration
{
    /// <summary>
    /// Pattern numbers 1 to 5 with their dash arrays; pattern 1 has none. ToVm finds a pattern by
    /// its number, so a stored LinePattern outside 1–5 makes Single throw.
    /// </summary>
    public static List<Views.ChartViewerViewModel.ChartLinePattern> DefaultChartLinePatterns =
    [
        new Views.ChartViewerViewModel.ChartLinePattern(1, null),
        new Views.ChartViewerViewModel.ChartLinePattern(2,
            new System.Windows.Media.DoubleCollection { 1, 1 }),
        new Views.ChartViewerViewModel.ChartLinePattern(3,
            new System.Windows.Media.DoubleCollection { 2, 4 }),
        new Views.ChartViewerViewModel.ChartLinePattern(4,
            new System.Windows.Media.DoubleCollection { 3, 9 }),
        new Views.ChartViewerViewModel.ChartLinePattern(5,
            new System.Windows.Media.DoubleCollection { 2, 2, 4, 2 })
    ];
    
    public int LineNumber { get; set; }
    public bool Enabled { get; set; }
    public int ChannelNumber { get; set; }
    /// <summary>
    /// YAxis defaults to 1 and Thickness to 2, and lines read from JSON without these values keep
    /// the defaults.
    /// </summary>
    public int YAxis { get; set; } = 1;
    public string Color { get; set; }
    public int LinePattern { get; set; }
    public int Thickness { get; set; } = 2;

    public ChartLineConfiguration() { }
    /// <summary>
    /// The colour is saved through Color.ToString, which gives an #AARRGGBB string that
    /// ColorConverter parses again in ToVm.
    /// </summary>
    public ChartLineConfiguration(Views.ChartViewerViewModel.ChartLineConfigurationVm vm)
    {
        LineNumber = vm.Number;
        Thickness = vm.Thickness;
        Enabled = vm.Enabled;
        ChannelNumber = vm.ChannelNumber;
        LinePattern = vm.LinePattern.Number;
        YAxis = vm.YAxisNumber;
        Color = vm.Color.ToString();
    }

    /// <summary>
    /// A null Color becomes white, and any other Color must be a string that ColorConverter can
    /// parse.
    /// </summary>
    public Views.ChartViewerViewModel.ChartLineConfigurationVm ToVm()
    {
        return new Views.ChartViewerViewModel.ChartLineConfigurationVm
        {
            Number = LineNumber,
            ChannelNumber = ChannelNumber,
            Color = Color != null ? (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Color) : System.Windows.Media.Colors.White,
            Enabled = Enabled,
            YAxisNumber = YAxis,
            LinePattern = DefaultChartLinePatterns.Single(x => x.Number == LinePattern),
            Thickness = Thickness
        };
    }
}
