/*
 * Samples per channel, each with a number, a name and decimal values in order.
 */
namespace Dyno.Core.Models.Logging
{
    public class CsvSamples
    {
        public List<CsvChannelSamples> ChannelSamples { get; set; } = new();
    }

    public class CsvChannelSamples
    {
        public int ChannelNumber { get; set; }
        public string ChannelName { get; set; }
        public List<decimal> Values { get; set; } = new();
    }
}
