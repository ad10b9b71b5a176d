/*
 * Owns the application's channel configuration and the lookups built from it. InitializeChannels
 * must run before anything else: it loads the built-in default named in settings, overlays the
 * user JSON file when one exists, validates the result, and passes the channels to
 * RealTimeDataService. The Try/Get methods answer the routing questions that
 * ChannelCalculationService asks. The update methods change the configuration, pass the channels
 * to RealTimeDataService again, and write the JSON file plus a timestamped backup. Calculations
 * and both link maps come from the default configuration or SourceChannel on load, overriding
 * whatever the file holds.
 */
using Dyno.Core.Models;
using System.Text.Json;

namespace Dyno.Core.Services;

public class ChannelConfigurationService
{
    private readonly RealTimeDataService _realTimeDataService;
    private readonly SettingsService _settingsService;
    /// <summary>
    /// Stays null until InitializeChannels runs, so earlier calls to other members throw.
    /// </summary>
    private ChannelsConfiguration _channelConfiguration = null!;

    public ChannelConfigurationService(RealTimeDataService realTimeDataService, SettingsService settingsService)
    {
        _realTimeDataService = realTimeDataService;
        _settingsService = settingsService;
    }

    public IReadOnlyDictionary<int, string> ChannelNames { get; private set; } = null!;
    public ChannelsConfiguration ChannelsConfiguration => _channelConfiguration;

    public void InitializeChannels()
    {
        LoadConfiguration();
        ValidateConfiguration();

        ChannelNames = _channelConfiguration.Channels.GetChannelNames();

        _realTimeDataService.InitializeChannels(_channelConfiguration.Channels);
    }

    private void ValidateConfiguration()
    {
        // Numbers 1, 2, 2 give two distinct values against three channels. The message then lists
        // the names of every channel sharing a number.
        if (_channelConfiguration.Channels.Select(x => x.Number).Distinct().Count() != _channelConfiguration.Channels.Count)
        {
            var duplicates = _channelConfiguration.Channels.GroupBy(c => c.Number).Where(g => g.Count() > 1);
            throw new Exception("Not all channel numbers are unique! Duplicates: " + string.Join(", ", duplicates.SelectMany(g => g.Select(c => c.Name))));
        }

        // A filter and a calculation are mutually exclusive. A FilterEnabled that is not true
        // counts as off.
        var channelsWithFilter = _channelConfiguration.Channels.Where(c => c.FilterEnabled == true);
        foreach (var channel in channelsWithFilter)
        {
            if (channel.Calculation != null)
            {
                throw new Exception("Filter not allowed on calculated channel! Channel: " + channel.Name);
            }
        }
    }

    public IDictionary<int, Channel> CreateChannels()
    {
        // Ordered by channel number. Each call builds new Channel objects, so separate contexts do
        // not share values.
        var channels = new SortedDictionary<int, Channel>();
        foreach (var channelConfig in _channelConfiguration.Channels)
        {
            channels.Add(channelConfig.Number, new(channelConfig));
        }
        return channels;
    }

    public bool TryGetOutputIdForChannel(int channelNumber, out string outputId)
    {
        var success = _channelConfiguration.OutputChannelConfiguration.TryGetValue(channelNumber, out var tempOutputId);
        outputId = success ? tempOutputId! : string.Empty;
        return success;
    }

    public bool TryGetChannelForInputId(string inputId, out int channelNumber)
    {
        var success = _channelConfiguration.InputChannelConfiguration.TryGetValue(inputId, out var tempChannelNumber);
        // On a miss the out value is 0, which may also be a real channel number, so callers must
        // check the return value.
        channelNumber = success ? tempChannelNumber : 0;
        return success;
    }

    public bool TryGetLinkedValueChannel(int inputChannelNumber, out int valueChannel)
    {
        var success = _channelConfiguration.ValueChannelConfiguration.TryGetValue(inputChannelNumber, out var tempValueChannel);
        valueChannel = success ? tempValueChannel : 0;
        return success;
    }

    public bool TryGetLinkedChannelsForCalculation(int channelNumber, out List<int> calculatedChannels)
    {
        var success = _channelConfiguration.CalculatedChannelConfiguration.TryGetValue(channelNumber, out var tempCalculatedChannels);
        // On a hit the configuration's own list is returned, so changing it changes the
        // configuration. A miss returns a new empty list.
        calculatedChannels = success ? tempCalculatedChannels! : [];
        return success;
    }

    public IEnumerable<int> GetSourceChannelsForCalculatedChannel(int calculatedChannelNumber)
    {
        // Reverse lookup scanning every entry. With {1:[5], 2:[5,6]}, channel 5 gives sources 1
        // and 2. The query runs again each time it is enumerated.
        return _channelConfiguration.CalculatedChannelConfiguration.Where(x => x.Value.Contains(calculatedChannelNumber)).Select(x => x.Key);
    }

    public ChannelConfiguration GetChannelConfiguration(int channelNumber)
    {
        // Throws unless exactly one channel has this number.
        return _channelConfiguration.Channels.Single(c => c.Number == channelNumber);
    }

