/*
 * On load, takes the chart settings from the DataContext's LossesViewerViewModel, gives them to
 * the chart control and draws the chart area through the dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using Dyno.UI.Services;
using Wpf.Controls;
namespace Dyno.UI.Views;

/// <summary>
/// Interaction logic for LossesViewerView.xaml
/// </summary>
public partial class LossesViewerView: UserControl
{
    public LossesViewerView()
    {
        InitializeComponent();
        Loaded += LossesViewer_Loaded;
    }

    private void LossesViewer_Loaded(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as LossesViewerViewModel;
        DrawChart(vm);
    }

    void DrawChart(LossesViewerViewModel vm)
    {
        // Properties are assigned before drawing so that DrawChartArea works on this view model's
        // chart.
        chart1.Properties = vm.Chart1Properties;
        Dispatcher.Invoke(() =>
        {
            chart1.DrawChartArea();
        });
    }
}
