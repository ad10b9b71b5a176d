namespace Dyno.Core.Eventing.Events
{
    public class IOConnectionTimeout : Message
    {
        public string Source { get; set; }
    }
}
