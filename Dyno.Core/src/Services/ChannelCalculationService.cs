/*
 * Turns batches of raw input samples into channel values. UpdateChannels maps each sample to its
 * channel through ChannelConfigurationService, copies values to linked value channels, computes
 * calculated channels layer by layer, then runs alert detection. It returns the changed channels
 * together with a snapshot of all channels. Channel values and active alerts live in the
 * ChannelCalculationContext passed in, so one run must reuse one context for state to carry over.
 * The replay methods build a fresh context from CreateChannels, sort their events by timestamp,
 * and use the earliest timestamp as zero for the time channel.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models;

namespace Dyno.Core.Services;

public class ChannelCalculationService
{
    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly AlertDetectionService _alertDetectionService;
    private readonly SettingsService _settingsService;

    public ChannelCalculationService(
        ChannelConfigurationService channelConfigurationService,
        AlertDetectionService alertDetectionService,
        SettingsService settingsService)
    {
        _channelConfigurationService = channelConfigurationService;
        _alertDetectionService = alertDetectionService;
        _settingsService = settingsService;
    }

    /// <summary>
    /// Each channel number appears at most once in the result. Input samples and calculated
    /// channels are deduplicated, and alert results replace earlier entries, so the duplicate check
    /// below can only fire on value-channel links, for example a linked value channel that was also
    /// fed directly in the same batch.
    /// </summary>
    public ChannelCalculationsResult UpdateChannels(ChannelCalculationContext context,
                                                    List<InputDataReceived> inputData,
                                                    DateTime sampleStartTimestamp)
    {
        List<ChannelValue> updatedChannels = [];

        // Every sample in the batch is stamped with the latest event timestamp, not its own. An
        // empty inputData makes Max throw InvalidOperationException.
        var startTimestamp = inputData.Select(x => x.Timestamp).Max();
        foreach (var input in inputData.SelectMany(x => x.Samples))
        {
            // The time channel is written but not added to updatedChannels here. A batch with no
            // samples leaves it unchanged.
            UpdateTimeChannel(context.Channels, startTimestamp, sampleStartTimestamp);

            // set sample value
            if (_channelConfigurationService.TryGetChannelForInputId($"{input.HardwareSource}_{input.ChannelNumber}", out int channelNumber))
            {
                // Samples whose joined key has no mapping are dropped. The key is the hardware
                // source and channel number joined by an underscore, so source X with channel 3
                // looks up "X_3".
                var channel = context.Channels[channelNumber];
                channel.SetValue(input.Value, startTimestamp);

                // A channel sampled again in the batch keeps only its latest entry.
                updatedChannels.RemoveAll(x => x.Number == channelNumber);
                updatedChannels.Add(channel.ChannelValue);
            }
        }

        // Iterates a copy because the loop appends to updatedChannels. Links are followed one
        // level only: value channels added here are not checked for further value links.
        foreach (var updatedChannel in updatedChannels.ToList())
        {
            if (_channelConfigurationService.TryGetLinkedValueChannel(updatedChannel.Number, out int linkedChannelNumber))
            {
                var channel = context.Channels[linkedChannelNumber];
                channel.SetValue(updatedChannel.Value, updatedChannel.Timestamp);

                updatedChannels.Add(channel.ChannelValue);
            }
        }

        // calculate calculated channels
        CalculateCalculationChannelsRecursive(context, updatedChannels);

        // calculate alerts
        var detectionResult = _alertDetectionService.ExecuteDetection(context);

        // The calculation step fills updatedChannels in place, so its return value is not needed.
        // Channels reported by alert detection replace any entry already in the list.
        updatedChannels.RemoveAll(x => detectionResult.UpdatedChannels.Any(y => x.Number == y.Number));
        updatedChannels.AddRange(detectionResult.UpdatedChannels);

        // assert no duplicates in updatedChannels
        if (updatedChannels.GroupBy(x => x.Number).Where(g => g.Count() > 1).ToList().Any())
        {
            throw new Exception("Duplicates in updatedChannels after calculations, probably error in channels configuration!");
        }

        return new ChannelCalculationsResult
        {
            UpdatedChannels = updatedChannels,
            AllChannels = context.Channels.TakeChannelsSample(),
            ActivatedAlerts = detectionResult.ActivatedAlerts,
            DeactivatedAlerts = detectionResult.DeactivatedAlerts
        };
    }

    /// <summary>
    /// Requires a channel under ValueChannels.Time, otherwise the indexer throws. A timestamp 90
    /// seconds after sampleStartTimestamp stores 90, and an earlier timestamp stores a negative
    /// value.
    /// </summary>
    public void UpdateTimeChannel(IDictionary<int, Channel> channels, DateTime timestamp, DateTime sampleStartTimestamp)
    {
        // update time channel 0
        // shall be used in calculated channels which are sample individual
        // time has elapsed since sample start timestamp, in seconds
        var timeChannel = channels[ValueChannels.Time];
        var rawValue = (timestamp - sampleStartTimestamp).TotalSeconds;
        timeChannel.SetValue((decimal)rawValue, timestamp);
    }

    /// <summary>
    /// Computes calculated channels layer by layer: a channel is calculated once one of its source
    /// channels is in updatedChannels and none of its sources is still to be calculated in this
    /// pass, then the method recurses so channels depending on it can follow. Stops when a pass
    /// finds nothing new.
    /// </summary>
    private List<ChannelValue> CalculateCalculationChannelsRecursive(ChannelCalculationContext context, List<ChannelValue> updatedChannels)
    {
        // Can hold the same channel more than once when several of its sources were updated. The
        // Distinct below runs it once.
        List<int> calculatedChannelsToCalc = [];
        // Keyed by calculated channel number. It holds the timestamps of the updated sources that
        // triggered that channel, and only the maximum is used.
        Dictionary<int, List<DateTime>> sampleTimestamps = [];

        // Every calculated channel reachable from the updated channels is still to be calculated.
        HashSet<int> pendingChannels = [];
        // Breadth-first walk over calculation links starting from every updated channel.
        // pendingChannels.Add returns false for a repeat, so each channel is queued once, and
        // cycles end. Channels already in updatedChannels are never pending.
        var channelsToVisit = new Queue<int>(updatedChannels.Select(x => x.Number));
        while (channelsToVisit.TryDequeue(out var channelNumber))
        {
            if (_channelConfigurationService.TryGetLinkedChannelsForCalculation(channelNumber, out var linkedChannels))
            {
                foreach (var linkedChannel in linkedChannels.Where(x => !updatedChannels.Any(y => y.Number == x) && pendingChannels.Add(x)))
                {
                    channelsToVisit.Enqueue(linkedChannel);
                }
            }
        }

        foreach (var updatedChannel in updatedChannels)
        {
            if (_channelConfigurationService.TryGetLinkedChannelsForCalculation(updatedChannel.Number, out var calculatedChannels))
            {
                foreach (var channel in calculatedChannels)
                {
                    // Skips channels calculated in an earlier layer of this recursion or fed
                    // directly in this batch.
                    if (!updatedChannels.Any(x => x.Number == channel))
                    {
                        var sourceChannelsForCalculatedChannel = _channelConfigurationService.GetSourceChannelsForCalculatedChannel(channel);
                        // A source that is not pending, whether already updated or untouched in
                        // this batch, counts as ready. Example: A updated, A feeds B, B feeds C
                        // gives pending {B, C}. C waits because B is pending, and B is calculated
                        // now. Channels in a cycle stay pending, so they are never calculated.
                        var sourcesReady = sourceChannelsForCalculatedChannel.All(x => !pendingChannels.Contains(x));

                        if (sourcesReady)
                        {
                            calculatedChannelsToCalc.Add(channel);
                            // Records this source's timestamp for every channel it feeds, not only
                            // the ready one. Repeated entries do not change the Max taken below.
                            AddSampleTimestamps(sampleTimestamps, calculatedChannels, updatedChannel);
                        }
                    }
                }
            }
        }

        // End of the recursion: no channel became ready in this pass.
        if (!calculatedChannelsToCalc.Any())
        {
            return updatedChannels;
        }

        foreach (var calculatedChannelNumber in calculatedChannelsToCalc.Distinct())
        {
            var calculatedChannel = context.Channels[calculatedChannelNumber];

            // The calculation stores its result on the channel itself.
            calculatedChannel.Calculation(calculatedChannel, context);

            // Always present, because a timestamp is recorded whenever a channel enters
            // calculatedChannelsToCalc. Sources at t1 and a later t2 give t2.
            calculatedChannel.CurrentTimestamp = sampleTimestamps[calculatedChannelNumber].Max();

            updatedChannels.Add(calculatedChannel.ChannelValue);
        }

        // Each pass adds only channels not already in the list, so the list grows until a pass
        // adds nothing. The shared list makes the returned value unnecessary.
        CalculateCalculationChannelsRecursive(context, updatedChannels);

        return updatedChannels;
    }

    /// <summary>
    /// Appends to an existing list or creates a one-element list for the first timestamp of a
    /// channel.
    /// </summary>
    private void AddSampleTimestamps(Dictionary<int, List<DateTime>> sampleTimestamps, List<int> calculatedChannels, ChannelValue updatedChannel)
    {
        foreach (var calculatedChannel in calculatedChannels)
        {
            if (sampleTimestamps.ContainsKey(calculatedChannel))
            {
                sampleTimestamps[calculatedChannel].Add(updatedChannel.Timestamp);
            }
            else
            {
                sampleTimestamps[calculatedChannel] = [updatedChannel.Timestamp];
            }
        }
    }

    /// <summary>
    /// Replays events oldest first, one event per UpdateChannels call, and returns one AllChannels
    /// snapshot per event. An empty list makes Min throw InvalidOperationException.
    /// </summary>
    public List<List<ChannelValue>> CalculateFromInputDataReceivedEvents(List<InputDataReceived> inputDataReceivedEvents)
    {
        inputDataReceivedEvents = inputDataReceivedEvents.OrderBy(x => x.Timestamp).ToList();
        var sampleStartTimestamp = inputDataReceivedEvents.Min(x => x.Timestamp);

        var channels = _channelConfigurationService.CreateChannels();
        Dictionary<int, ActiveAlert> activeAlerts = [];
        List<List<ChannelValue>> allChannels = [];

        var context = new ChannelCalculationContext(channels, activeAlerts, _settingsService.Settings);

        foreach (var inputDataReceived in inputDataReceivedEvents)
        {
            var result = UpdateChannels(context, [inputDataReceived], sampleStartTimestamp);
            allChannels.Add(result.AllChannels);
        }

        return allChannels;
    }

    /// <summary>
    /// Events carrying input data go through the full pipeline. All others only write their listed
    /// channel values, without calculations, alerts or a snapshot, and return null. Those written
    /// values still feed later calculations through the shared context.
    /// </summary>
    private ChannelCalculationsResult? CalculateFromSourceEvent(SourceDataEventReceived evt, ChannelCalculationContext context, DateTime sampleStartTimestamp)
    {
        ChannelCalculationsResult? result = null;
        if (evt.InputDataReceived != null)
        {
            result = UpdateChannels(context,
                                           [evt.InputDataReceived],
                                           sampleStartTimestamp);
        }
        else
        {
            // update input channels
            foreach (var updatedChannel in evt.ValueChannelsUpdated.UpdatedChannels)
            {
                context.Channels[updatedChannel.Number].SetValue(updatedChannel.Value, updatedChannel.Timestamp);
            }
        }

        return result;
    }

    public List<List<ChannelValue>> CalculateFromSourceEvents(IEnumerable<SourceDataEventReceived> sourceEvents)
    {
        sourceEvents = sourceEvents.OrderBy(x => x.Timestamp);
        // Takes the earliest timestamp as the time channel's zero. An empty sequence throws
        // InvalidOperationException.
        var sampleStartTimestamp = sourceEvents.Min(x => x.Timestamp);
        var channels = _channelConfigurationService.CreateChannels();
        Dictionary<int, ActiveAlert> activeAlerts = [];
        var context = new ChannelCalculationContext(channels, activeAlerts, _settingsService.Settings);
        List<List<ChannelValue>> allChannels = [];

        foreach (var evt in sourceEvents)
        {
            var result = CalculateFromSourceEvent(evt, context, sampleStartTimestamp);
            if (result != null)
            {
                allChannels.Add(result.AllChannels);
            }
        }

        return allChannels;
    }

    /// <summary>
    /// Sorts snapshots by time-channel Value, then writes each snapshot's time-channel RawValue
    /// minus the first snapshot's Value into both RawValue and Value. Times 5 and 7 become 0 and 2.
    /// Every snapshot needs exactly one time-channel entry or Single throws, and an empty list
    /// makes First throw.
    /// </summary>
    public List<List<ChannelValue>> ResetTimeChannel(List<List<ChannelValue>> channelValues)
    {
        Func<ChannelValue, bool> timeChannelSelector = (x) => x.Number == ValueChannels.Time;

        channelValues = channelValues.OrderBy(x => x.Single(timeChannelSelector).Value).ToList();
        decimal offset = 0;
        decimal firstValue = channelValues.First().Single(timeChannelSelector).Value;

        foreach (var channels in channelValues)
        {
            var timeChannel = channels.Single(timeChannelSelector);
            offset = timeChannel.RawValue - firstValue;
            timeChannel.RawValue = offset;
            timeChannel.Value = offset;
        }

        return channelValues;
    }
}
