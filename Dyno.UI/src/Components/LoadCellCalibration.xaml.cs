/*
 * Connects the calibration view to its view model once loaded: the view model gets a callback that
 * redraws both charts from its current chart properties, and the charts are drawn once right away.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dyno.UI.Services;
using Wpf.Controls;

namespace Dyno.UI.Components;

public partial class LoadCellCalibration
{
    public LoadCellCalibration()
    {
        InitializeComponent();
        Loaded += LoadCellCalibration_Loaded;
    }

    private void LoadCellCalibration_Loaded(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as LoadCellCalibrationViewModel;
        // The callback keeps this view model instance, so a later DataContext change is not picked
        // up.
        vm.RedrawCharts = () => DrawCharts(vm);
        DrawCharts(vm);
    }

    private void DrawCharts(LoadCellCalibrationViewModel vm)
    {
        try
        {
            // Invoke runs the drawing on the control's UI thread, so RedrawCharts may be called
            // from other threads.
            Dispatcher.Invoke(() =>
            {
                chart1.Properties = vm.Chart1Properties;
                chart1.DrawChartArea();
                chart1.DrawChartMarkers(vm.Chart1Properties.Markers, 1);

                chart2.Properties = vm.Chart2Properties;
                chart2.DrawChartArea();
            });
        }
        catch (Exception)
        {
        }
    }
}
