/*
 * Snapshot of one channel reading: identity, timestamp, relative time, raw and processed value,
 * and units. Channel.ChannelValue fills everything except Time.
 */
using System.Text.Json.Serialization;

namespace Dyno.Core.Models
{
    public class ChannelValue
    {
        public int Number { get; set; }
        public string? Name { get; set; }
        public DateTime Timestamp { get; set; }
        public decimal Time { get; set; }
        public decimal RawValue { get; set; }
        public decimal Value { get; set; }
        public string? Units { get; set; }

    }
}
