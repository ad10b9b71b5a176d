namespace Dyno.Core.Eventing.Events
{
    public class TimeChannelReset : Message
    {
        public DateTime Timestamp { get; set; }
    }
}
