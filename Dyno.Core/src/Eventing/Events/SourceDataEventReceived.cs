namespace Dyno.Core.Eventing.Events
{
    public class SourceDataEventReceived : Message
    {
        public InputDataReceived InputDataReceived { get; set; }
        public ValueChannelsUpdated ValueChannelsUpdated { get; set; }

        public DateTime Timestamp => InputDataReceived != null ? InputDataReceived.Timestamp : ValueChannelsUpdated.UpdatedChannels.First().Timestamp;
    }
}
