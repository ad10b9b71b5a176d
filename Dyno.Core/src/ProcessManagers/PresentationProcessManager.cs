/*
 * Throttles real-time data for the user interface into three streams, each with its own interval
 * from settings. Every RealTimeDataUpdated event goes into all three, and Sample passes on only
 * the latest event seen in each period. Each subscriber then publishes an UpdateUiChannels
 * carrying the snapshot both as a list and as a dictionary keyed by channel number, tagged Normal,
 * Slow or Fast.
 */
using System.Reactive.Linq;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;

namespace Dyno.Core.ProcessManagers;

public class PresentationProcessManager
{
    private readonly IPublisher _publisher;
    
    private Observable<RealTimeDataUpdated> _realTimeDataUpdatedObservable;
    private Observable<RealTimeDataUpdated> _slowRealTimeDataUpdatedObservable;
    private Observable<RealTimeDataUpdated> _fastRealTimeDataUpdatedObservable;

    public PresentationProcessManager(IPublisher publisher, RealTimeDataService realTimeDataService, SettingsService settingsService)
    {
        _publisher = publisher;
        
        _realTimeDataUpdatedObservable = new Observable<RealTimeDataUpdated>();
        // Intervals are read once here. With a 100 ms interval and updates every 10 ms, about one
        // update in ten is published, and a period with no new event publishes nothing. Sample
        // without a scheduler runs the handlers on the default scheduler, not on the thread that
        // calls Handle.
        _realTimeDataUpdatedObservable.Sample(TimeSpan.FromMilliseconds(settingsService.Settings.PresentationInterval)).Subscribe(OnRealTimeDataUpdated);

        _slowRealTimeDataUpdatedObservable = new Observable<RealTimeDataUpdated>();
        _slowRealTimeDataUpdatedObservable.Sample(TimeSpan.FromMilliseconds(settingsService.Settings.PresentationIntervalSlow)).Subscribe(OnSlowRealTimeDataUpdated);      
        
        _fastRealTimeDataUpdatedObservable = new Observable<RealTimeDataUpdated>();
        _fastRealTimeDataUpdatedObservable.Sample(TimeSpan.FromMilliseconds(settingsService.Settings.PresentationIntervalFast)).Subscribe(OnFastRealTimeDataUpdated);
    }
    
    public void Handle(RealTimeDataUpdated evt)
    {
        // Every event reaches all three samplers; each keeps only its most recent one.
        _realTimeDataUpdatedObservable.Emit(evt);
        _slowRealTimeDataUpdatedObservable.Emit(evt);
        _fastRealTimeDataUpdatedObservable.Emit(evt);
    }

    private void OnRealTimeDataUpdated(RealTimeDataUpdated evt)
    {
        UpdateUiChannels updateUiChannels = new UpdateUiChannels
        {
            UpdateRate = PresentationUpdateRate.Normal,
            ChannelValues = evt.ChannelsSnapshot,
            Dictionary = evt.ChannelsSnapshot.ToDictionary(x => x.Number)
        };

        _publisher.Publish(updateUiChannels);
    }
    
    private void OnSlowRealTimeDataUpdated(RealTimeDataUpdated evt)
    {
        UpdateUiChannels updateUiChannels = new UpdateUiChannels
        {
            UpdateRate = PresentationUpdateRate.Slow,
            ChannelValues = evt.ChannelsSnapshot,
            Dictionary = evt.ChannelsSnapshot.ToDictionary(x => x.Number)
        };

        _publisher.Publish(updateUiChannels);
    }
    
    private void OnFastRealTimeDataUpdated(RealTimeDataUpdated evt)
    {
        UpdateUiChannels updateUiChannels = new UpdateUiChannels
        {
            UpdateRate = PresentationUpdateRate.Fast,
            ChannelValues = evt.ChannelsSnapshot,
            Dictionary = evt.ChannelsSnapshot.ToDictionary(x => x.Number)
        };

        _publisher.Publish(updateUiChannels);
    }
}
