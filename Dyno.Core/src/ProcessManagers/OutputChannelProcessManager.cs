/*
 * Mirrors channel values to outputs: for each updated channel that has an output assigned in the
 * channel configuration, a SetOutput is published with that output id and the channel's value.
 * Real-time updates and value-channel updates are handled the same way, and channels with no
 * assigned output are skipped.
 */
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;

namespace Dyno.Core.ProcessManagers;

public class OutputChannelProcessManager
{
    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly RealTimeDataService _realTimeDataService;
    private readonly IPublisher _publisher;

    public OutputChannelProcessManager(ChannelConfigurationService channelConfigurationService, RealTimeDataService realTimeDataService, IPublisher publisher)
    {
        _channelConfigurationService = channelConfigurationService;
        _realTimeDataService = realTimeDataService;
        _publisher = publisher;
    }
    
    public void Handle(RealTimeDataUpdated evt)
    {
        foreach (ChannelValue value in evt.UpdatedChannels)
        {
            // No sampling here: a mapped channel produces one SetOutput on every update that
            // includes it.
            if (_channelConfigurationService.TryGetOutputIdForChannel(value.Number, out string outputId))
            {
                SetOutput setOutput = new SetOutput{OutputId = outputId, Value = value.Value};
                _publisher.Publish(setOutput);
            }
        }
    }

    public void Handle(ValueChannelsUpdated evt)
    {
        foreach (ChannelValue value in evt.UpdatedChannels)
        {
            if (_channelConfigurationService.TryGetOutputIdForChannel(value.Number, out string outputId))
            {
                SetOutput setOutput = new SetOutput{OutputId = outputId, Value = value.Value};
                _publisher.Publish(setOutput);
            }
        }
    }
}
