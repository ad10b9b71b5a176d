/*
 * Fills the inherited Channels collection with seven fixed channel definitions: time, speed, a
 * speed setpoint, two Tps channels, a Tps2 setpoint and a brake control mode. InitializeChannels
 * neither clears nor checks Channels before adding, so each call appends all seven entries again.
 */
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Configuration.ChannelConfig;

public class CC_ChannelConfig : ChannelsConfiguration
{
    public void InitializeChannels()
    {
        // 0, 109 and 25 are the ValueChannels numbers; 2 to 5 are this configuration's own.
        // Each number is added once here.
        Channels.Add(new ChannelConfiguration { Number = 0, Name = "Time", Units = "s", Precision = 3 });
        // Speed and the four channels after it store exponential smoothing with factor 4, but
        // FilterEnabled is false, so the filter settings are kept while the filter itself is off.
        Channels.Add(new ChannelConfiguration { Number = 109, Name = "Speed", Units = "Km/h", Precision = 0, FilterEnabled = false, FilterType = FilterType.ExpSmoothing, FilterFactor = 4 });
        Channels.Add(new ChannelConfiguration { Number = 2, Name = "SpeedSetpoint", Units = "Km/h", Precision = 0, FilterEnabled = false, FilterType = FilterType.ExpSmoothing, FilterFactor = 4 });
        Channels.Add(new ChannelConfiguration { Number = 3, Name = "Tps1", Units = "pm", Precision = 0, FilterEnabled = false, FilterType = FilterType.ExpSmoothing, FilterFactor = 4 });
        Channels.Add(new ChannelConfiguration { Number = 4, Name = "Tps2", Units = "pm", Precision = 0, FilterEnabled = false, FilterType = FilterType.ExpSmoothing, FilterFactor = 4 });
        Channels.Add(new ChannelConfiguration { Number = 5, Name = "Tps2Setpoint", Units = "pm", Precision = 0, FilterEnabled = false, FilterType = FilterType.ExpSmoothing, FilterFactor = 4 });
        // Only number and name are set here, so units, precision and the filter fields keep
        // ChannelConfiguration's defaults.
        Channels.Add(new ChannelConfiguration { Number = 25, Name = "BrakeControlMode" });

    }
}
