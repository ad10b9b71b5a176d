using System;
using System.Windows;
using System.Windows.Controls;
using Dyno.Core.Models.Enums;

namespace Dyno.UI.Components
{
    /// <summary>
    /// Interaction logic for LivePlot.xaml
    /// </summary>
    public partial class LivePlot : UserControl
    {
        public LivePlot()
        {
            InitializeComponent();
            // The view model asks for a redraw at each update of the normal rate.
            DataContextChanged += (_, e) =>
            {
                if (e.NewValue is Views.IndicatorsPanelViewModel viewModel)
                    viewModel.UpdateValues = rate => { if (rate == PresentationUpdateRate.Normal) UpdateChart(); };
            };
        }
        /// <summary>
        /// Redraws the live chart from RunningChart on the UI thread. This does nothing while the
        /// panel is inactive or the DataContext is not an IndicatorsPanelViewModel.
        /// </summary>
        public void UpdateChart()
        {
            try
            {
                // Invoke blocks the calling thread until the redraw finishes, so it can be called
                // from a non-UI thread. Any exception is swallowed.
                Dispatcher.Invoke(() =>
                {
                    var viewModel = DataContext as Views.IndicatorsPanelViewModel;
                    if (viewModel == null || !viewModel.Active)
                    {
                        return;
                    }
                    livePlotChart.Properties = viewModel.RunningChart;
                    livePlotChart.DrawChartArea();
                });
            }
            catch (Exception)
            {
            }

        }
    }
}
