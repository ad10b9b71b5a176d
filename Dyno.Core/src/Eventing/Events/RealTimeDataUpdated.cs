using Dyno.Core.Models;

namespace Dyno.Core.Eventing.Events
{
    public class RealTimeDataUpdated : Message
    {
        public RealTimeDataUpdated(string correlationId, List<ChannelValue> updatedChannels, List<ChannelValue> channelsSnapshot)
        {
            CorrelationId = correlationId;
            UpdatedChannels = updatedChannels;
            ChannelsSnapshot = channelsSnapshot;
        }

        public List<ChannelValue> UpdatedChannels { get; private set; }
        public List<ChannelValue> ChannelsSnapshot { get; private set; }
    }
}
