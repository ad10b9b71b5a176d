using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Events
{
    public class StaticPowerTestFinished : Message
    {
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
        public DateTime TestStartTime { get; set; }
        public IEnumerable<IEnumerable<ChannelValue>> TestData { get; set; }
    }
}
