/*
 * Shows the outcome of a finished run. A view model turns the recorded samples into power and
 * torque curves over speed, tracks their peaks, optionally overlays a chosen base run as dashed
 * lines, and shows live speed and rpm. The control then hands the prepared chart settings to its
 * chart on load. A base run can arrive through BaseRunSelected at any time, but it is only drawn
 * when OnActivated next rebuilds the chart, so Data and BaseRunData must be set before activation.
 * Live channel updates are handled only between activation and deactivation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.Database.Repositories;
using Dyno.UI.Eventing.Events;
using Dyno.UI.Models;
using Dyno.UI.Services;
using System.Windows;
using System.Windows.Controls;
using Wpf.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Messages receivable:
/// <see cref="BaseRunSelected"/>
/// <see cref="UpdateUiChannels"/>
/// Messages publishable:
/// none
/// </summary>
public partial class RunResultViewModel : ViewModelBase
{
    /// <summary>
    /// Replaced from the live channel stream by OnUpdateUiChannels while the view is active.
    /// </summary>
    [ObservableProperty]
    private ChannelValue _speed;
    [ObservableProperty]
    private ChannelValue _engineRpm;
    /// <summary>
    /// Recomputed from Data.TestData on every activation; each ...Rpm field holds the speed of the
    /// sample where that peak was found.
    /// </summary>
    [ObservableProperty]
    private decimal _maxPower;
    [ObservableProperty]
    private decimal _maxPowerRpm;
    [ObservableProperty]
    private decimal _maxTorque;
    [ObservableProperty]
    private decimal _maxTorqueRpm;

    private readonly IApplicationService _applicationService;
    private readonly MessageBus _messageBus;
    private readonly IVehicleRepository _vehicleRepository;
    private readonly TestFileService _testFileService;
    private readonly RunDataService _runDataService;

    public RunResultViewModel()
    {
    }

    public RunResultViewModel(IApplicationService applicationService, MessageBus messageBus, IVehicleRepository vehicleRepository, TestFileService testFileService, RunDataService runDataService)
    {
        _applicationService = applicationService;
        _messageBus = messageBus;
        _vehicleRepository = vehicleRepository;
        _testFileService = testFileService;
        _runDataService = runDataService;

        // Registered once for the object's lifetime, unlike UpdateUiChannels, so a base run chosen
        // while this view is inactive is still captured.
        _messageBus.RegisterHandler<BaseRunSelected>(OnBaseRunSelected, this);
    }

    protected override void OnActivated()
    {
        // Paired with the unregister in OnDeactivated, so live updates stop when the view is left.
        _messageBus.RegisterHandler<UpdateUiChannels>(OnUpdateUiChannels, this);

        // Peaks start at zero and change only on a strictly greater value. Ties keep the speed of
        // the first sample, and if no value is above zero, both the peak and its speed stay 0.
        MaxPower = 0;
        MaxPowerRpm = 0;
        MaxTorque = 0;
        MaxTorqueRpm = 0;

        ChartProperties = new ChartProperties()
        {
            XMin = 0,
            XAxisLegend = "Speed km/h",
            ChartLines = new List<ChartLine>(2) {
                new ChartLine
                {
                    Color = System.Windows.Media.Colors.Yellow,
                    Name = "Power"
                },
                new ChartLine
                {
                    Color = System.Windows.Media.Colors.Green,
                    Name = "Torque"
                },
            }
        };

        if (Data.TestData != null)
        {
            foreach (IEnumerable<ChannelValue> channelValues in Data.TestData)
            {
                // Each sample must carry exactly one value for each channel used here; Single
                // throws if a channel is missing or repeated.
                decimal speed = channelValues.Single(x => x.Number == ValueChannels.Speed).Value;
                decimal power = channelValues.Single(x => x.Number == ValueChannels.EnginePower).Value;
                decimal torque = channelValues.Single(x => x.Number == ValueChannels.EngineTorque).Value;

                ChartProperties.ChartLines[0].ChartPoints.Enqueue(new ChartPoint(speed, power));
                ChartProperties.ChartLines[1].ChartPoints.Enqueue(new ChartPoint(speed, torque));

                if (power > MaxPower)
                {
                    MaxPower = power;
                    MaxPowerRpm = speed;
                }

                if (torque > MaxTorque)
                {
                    MaxTorque = torque;
                    MaxTorqueRpm = speed;
                }
            }

            // The base run's dashed lines reuse the current run's colours and names and must land
            // at indices 2 and 3, which the loop below and the axis scan rely on.
            if (BaseRunData != null)
            {
                ChartProperties.ChartLines.Add(new ChartLine
                {
                    Color = System.Windows.Media.Colors.Yellow,
                    Name = "Power",
                    LineDashPattern = [1,1]
                });
                ChartProperties.ChartLines.Add(new ChartLine
                {
                    Color = System.Windows.Media.Colors.Green,
                    Name = "Torque",
                    LineDashPattern = [1,1]
                });

                foreach (IEnumerable<ChannelValue> channelValues in BaseRunData)
                {
                    decimal speed = channelValues.Single(x => x.Number == ValueChannels.Speed).Value;
                    decimal power = channelValues.Single(x => x.Number == ValueChannels.EnginePower).Value;
                    decimal torque = channelValues.Single(x => x.Number == ValueChannels.EngineTorque).Value;

                    ChartProperties.ChartLines[2].ChartPoints.Enqueue(new ChartPoint(speed, power));
                    ChartProperties.ChartLines[3].ChartPoints.Enqueue(new ChartPoint(speed, torque));
                }
            }
        }

        if (Data.LossesMeasurementStopped is not null)
        {
            for (int i = 0; i < Data.LossesMeasurementStopped.LossesData.Count; i++)
            {
                var p = Data.LossesMeasurementStopped.LossesData[i];
                ChartProperties.ChartLines[0].ChartPoints.Enqueue(new ChartPoint(p.X, p.Y));
            }
        }

        // At least one point must exist across the lines, since Max on an empty list throws.
        List<ChartPoint> dataPoints = [.. ChartProperties.ChartLines[0].ChartPoints];
        if (ChartProperties.ChartLines[1].ChartPoints.Count > 0)
            dataPoints.AddRange(ChartProperties.ChartLines[1].ChartPoints);
        // The base run's lines at indices 2 and 3 count too, so its curves are not clipped.
        if (ChartProperties.ChartLines.Count > 3)
        {
            dataPoints.AddRange(ChartProperties.ChartLines[2].ChartPoints);
            dataPoints.AddRange(ChartProperties.ChartLines[3].ChartPoints);
        }

        // Two and six percent of headroom are added, then rounded up: a top speed of 147 gives
        // 149.94 and an X maximum of 150, and a top value of 210 gives 222.6 and a Y maximum of
        // 223.
        ChartProperties.XMax = (int)Math.Ceiling(dataPoints.Max(x => x.X) * 1.02f);
        int yMax = (int)Math.Ceiling(dataPoints.Max(x => x.Y) * 1.06f);
        ChartProperties.YAxes =
        [
            new ChartYAxis(1, 0, yMax)
        ];
    }

    protected override void OnDeactivated()
    {
        _messageBus.UnregisterHandler<UpdateUiChannels>(this);
    }

    /// <summary>
    /// Set by OnBaseRunSelected; read only when the chart is rebuilt in OnActivated.
    /// </summary>
    public IEnumerable<IEnumerable<ChannelValue>> BaseRunData { get; set; }
    public RunResultViewData Data { get; set; }
    public ChartProperties ChartProperties { get; set; }

    private void OnUpdateUiChannels(UpdateUiChannels evt)
    {
        Speed = evt.ChannelValues.Single(x => x.Number == ValueChannels.Speed);
        EngineRpm = evt.ChannelValues.Single(x => x.Number == ValueChannels.EngineRPM);
    }

    private void OnBaseRunSelected(BaseRunSelected evt)
    {
        // Only the calculated data of the chosen run is kept, and it replaces any earlier base
        // run.
        BaseRunData = _runDataService.GetRunData(evt.BaseRun.Entity).CalculatedData;
    }

    /// <summary>
    /// Picks the samples out of one of the test-finished events. Types are matched exactly, so
    /// subclasses are not recognised, and any other type leaves both properties null.
    /// </summary>
    public class RunResultViewData
    {
        public RunResultViewData(object data)
        {
            if (data.GetType() == typeof(DynamicPowerTestFinished))
            {
                TestData = ((DynamicPowerTestFinished)data).TestData;
            }
            else if (data.GetType() == typeof(TransientPowerTestFinished))
            {
                TestData = ((TransientPowerTestFinished)data).TestData;
            }
            else if (data.GetType() == typeof(StaticPowerTestFinished))
            {
                TestData = ((StaticPowerTestFinished)data).TestData;
            }
            else if (data.GetType() == typeof(LossesMeasurementStopped))
            {
                // For losses the whole event is kept, since OnActivated reads its LossesData
                // points rather than channel samples.
                LossesMeasurementStopped = ((LossesMeasurementStopped)data);
            }
        }

        public IEnumerable<IEnumerable<ChannelValue>> TestData { get; set; }
        public LossesMeasurementStopped LossesMeasurementStopped { get; set; }
    }
}

/// <summary>
/// Shows RunResultViewModel: live speed and rpm, the peaks and the chart of the finished test.
/// </summary>
public partial class RunResultView : UserControl
{
    public RunResultView()
    {
        InitializeComponent();
        Loaded += RunResultView_Loaded;
    }

    /// <summary>
    /// The view is built when the result is navigated to, after OnActivated has filled the chart.
    /// </summary>
    private void RunResultView_Loaded(object sender, RoutedEventArgs e)
    {
        // DataContext must already be a RunResultViewModel here, or the cast throws; the chart is
        // drawn again each time Loaded fires.
        chart.Properties = ((RunResultViewModel)DataContext).ChartProperties;
        chart.DrawChartArea();
    }
}
