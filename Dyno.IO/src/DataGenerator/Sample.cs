using System;

namespace Dyno.IO.DataGenerator
{
    /// <summary>
    /// Deserialized from the server's "newData" JSON; ChannelName is read but not forwarded.
    /// </summary>
    public class Sample
    {
        public Sample()
        {
        }

        public int ChannelNumber { get; set; }

        public string? ChannelName { get; set; }

        public DateTime Timestamp { get; set; }

        public decimal Value { get; set; }
    }
}
