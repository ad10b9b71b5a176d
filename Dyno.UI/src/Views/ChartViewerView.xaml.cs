using System.Windows;
using System.Windows.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Shows ChartViewerViewModel: its runs, the main and additional charts, presets and properties.
/// </summary>
public partial class ChartViewerView : UserControl
{
    public ChartViewerView()
    {
        InitializeComponent();
        Loaded += ChartViewerView_Loaded;
    }

    /// <summary>
    /// The view model redraws through this view once it is shown, and it draws what the view
    /// model prepared while the view did not exist yet.
    /// </summary>
    private void ChartViewerView_Loaded(object sender, RoutedEventArgs e)
    {
        var vm = (ChartViewerViewModel)DataContext;
        vm.RedrawChart = () => Dispatcher.Invoke(() => DrawCharts(vm));
        DrawCharts(vm);
    }

    /// <summary>
    /// Properties are assigned before DrawChartArea, since the view model replaces the lines.
    /// </summary>
    void DrawCharts(ChartViewerViewModel vm)
    {
        mainChart.Properties = vm.MainChartProperties;
        mainChart.DrawChartArea();
        additionalChart.Properties = vm.AdditionalChartProperties;
        additionalChart.DrawChartArea();
    }
}
