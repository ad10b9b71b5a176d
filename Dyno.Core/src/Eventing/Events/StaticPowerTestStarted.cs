using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Events
{
    public class StaticPowerTestStarted : Message
    {
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
    }
}
