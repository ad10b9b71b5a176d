namespace Dyno.Core.Eventing.Events
{
    public class StaticPowerTestStopped : Message
    {
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
    }
}
