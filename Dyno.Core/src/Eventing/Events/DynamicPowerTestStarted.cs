namespace Dyno.Core.Eventing.Events
{
    public class DynamicPowerTestStarted : Message
    {
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
    }
}
