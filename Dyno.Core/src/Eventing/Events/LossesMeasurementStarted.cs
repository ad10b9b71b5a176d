namespace Dyno.Core.Eventing.Events
{
    public class LossesMeasurementStarted : Message
    {
        public string StatusMessage { get; set; }
        public string InstructionMessage { get; set; }
    }
}
