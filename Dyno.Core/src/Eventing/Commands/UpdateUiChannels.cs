/*
 * Message that carries channel values for the UI twice, as a list and as a dictionary keyed by
 * integer, together with an update rate.
 */
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Commands;

public class UpdateUiChannels : Message
{
    public PresentationUpdateRate UpdateRate { get; set; }
    public List<ChannelValue> ChannelValues { get; set; }
    public Dictionary<int, ChannelValue> Dictionary { get; set; }
}
