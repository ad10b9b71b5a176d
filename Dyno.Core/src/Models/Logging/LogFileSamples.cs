/*
 * Per-channel sample series in which every sample pairs a double Time with a decimal Value. Both
 * collections start empty, so samples can be added at once.
 */
using Dyno.Core.Eventing.Events;
namespace Dyno.Core.Models.Logging
{
    public class LogFileSamples
    {
        public List<LogFileChannelSamples> ChannelSamples { get; set; } = new();
    }

    public class LogFileChannelSamples
    {
        public int ChannelNumber { get; set; }
        public string ChannelName { get; set; }
        public List<LogFileSample> Samples { get; set; } = new();
    }

    public class LogFileSample
    {
        public double Time { get; set; }
        public decimal Value { get; set; }
    }
}
