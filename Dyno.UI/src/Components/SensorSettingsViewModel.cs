using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.UI.Helpers;
using Dyno.UI.Models;

namespace Dyno.UI.Components;

/// <summary>
/// Lets the user pick the sensor fitted on each channel fed by an input; OnSave applies the picks
/// (IxveliaSensors presets or user points) and stores the channel configuration.
/// </summary>
public partial class SensorSettingsViewModel : ViewModelBase
{
    /// <summary>
    /// The codes IxveliaSensors.SetConfigFor knows, "User" for two user points, "" for none.
    /// </summary>
    private static readonly Dictionary<string, string> _sensorCodes = new()
    {
        [""] = "None",
        ["User"] = "User defined",
        ["E201A"] = "E201A Wide Band A",
        ["E201D"] = "E201D Wide Band D",
        ["E203"] = "E203 Wide Band",
        ["E215"] = "E215 Wide Band",
        ["E216"] = "E216 Wide Band",
        ["E206"] = "E206 Temperature",
        ["SCM5B37"] = "SCM5B37 Temperature",
        ["E801"] = "E801 Ambient Air Temperature",
        ["E802"] = "E802 Relative Humidity",
        ["E805"] = "E805 Pressure",
        ["KMS"] = "KMS Pressure"
    };

    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly List<(SensorSelectionViewModel Sensor, ChannelConfiguration Channel)> _channels = [];

    [ObservableProperty] private ObservableCollection<SensorSelectionViewModel> _sensors = [];

    public SensorSettingsViewModel(ChannelConfigurationService channelConfigurationService)
    {
        _channelConfigurationService = channelConfigurationService;
    }

    /// <summary>
    /// Reloads the selections on each activation, so unsaved picks are dropped.
    /// </summary>
    protected override void OnActivated()
    {
        _channels.Clear();
        foreach (var channel in _channelConfigurationService.ChannelsConfiguration.Channels.Where(x => x.SourceChannel.HasValue).OrderBy(x => x.Number))
        {
            var sensor = new SensorSelectionViewModel { SensorName = channel.Name, SensorCodes = _sensorCodes };
            sensor.UpdateFromChannelConfig(channel);
            _channels.Add((sensor, channel));
        }
        Sensors = _channels.Select(x => x.Sensor).ToObservableCollection();
    }

    public void OnSave()
    {
        foreach (var (sensor, channel) in _channels)
        {
            sensor.SetValuesOnChannelConfig(channel);
        }
        _channelConfigurationService.UpdateChannelsConfiguration(_channelConfigurationService.ChannelsConfiguration.Channels);
    }
}
