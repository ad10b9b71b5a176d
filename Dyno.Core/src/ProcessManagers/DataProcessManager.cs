/*
 * Wraps each InputDataReceived and ValueChannelsUpdated event in a SourceDataEventReceived, with
 * only the matching property set, and republishes it. The logging and test managers can then
 * consume one combined source stream.
 */
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;

namespace Dyno.Core.ProcessManagers;

public class DataProcessManager
{
    private readonly IPublisher _publisher;

    public DataProcessManager(IPublisher publisher)
    {
        _publisher = publisher;
    }

    public void Handle(InputDataReceived evt)
    {
        _publisher.Publish(new SourceDataEventReceived { InputDataReceived = evt });
    }

    public void Handle(ValueChannelsUpdated evt)
    {
        _publisher.Publish(new SourceDataEventReceived { ValueChannelsUpdated = evt });
    }
}
