/*
 * Event listing changed channel values; the list starts empty instead of null.
 */
using Dyno.Core.Models;

namespace Dyno.Core.Eventing.Events;

public class ValueChannelsUpdated : Message
{
    public List<ChannelValue> UpdatedChannels { get; set; } = [];
}