    public void UpdateChannelAnalogCalibration(int channelNumber, decimal zeroVoltage, decimal gain)
    {
        var channel = _channelConfiguration.Channels.Single(c => c.Number == channelNumber);
        channel.AnalogZeroVoltage = zeroVoltage;
        channel.AnalogGain = gain;

        _realTimeDataService.InitializeChannels(_channelConfiguration.Channels);
        StoreConfiguration();
    }

    public void UpdateChannelAnalogZeroVoltage(int channelNumber, decimal zeroVoltage)
    {
        var channel = _channelConfiguration.Channels.Single(c => c.Number == channelNumber);
        channel.AnalogZeroVoltage = zeroVoltage;

        _realTimeDataService.InitializeChannels(_channelConfiguration.Channels);
        StoreConfiguration();
    }

    public void UpdateChannelsConfiguration(List<ChannelConfiguration> channels)
    {
        // Validation runs after the new list is installed. If it throws, the list stays but
        // nothing is passed on or stored.
        _channelConfiguration.Channels = channels;
        ValidateConfiguration();

        ChannelNames = _channelConfiguration.Channels.GetChannelNames();
        // Only adds or overwrites entries, so links from SourceChannel values no longer present
        // stay in the map.
        LinkValueChannels();

        _realTimeDataService.InitializeChannels(_channelConfiguration.Channels);
        StoreConfiguration();
    }

    private void StoreConfiguration()
    {
        var filePath = _settingsService.PathsConfiguration.ChannelConfigFilePath;
        // With no configured path nothing is written, and no backup is made either.
        if (filePath == null)
        {
            return;
        }

        var json = JsonSerializer.Serialize(_channelConfiguration, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(filePath, json);

        StoreBackup();
    }

    private void StoreBackup()
    {
        // The backup folder is created when missing.
        var backupFolder = Path.Combine(_settingsService.PathsConfiguration.ConfigurationBackupFolderPath, "ChannelConfiguration");
        if (!Directory.Exists(backupFolder))
        {
            Directory.CreateDirectory(backupFolder);
        }

        // The name uses local time to the second, so two stores within one second write the same
        // backup file, and the later one wins.
        var fileName = $"{DateTime.Now:yyyyMMddHHmmss}_channelConfiguration.json";
        var backupFile = Path.Combine(backupFolder, fileName);

        var json = JsonSerializer.Serialize(_channelConfiguration, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(backupFile, json);
    }

    private void LoadConfiguration()
    {
        // load the default configuration - specified in settings
        var defaultConfig = LoadDefaultConfiguration();

        // load the user configuration - saved in file
        var filePath = _settingsService.PathsConfiguration.ChannelConfigFilePath;
        // File.Exists returns false for a null path, so the default configuration is used then.
        if (!File.Exists(filePath))
        {
            _channelConfiguration = defaultConfig;
        }
        else
        {
            var userConfigJson = File.ReadAllText(filePath);
            _channelConfiguration = JsonSerializer.Deserialize<ChannelsConfiguration>(userConfigJson)!;

            // need to copy calculations and value-channel links from default configuration, since are not serialized;
            // the calculated-channel links go with the calculations
            _channelConfiguration.ValueChannelConfiguration = defaultConfig.ValueChannelConfiguration;
            _channelConfiguration.CalculatedChannelConfiguration = defaultConfig.CalculatedChannelConfiguration;
            foreach (var channel in _channelConfiguration.Channels)
            {
                // Throws if the user file has a channel number that the default configuration
                // lacks.
                var defaultChannel = defaultConfig.Channels.Single(c => c.Number == channel.Number);
                channel.Calculation = defaultChannel.Calculation;
            }
        }

        // Runs for both branches, after the link map has been taken from the default
        // configuration.
        LinkValueChannels();
    }

    /// <summary>
    /// Value-channel links are derived from SourceChannel on every load and update; a later
    /// channel with the same source overwrites an earlier one.
    /// </summary>
    private void LinkValueChannels()
    {
        foreach (var channel in _channelConfiguration.Channels)
        {
            if (channel.SourceChannel.HasValue)
            {
                _channelConfiguration.ValueChannelConfiguration[channel.SourceChannel.Value] = channel.Number;
            }
        }
    }

    private ChannelsConfiguration LoadDefaultConfiguration()
    {
        // Picks a built-in configuration class whose name matches the setting exactly. Any other
        // value throws NotSupportedException.
        var defaultConfigurationName = _settingsService.Settings.ChannelConfig;

        if (defaultConfigurationName == nameof(Configuration.ChannelConfig.EngineDynoChannelsConfig1))
        {
            var config = new Configuration.ChannelConfig.EngineDynoChannelsConfig1();
            config.InitializeChannels();
            return config;
        }
        else if (defaultConfigurationName == nameof(Configuration.ChannelConfig.ChassisDynoChannelConfig1))
        {
            var config = new Configuration.ChannelConfig.ChassisDynoChannelConfig1();
            config.InitializeChannels();
            return config;
        }
        else if (defaultConfigurationName == nameof(Configuration.ChannelConfig.CC_ChannelConfig))
        {
            var config = new Configuration.ChannelConfig.CC_ChannelConfig();
            config.InitializeChannels();
            return config;
        }

        throw new NotSupportedException();
    }
}
