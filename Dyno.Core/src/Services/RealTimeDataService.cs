/*
 * Holds the live state of the dyno: the channel table keyed by channel number, the active alerts,
 * the shared DynoSystemState and the sample start time. Channel updates go through
 * SetValueChannel, which stamps the channel and publishes a ValueChannelsUpdated event. Brake mode
 * changes also publish BrakeControlModeChanged. The safe-return variant first sets
 * DisableBrakeOutput, which BrakeControlProcessManager clears later.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Services;

public class RealTimeDataService
{
    private readonly SettingsService _settingsService;

    public SortedDictionary<int, Channel> Channels { get; private set; } = new();

    public Dictionary<int, ActiveAlert> ActiveAlerts { get; private set; } = new();

    public DateTime SampleStartTimestamp { get; set; } = DateTime.Now;

	public DynoSystemState DynoSystemState { get; init; } = new DynoSystemState();

	public ChannelCalculationContext ChannelCalculationContext
    {
        get
        {
            // A new context is built on each read and wraps the current collections and settings.
            return new ChannelCalculationContext(Channels, ActiveAlerts, _settingsService.Settings, DynoSystemState);
        }
    }

    public RealTimeDataService(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public void InitializeChannels(IEnumerable<ChannelConfiguration> channelsConfig)
    {
        var channels = new SortedDictionary<int, Channel>();
        foreach (var channelConfig in channelsConfig)
        {
            // Add throws on a repeated channel number. The new table replaces Channels only after
            // every entry is added, so a failure leaves the old table in place.
            channels.Add(channelConfig.Number, new Channel(channelConfig));
        }

        Channels = channels;
    }

    public void ResetAllChannels()
    {
        // The Time channel is skipped and keeps its value; every other channel is set to zero.
        var channels = Channels.Where(x => x.Key != ValueChannels.Time).Select(x=>x.Value);
		foreach (var channel in channels)
        {
            channel.SetZero();
        }
    }

    public void SetValueChannel(int channelNumber, int value, IPublisher publisher) => 
        SetValueChannel(channelNumber, Convert.ToDecimal(value), publisher);

	public void SetValueChannel(int channelNumber, decimal value, IPublisher publisher)
	{
		// Throws KeyNotFoundException if the channel number is not in the table.
		var channel = Channels[channelNumber];
		channel.SetValue(value);
		channel.CurrentTimestamp = DateTime.Now;
		var evt = new ValueChannelsUpdated()
		{
			UpdatedChannels = [channel.ChannelValue]
		};
		publisher.Publish(evt);
	}



	public void SetBrakeControlMode(BrakeControlMode brakeControlMode, IPublisher publisher)
    {
		SetValueChannel(ValueChannels.BrakeControlMode, (int)brakeControlMode, publisher);
		publisher.Publish(new BrakeControlModeChanged() { Mode = brakeControlMode });
	}

	public void SetBrakeControlModeWithSafeReturn(BrakeControlMode brakeControlMode, IPublisher publisher)
	{
		// Set before the mode value is published, so the flag is already raised when the new mode
		// appears on the channel.
		DynoSystemState.DisableBrakeOutput = true;
		SetValueChannel(ValueChannels.BrakeControlMode, (int)brakeControlMode, publisher);
		publisher.Publish(new BrakeControlModeChanged() { Mode = brakeControlMode });
	}

}
