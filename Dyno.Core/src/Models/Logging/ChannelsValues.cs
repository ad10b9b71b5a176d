/*
 * Groups lists of ChannelValue under integer keys, starting empty.
 */
using Dyno.Core.Helpers;

namespace Dyno.Core.Models.Logging
{
    public class ChannelsValues
    {
        public Dictionary<int, List<ChannelValue>> AllChannels { get; set; } = new();
    }
}
