using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Events
{
    public class DynamicPowerTestUpdated : Message
    {
        public DynamicPowerTestStatus Status { get; set; }
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
    }
}
