/*
 * One reading: the hardware source name, the channel number and the value.
 */
using Dyno.Core.Helpers;
using System.Collections.Concurrent;

namespace Dyno.Core.Models
{
    public class InputSample
    {
        public string HardwareSource { get; set; }
        public int ChannelNumber { get; set; }
        public decimal Value { get; set; }
    }
}
