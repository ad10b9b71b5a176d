/*
 * Once loaded, gives its view model a callback that redraws the preview chart from the model's
 * chart properties, and sends a double-clicked list row's index to the model's remove command.
 */
using Dyno.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dyno.UI.Views;

public partial class DatabaseView : UserControl
{
    public DatabaseView()
    {
        this.InitializeComponent();
        this.Loaded += DatabaseView_Loaded;
    }

    private void DatabaseView_Loaded(object sender, RoutedEventArgs e)
    {
        (DataContext as DatabaseViewModel).DrawPreviewChart = new Action(DrawPreviewChart);
    }

    void DrawPreviewChart()
    {
        var vm = DataContext as DatabaseViewModel;

        previewChart.Properties = vm.PreviewChartProperties; 
        previewChart.DrawChartArea();
    }

    private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var vm = DataContext as DatabaseViewModel;
        // SelectedIndex is -1 when no row is selected, and that value is passed on to the command
        // unchanged.
        var selectedIndex = (sender as ListView).SelectedIndex;
        vm.RemoveRunFromListCommand.Execute(selectedIndex);
    }
}
