using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Events
{
    public class BrakeControlModeChanged : Message
    {
        public BrakeControlMode Mode { get; set; }
    }
}
