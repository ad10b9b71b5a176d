/*
 * Packages a recorded test for saving. It holds the raw source events and the rows of calculated
 * channel values, with a creation time and a file version that defaults to 1.
 */
using Dyno.Core.Eventing.Events;

namespace Dyno.Core.Models
{
    public class ChannelLogData
    {
        /// <summary>
        /// Leaves CreatedAt at its default value. The other constructor stamps the local time.
        /// </summary>
        public ChannelLogData() { }
        public ChannelLogData(IEnumerable<IEnumerable<ChannelValue>> calculatedData, IEnumerable<SourceDataEventReceived> sourceData)
        {
            CreatedAt = DateTime.Now;
            SourceData = sourceData;
            CalculatedData = calculatedData;
        }
        public int FileVersion { get; set; } = 1;
        public DateTime CreatedAt { get; set; }
        public IEnumerable<IEnumerable<ChannelValue>>? CalculatedData { get; set; }
        public IEnumerable<SourceDataEventReceived>? SourceData { get; set; }
    }
}
