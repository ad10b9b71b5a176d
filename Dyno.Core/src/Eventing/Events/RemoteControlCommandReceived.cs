namespace Dyno.Core.Eventing.Events
{
    public class RemoteControlCommandReceived : Message
    {
        public bool TestButtonClicked { get; set; }
    }
}
