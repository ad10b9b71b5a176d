using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.UI.Configuration;
using Dyno.UI.Services;
using Dyno.UI.Views;
using System.Windows.Media;
using Wpf.Controls;

namespace Dyno.UI.Components;

/// <summary>
/// The live plot window: an indicators panel whose running chart shows speed and engine power
/// against the time channel over the last 30 s.
/// </summary>
public partial class LivePlotViewModel : IndicatorsPanelViewModel
{
    private const int PlottedSeconds = 30;
    private static readonly (int Channel, Color Color)[] _plottedChannels = [(ValueChannels.Speed, Colors.Yellow), (ValueChannels.EnginePower, Colors.Red)];

    public LivePlotViewModel()
    {
    }

    public LivePlotViewModel(MessageBus messageBus, IndicatorConfigurationService indicatorConfigurationService, ChannelConfigurationService channelConfigurationService, SettingsService settingsService, IApplicationService applicationService)
        : base(messageBus, indicatorConfigurationService, channelConfigurationService, settingsService, applicationService)
    {
        ParentId = nameof(LivePlotViewModel);
        RunningChart = new ChartProperties
        {
            Title = "Live plot",
            XAxisLegend = "Time s",
            ShowLegendsBox = true,
            ChartLines = _plottedChannels.Select(x => new ChartLine { Name = channelConfigurationService.ChannelsConfiguration.Channels.FirstOrDefault(c => c.Number == x.Channel)?.Name ?? "", Color = x.Color }).ToList()
        };
    }

    protected override void OnChannelsUpdated(UpdateUiChannels evt)
    {
        if (evt.UpdateRate != PresentationUpdateRate.Normal || !evt.Dictionary.TryGetValue(ValueChannels.Time, out var timeValue))
        {
            return;
        }

        var chart = RunningChart!;
        var time = (double)timeValue.Value;
        // The time channel restarts from zero at a test's start, and the plot starts over with it.
        if (chart.ChartLines[0].ChartPoints.LastOrDefault()?.X > time)
        {
            chart.ChartLines.ForEach(l => l.ChartPoints.Clear());
        }

        chart.XMax = (int)Math.Ceiling(time);
        chart.XMin = chart.XMax - PlottedSeconds;
        for (int i = 0; i < _plottedChannels.Length; i++)
        {
            var points = chart.ChartLines[i].ChartPoints;
            if (evt.Dictionary.TryGetValue(_plottedChannels[i].Channel, out var value))
            {
                points.Enqueue(new ChartPoint(time, (double)value.Value));
            }
            while (points.TryPeek(out var first) && first.X < chart.XMin)
            {
                points.TryDequeue(out _);
            }
        }
        chart.AutoScaleY(1, false, true, true);
    }
}
