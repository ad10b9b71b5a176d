using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.UI.Components;
using Dyno.UI.Configuration;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using Dyno.UI.Services;
using System.Windows;
using System.Windows.Media;
using Wpf.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Feeds one indicators panel (IndicatorsPanel1-4, chosen by ViewNumber): the channel values of
/// every UpdateUiChannels while active, and the indicators of its view from
/// IndicatorConfigurationService, keyed by indicator number.
/// Messages receivable:
/// <see cref="UpdateUiChannels"/>
/// </summary>
public partial class IndicatorsPanelViewModel : ViewModelBase
{
    private readonly MessageBus _messageBus;
    private readonly IndicatorConfigurationService _indicatorConfigurationService;
    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly SettingsService _settingsService;
    private readonly IApplicationService _applicationService;

    [ObservableProperty]
    private int _viewNumber = 1;

    public IndicatorsPanelViewModel()
    {
    }

    public IndicatorsPanelViewModel(MessageBus messageBus, IndicatorConfigurationService indicatorConfigurationService, ChannelConfigurationService channelConfigurationService, SettingsService settingsService, IApplicationService applicationService)
    {
        _messageBus = messageBus;
        _indicatorConfigurationService = indicatorConfigurationService;
        _channelConfigurationService = channelConfigurationService;
        _settingsService = settingsService;
        _applicationService = applicationService;
    }

    /// <summary>
    /// Names the owner; several panels are on the bus at once, so each registers under its own name.
    /// </summary>
    public string ParentId { get; set; } = "";
    private string ConsumerName => $"{nameof(IndicatorsPanelViewModel)}_{ParentId}";

    public IReadOnlyDictionary<int, ChannelValue> ChannelValues { get; private set; } = new Dictionary<int, ChannelValue>();
    public Dictionary<int, IndicatorConfiguration> ValueIndicatorsMapping { get; private set; } = [];
    public bool ShowIndicatorsNumber { get; private set; }

    /// <summary>
    /// Set by the panel view when it loads: redraw the values for a rate, apply the mapping.
    /// </summary>
    public Action<PresentationUpdateRate>? UpdateValues { get; set; }
    public Action? UpdateIndicatorsConfig { get; set; }

    /// <summary>
    /// The second needles of dials 101 (speed) and 102 (rpm) show the brake setpoint (channel 3)
    /// while the brake holds that quantity.
    /// </summary>
    public decimal Gauge1Needle2Value { get; private set; }
    public decimal Gauge2Needle2Value { get; private set; }
    public bool ShowGauge1Needle2 { get; private set; }
    public bool ShowGauge2Needle2 { get; private set; }

    /// <summary>
    /// The running chart of the live plot; panels that draw no chart leave it null.
    /// </summary>
    public ChartProperties? RunningChart { get; protected set; }

    protected override void OnActivated()
    {
        LoadMapping();
        _messageBus.RegisterHandler<UpdateUiChannels>(OnUpdateUiChannels, ConsumerName);
    }

    protected override void OnDeactivated()
    {
        _messageBus.UnregisterHandler<UpdateUiChannels>(ConsumerName);
    }

    public void ChangeView(int viewNumber)
    {
        ViewNumber = viewNumber;
        LoadMapping();
    }

    private void LoadMapping()
    {
        // Frozen, as the configurations are shared with the second window, which may run on its own thread.
        var defaultBrush = new SolidColorBrush(Application.Current.TryFindResource("FontColor") as Color? ?? Colors.White);
        defaultBrush.Freeze();
        var indicators = _indicatorConfigurationService.Views.GetValueOrDefault(ViewNumber, []);
        foreach (var indicator in indicators)
        {
            // Label and units are not stored with the mapping; they come from the channel.
            var channel = _channelConfigurationService.ChannelsConfiguration.Channels.FirstOrDefault(c => c.Number == indicator.ChannelNumber);
            indicator.Label = channel?.Name ?? $"Channel {indicator.ChannelNumber}";
            indicator.Units = channel?.Units ?? "";
            indicator.DefaultColorBrush = defaultBrush;
        }
        ValueIndicatorsMapping = indicators.ToDictionary(x => x.Number);
        ShowIndicatorsNumber = _settingsService.GetApplicationSetting(Constants.ShowIndicatorsNumber, false);
        UpdateIndicatorsConfig?.Invoke();
    }

    private void OnUpdateUiChannels(UpdateUiChannels evt)
    {
        ChannelValues = evt.Dictionary;
        if (evt.UpdateRate == PresentationUpdateRate.Normal)
        {
            var mode = evt.Dictionary.TryGetValue(ValueChannels.BrakeControlMode, out var modeValue) ? modeValue.Value.GetEnumValue<BrakeControlMode>() : BrakeControlMode.None;
            var setpoint = evt.Dictionary.TryGetValue(ValueChannels.BrakeSetpoint, out var setpointValue) ? setpointValue.Value : 0;
            ShowGauge1Needle2 = mode == BrakeControlMode.Speed;
            ShowGauge2Needle2 = mode == BrakeControlMode.Rpm;
            Gauge1Needle2Value = ShowGauge1Needle2 ? setpoint : 0;
            Gauge2Needle2Value = ShowGauge2Needle2 ? setpoint : 0;
        }
        OnChannelsUpdated(evt);
        UpdateValues?.Invoke(evt.UpdateRate);
    }

    protected virtual void OnChannelsUpdated(UpdateUiChannels evt)
    {
    }

    /// <summary>
    /// Opens the indicator's settings; on Ok the mapping is changed, stored and applied.
    /// </summary>
    [RelayCommand]
    private void EditIndicator(int number)
    {
        if (!ValueIndicatorsMapping.TryGetValue(number, out var indicator))
        {
            return;
        }

        // Numbers from 101 up are dials with a scale; the others are value indicators coloured by
        // ranges.
        var settings = new IndicatorSettingsViewModel(_channelConfigurationService)
        {
            IndicatorNumber = number,
            SelectedChannel = indicator.ChannelNumber,
            ShowMaxValue = true,
            MaxValue = indicator.MaxValue ?? 100,
            ShowGaugeProperties = number > 100,
            MinValue = indicator.MinValue ?? 0,
            NumberOfMajorTicks = indicator.NumberOfMajorTicks ?? 10,
            NumberOfMinorTicks = indicator.NumberOfMinorTicks ?? 4,
            ShowRangeColors = number <= 100,
            RangeColors = indicator.RangeColors.ToObservableCollection()
        };
        settings.Closed += () =>
        {
            if (!settings.Success)
            {
                return;
            }
            indicator.ChannelNumber = settings.SelectedChannel;
            indicator.MaxValue = settings.MaxValue;
            if (settings.ShowGaugeProperties)
            {
                indicator.MinValue = settings.MinValue;
                indicator.NumberOfMajorTicks = settings.NumberOfMajorTicks;
                indicator.NumberOfMinorTicks = settings.NumberOfMinorTicks;
            }
            indicator.RangeColors = settings.RangeColors.ToList();
            _applicationService.StoreIndicatorMappings();
            LoadMapping();
        };
        _applicationService.ShowModal(settings);
    }
}
