namespace Dyno.Core.Eventing.Events
{
    public class DigitalInputTriggered : Message
    {
        public int ChannelNumber { get; set; }
        public string ChannelName { get; set; }
    }
}
