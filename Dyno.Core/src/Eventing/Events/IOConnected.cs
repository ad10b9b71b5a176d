namespace Dyno.Core.Eventing.Events
{
    public class IOConnected : Message
    {
        public string Source { get; set; }
    }
}
