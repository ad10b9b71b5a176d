namespace Dyno.Core.Eventing.Events
{
    public class MessageHandled : Message
    {
        public string ConsumerName { get; set; }
        public string MessageType { get; set; }
        public string FullMessageType { get; set; }
        public double MsElapesd => (ActionEnd - ActionStart).TotalMilliseconds;
        public DateTime ActionStart { get; set; }
        public DateTime ActionEnd { get; set; }
        public object Message { get; set; }
    }
}
