/*
 * Holds one named channel set and the lookup maps used to route data: input id to channel, channel
 * to output id, source to value channel, and source to calculated channels.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dyno.Core.Models;

public class ChannelsConfiguration
{
    public string Name { get; set; } = null!;
    public List<ChannelConfiguration> Channels { get; set; } = [];
    public Dictionary<string, int> InputChannelConfiguration { get; set; } = [];
    public Dictionary<int, string> OutputChannelConfiguration { get; set; } = [];
    /// <summary>
    /// Left out of JSON; ChannelConfigurationService rebuilds this map from the default
    /// configuration and each channel's SourceChannel on load.
    /// </summary>
    [JsonIgnore]
    public Dictionary<int, int> ValueChannelConfiguration { get; set; } = [];
    public Dictionary<int, List<int>> CalculatedChannelConfiguration { get; set; } = [];
}
