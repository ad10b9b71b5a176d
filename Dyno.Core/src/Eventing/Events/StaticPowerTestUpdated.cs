using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Events
{
    public class StaticPowerTestUpdated : Message
    {
        public StaticPowerTestStatus Status { get; set; }
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
        public decimal CurrentSetpoint { get; set; }
        public int CurrentStep { get; set; }
        public int Sample { get; set; }
    }
}
