namespace Dyno.Core.Eventing.Events
{
    public class LoggingStopped : Message
    {
        public string LogFileName { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
