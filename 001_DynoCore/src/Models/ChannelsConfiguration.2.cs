using System.Text.Json.Serialization;

namespace Dyno.Core.Models
{
    public class ChannelsConfiguration
    {
        public Dictionary<string, int> InputChannelConfiguration { get; set; } = [];
        public Dictionary<int, string> OutputChannelConfiguration { get; set; } = [];

        [JsonIgnore]
        public Dictionary<int, int> ValueChannelConfiguration { get; set; } = [];
        public Dictionary<int, List<int>> CalculatedChannelConfiguration { get; set; } = [];
        public List<ChannelConfiguration> Channels { get; set; } = [];
    }
}
