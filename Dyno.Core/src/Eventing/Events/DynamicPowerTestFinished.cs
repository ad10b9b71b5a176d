using Dyno.Core.Models;

namespace Dyno.Core.Eventing.Events
{
    public class DynamicPowerTestFinished : Message
    {
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
        public DateTime TestStartTime { get; set; }
        public IEnumerable<SourceDataEventReceived> SourceData { get; set; }
        public IEnumerable<IEnumerable<ChannelValue>> TestData { get; set; }
    }
}
