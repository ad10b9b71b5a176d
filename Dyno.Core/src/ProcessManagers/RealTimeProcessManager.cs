/*
 * Turns raw input events into published channel updates. Incoming InputDataReceived events are
 * thinned to at most one per 100 ms, and each one kept is republished as a CalculateRealTimeData
 * command. The handler for that command runs the channel calculations and publishes the resulting
 * data, alert changes and digital triggers. The shared RealTimeDataService holds the channel state
 * and the sample start time that the time channel is measured from. ResetTimeChannel moves that
 * start time to now, and a connection timeout resets all channels.
 */
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Services;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Dyno.Core.ProcessManagers
{
    public class RealTimeProcessManager
    {
        private readonly IPublisher _publisher;
        private readonly ChannelCalculationService _channelCalculationService;
        private readonly RealTimeDataService _realTimeDataService;
        private Observable<InputDataReceived> _inputDataReceivedObservable;
        private Dictionary<string, InputDataReceived> _lastSamples = new Dictionary<string, InputDataReceived>();

        public RealTimeProcessManager(IPublisher publisher, ChannelCalculationService channelCalculationService, RealTimeDataService realTimeDataService)
        {
            _publisher = publisher;
            _channelCalculationService = channelCalculationService;
            _realTimeDataService = realTimeDataService;
            _inputDataReceivedObservable = new Observable<InputDataReceived>();

            // Rx Sample emits only the newest event seen in each 100 ms period and nothing for a
            // period without events, so bursts of input are dropped rather than queued.
            _inputDataReceivedObservable.Sample(TimeSpan.FromMilliseconds(100))
                .SubscribeWithErrorHandler(OnInputDataReceivedSample, _publisher);
        }

        public void Handle(InputDataReceived evt)
        {
            _inputDataReceivedObservable.Emit(evt);
        }

        public void Handle(ResetTimeChannel cmd)
        {
            _realTimeDataService.SampleStartTimestamp = DateTime.Now;
            _publisher.Publish(new TimeChannelReset { Timestamp = _realTimeDataService.SampleStartTimestamp });
        }

        public void Handle(SetValueChannel cmd)
        {
            _realTimeDataService.SetValueChannel(cmd.ChannelNumber, cmd.Value, _publisher);
        }

        public void Handle(IOConnectionTimeout evt)
        {
            _realTimeDataService.ResetAllChannels();
            _channelCalculationService.UpdateTimeChannel(_realTimeDataService.Channels, DateTime.Now, _realTimeDataService.SampleStartTimestamp);

            // After a timeout the reset channels, with the time channel already advanced to now,
            // are published as both the updated set and the full snapshot, each from its own
            // channel sample.
            var realTimeDataUpdated = new RealTimeDataUpdated(evt.CorrelationId, _realTimeDataService.Channels.TakeChannelsSample(), _realTimeDataService.Channels.TakeChannelsSample());

            _publisher.Publish(realTimeDataUpdated);
        }

        private void OnInputDataReceivedSample(InputDataReceived evt)
        {
            // The calculation is not done here but sent through the publisher as a command, which
            // Handle(CalculateRealTimeData) processes.
            _publisher.Publish(new CalculateRealTimeData { Data = evt });
        }

        public void Handle(CalculateRealTimeData evt)
        {
            // The one sampled input is wrapped in a single-item list, and the result splits into
            // the channels this input changed and a snapshot of every channel, both published in
            // one event.
            ChannelCalculationsResult channelCalculationsResult = _channelCalculationService.UpdateChannels(_realTimeDataService.ChannelCalculationContext, new List<InputDataReceived> { evt.Data }, _realTimeDataService.SampleStartTimestamp);
            var realTimeDataUpdated = new RealTimeDataUpdated(
                    evt.CorrelationId,
                    channelCalculationsResult.UpdatedChannels, channelCalculationsResult.AllChannels);

            _publisher.Publish(realTimeDataUpdated);

            foreach (ActiveAlert alert in channelCalculationsResult.ActivatedAlerts)
            {
                _publisher.Publish(new AlertActivated
                {
                    Code = alert.AlertCode,
                    Message = alert.Message,
                    CorrelationId = evt.CorrelationId
                });
            }

            foreach (ActiveAlert alert in channelCalculationsResult.DeactivatedAlerts)
            {
                _publisher.Publish(new AlertDeactivated
                {
                    Code = alert.AlertCode,
                    CorrelationId = evt.CorrelationId
                });
            }

            // Only channels changed by this input are checked for a rising edge; each is looked up
            // by number in the service's channel collection, so the flag cleared below is cleared
            // on that object.
            foreach (var triggerChannel in channelCalculationsResult.UpdatedChannels)
            {
                var triggerCandidate = _realTimeDataService.Channels[triggerChannel.Number];
                if (triggerCandidate.DigitalChannelWithEventOnRising && triggerCandidate.RisingEdgeDetected)
                {
                    DigitalInputTriggered digitalInputTriggered = new DigitalInputTriggered { ChannelNumber = triggerCandidate.Number, ChannelName = triggerCandidate.Name };

                    _publisher.Publish(digitalInputTriggered);
                    //reset edge change, so it can be triggered again
                    triggerCandidate.RisingEdgeDetected = false;
                }
            }
        }
    }
}
